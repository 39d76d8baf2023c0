using Microsoft.UI.Xaml;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using Windows.Storage;

namespace ValteVik.Windows;

// Caption export, package reveal and the library state the editing and export handlers share.
public sealed partial class MainWindow : Window
{
    /// <summary>Bumped by each library open; an open whose generation is no longer current drops its result.</summary>
    private long _libraryOpenGeneration;

    /// <summary>Saves the recording's original speech captions as SRT; the edited export passes the inputs it already read.</summary>
    private async Task ExportOriginalCaptionsAsync(OpenedProject project, OriginalCaptionInputs? inputs = null)
    {
        if (_windowClosed || _savingStepFraming || _exportingOriginalVideo || _exportingOriginalCaptions ||
            (_exportingEditedRecording && inputs is null) || _localExportProgress != null || _savingVideoEdit ||
            UsingVideoExportResult || project.RecordingPath is not { } recordingPath || !IsCurrentRecordingExportProject(project))
            return;
        _exportingOriginalCaptions = true;
        UpdateOriginalVideoExport();
        UpdateOriginalCaptionExport();
        try
        {
            inputs ??= await ReadOriginalCaptionInputsAsync(project);
            if (!IsCurrentRecordingExportProject(project)) return;
            if (!inputs.HasCues)
            {
                StatusText.Text = LicenseText("ExportCaptionsEmpty");
                return;
            }
            var source = inputs.Source;
            var target = await ChooseRecordingExportTargetAsync(source, project, ".srt", true);
            if (target == null) return;
            var exported = await RunRecordingExportWithProgressAsync(project, source, target, true,
                "ExportCaptions", "ExportCaptionsBusy",
                new OriginalCaptionExport { source = recordingPath, duration = inputs.Duration }.ExportAsync);
            if (exported != null && !_windowClosed)
                StatusText.Text = LicenseText("ExportCaptionsSaved") + " · " + exported.Path;
        }
        catch (OperationCanceledException)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("RecordingCaptionExportCancelled");
        }
        catch (Exception error)
        {
            if (!_windowClosed) StatusText.Text = RecordingExportFailure(error, "ExportCaptionsFailed");
        }
        finally
        {
            _exportingOriginalCaptions = false;
            if (!_windowClosed)
            {
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
            }
        }
    }

    /// <summary>Reveals the written package only while it is still the archive this export published.</summary>
    private async Task<bool> RevealProjectPackageAsync(ProjectPackageDestination destination, CancellationToken token)
    {
        await (await destination.OpenVerifiedArchiveAsync(token)).DisposeAsync();
        return await RevealFileInExplorerAsync(await StorageFile.GetFileFromPathAsync(destination.Path).AsTask(token), token);
    }
}
