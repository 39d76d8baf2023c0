using Microsoft.UI.Xaml;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using Windows.Storage;

namespace ValteVik.Windows;

// Joins the library, editing and export handlers to the 001/002 jobs they start.
public sealed partial class MainWindow : Window
{
    /// <summary>The export may go on only while this window shows the same project under the same navigation.</summary>
    private bool CanContinueProjectExport(OpenedProject project, long navigation) =>
        !_windowClosed && !_applicationExitInProgress && _projectNavigationRevision == navigation &&
        TryGetCurrentProject(project, out _);

    /// <summary>Without a navigation (a library row) only the window's lifetime binds the job.</summary>
    private bool IsProjectNavigationCurrent(OpenedProject project, long? navigation) =>
        !_windowClosed && !_applicationExitInProgress &&
        (navigation is not { } value || CanContinueProjectExport(project, value));

    /// <summary>Opens the licence centre; only an entitlement that <paramref name="allows"/> accepts is returned.</summary>
    private async Task<ExportEntitlement?> AuthorizeProjectExportAsync(
        OpenedProject project, long navigation, string notice, Func<ExportEntitlement, bool> allows)
    {
        if (!CanContinueProjectExport(project, navigation)) return null;
        StatusText.Text = notice;
        await ResolveLicenseAsync(notice, allows);
        if (!CanContinueProjectExport(project, navigation)) return null;
        var entitlement = CurrentExportEntitlement();
        return allows(entitlement) ? entitlement : null;
    }

    private Task RunLocalTutorialExportAsync(OpenedProject project, TutorialExportSnapshot snapshot,
        TutorialExportChoice choice, ExportEntitlement entitlement, long navigation) =>
        ExportTutorialToLocalFileAsync(choice, entitlement, snapshot, project, navigation);

    private async Task<TutorialExportDestination?> PickLocalTutorialDestinationAsync(
        OpenedProject project, ProjectExportFormat format, long navigation)
    {
        var extension = format.Extension();
        var picker = new FileSavePicker(AppWindow.Id)
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = SafeExportName(project.Manifest.Name),
            DefaultFileExtension = extension
        };
        picker.FileTypeChoices.Add(ExportFormatName(format), [extension]);
        var path = (await picker.PickSaveFileAsync())?.Path;
        if (path is null || !CanContinueProjectExport(project, navigation)) return null;
        return await Task.Run(() => TutorialExportDestination.Capture(path, format, _lifetimeCancellation.Token),
            _lifetimeCancellation.Token);
    }

    private Task WriteLocalTutorialExportAsync(TutorialExportSnapshot snapshot, TutorialExportChoice choice,
        ExportEntitlement entitlement, TutorialExportDestination target, CancellationToken token)
    {
        if (choice.Format != target.Format) throw new TutorialExportDestinationChangedException();
        RequireCurrentExportAccess(entitlement);
        return Task.Run(() => snapshot.SaveAsync(target, token), token);
    }

    /// <summary>Reveals the written file only while it is still the document this export published.</summary>
    private async Task<bool> VerifyLocalTutorialExportAsync(TutorialExportDestination target, CancellationToken token)
    {
        try
        {
            await (await target.OpenVerifiedDocumentAsync(token)).DisposeAsync();
        }
        catch (TutorialExportResultChangedException)
        {
            return false;
        }
        return await RevealFileInExplorerAsync(await StorageFile.GetFileFromPathAsync(target.Path), token);
    }

    private async Task SaveProjectPackageAsync(OpenedProject project, bool revealInExplorer)
    {
        // From the open project the save is bound to its navigation; from a library row it is not.
        long? navigation = revealInExplorer ? _projectNavigationRevision : null;
        var token = _lifetimeCancellation.Token;
        // Unavailable media is left out only after the user confirms the recovered guide.
        var context = new ProjectExportContext { project = project, token = token };
        var review = await Task.Run(context.ReviewRecovery, token);
        if (review is not null && (!await ConfirmRecoveredGuideAsync(project, true)
            || !IsProjectNavigationCurrent(project, navigation))) return;
        var exporter = new ProjectPackageExporter();
        // From the open editor, the cut edits and narration it accepted must still be what is packaged.
        var prepared = revealInExplorer && _editorRecording?.Original is { } recording && _videoTrimState is { } edits
            && IsCurrentRecordingExportProject(project)
            ? await new ProjectPackagePreparation
            {
                exporter = exporter, review = review, recording = recording, edits = edits, context = context,
                narration = await ReadEditorNarrationAsync(project, token, review is not null)
            }.PrepareAsync()
            : await (review is null
                ? exporter.PrepareAsync(project, token)
                : exporter.PrepareRecoveredGuideAsync(project, review, token));
        if (!IsProjectNavigationCurrent(project, navigation)) return;
        await SaveProjectPackageAsync(project, prepared, review is not null, navigation);
    }

    private Task WriteBrandPresetAsync(SharedBrandPreset preset, string destination, CancellationToken token) =>
        new SaveSettingsRequest(this, destination).WriteAsync(preset, token);
}
