/*
 * Tracks the most recent export's result and drives the share and copy controls beside it. A
 * result is recorded only for the project that is still current. Each update drops the result, and
 * cancels any running transfer, once it belongs to another project or has been replaced. The share
 * and copy buttons appear only for an available result and are disabled while a transfer or an
 * export runs. The file also holds the entitlement check for non-original exports and builders for
 * export choice boxes and resolution labels.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    // An export result is offered only while its project is still the open one;
    // a running share or copy holds a cancellation source.
    private bool UsingVideoExportResult => _videoExportResultTransfer is not null;

    /// <summary>
    /// Reference equality means a replaced result object no longer counts as current, even if it
    /// describes the same file.
    /// </summary>
    private bool IsCurrentVideoExportResult(VideoExportResult result)
        => ReferenceEquals(_videoExportResult, result)
            && IsCurrentRecordingExportProject(result.Project);

    private void ReportVideoExportResult(OpenedProject project,
        RecordingExportedFile file, string completed)
    {
        if (!IsCurrentRecordingExportProject(project)) return;
        // A new result always starts as available. The status line joins the completed message and
        // the file path with a middle dot, as in message · path.
        _videoExportResult = new VideoExportResult(project, file, false);
        SetVideoExportResultStatus(completed);
        StatusText.Text = LicenseText(completed) + " · " + file.Path;
        UpdateVideoExportResult();
    }

    private void UpdateVideoExportResult()
    {
        var result = _videoExportResult;
        // A stale result is dropped, and any share or copy still running is asked to cancel.
        if (result is not null && !IsCurrentVideoExportResult(result))
        {
            _videoExportResult = null;
            _videoExportResultTransfer?.Cancel();
        }
        bool visible = _videoExportResult is not null;
        // A result marked Unavailable keeps its status text visible but hides both action buttons.
        bool ready = _videoExportResult is { Unavailable: false };
        if (!visible)
        {
            VideoExportResultStatus.Text = "";
            ToolTipService.SetToolTip(VideoExportResultStatus, null);
        }
        var actionVisibility = ready ? Visibility.Visible : Visibility.Collapsed;
        VideoExportResultStatus.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        ShareExportedVideoButton.Visibility = actionVisibility;
        CopyExportedVideoButton.Visibility = actionVisibility;
        ShareExportedVideoButton.IsEnabled = ready && !UsingVideoExportResult
            && !RecordingExportInProgress;
        // Copy always follows Share's enabled state, so neither can start while a transfer or a
        // recording export is running.
        CopyExportedVideoButton.IsEnabled = ShareExportedVideoButton.IsEnabled;
    }

    private void SetVideoExportResultStatus(string key)
    {
        VideoExportResultStatus.Text = LicenseText(key);
        ToolTipService.SetToolTip(VideoExportResultStatus, VideoExportResultStatus.Text);
    }

    private async void ShareExportedVideo_Click(object sender, RoutedEventArgs args)
        => await CopyOrShareVideoExportAsync(true);

    private async void CopyExportedVideo_Click(object sender, RoutedEventArgs args)
        => await CopyOrShareVideoExportAsync(false);

    private bool TryCancelVideoHandoffForExit(long projectRequests)
    {
        var transfer = _videoExportResultTransfer;
        if (transfer is null) return false;
        // The request revision is recorded before cancelling, which ties the cancellation to this
        // exit request; a false return tells the caller no transfer was running.
        _exitAfterVideoHandoffRequestRevision = projectRequests;
        transfer.Cancel();
        return true;
    }

    private void RequireRecordingExportAccess(bool original)
    {
        // Original exports skip the check; any other export throws if the current entitlement no
        // longer allows video editing.
        if (!original && !ExportEntitlementPolicy.AllowsVideoEditing(CurrentExportEntitlement()))
            throw new ExportEntitlementChangedException();
    }

    private ComboBox ExportChoice(string key, IEnumerable<string> options, int selectedIndex)
    {
        var choice = new ComboBox { Header = LicenseText(key), HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 230 };
        SetAccessibleLabel(choice, key);
        // The same key supplies the header text, the accessible label and the automation id.
        AutomationProperties.SetAutomationId(choice, key);
        foreach (var option in options) choice.Items.Add(option);
        choice.SelectedIndex = selectedIndex;
        return choice;
    }

    private string ResolutionLabel(RecordingVideoExportResolution value, RecordingCanvasSize canvas)
    {
        // Any value other than the three named presets is labelled as the current canvas.
        string name = value switch
        {
            RecordingVideoExportResolution.P1080 => "1K (1080p)",
            RecordingVideoExportResolution.P1440 => "2K (1440p)",
            RecordingVideoExportResolution.P2160 => "4K (2160p)",
            _ => LicenseText("VideoExportCurrentCanvas")
        };
        // The dimensions come from resolving the preset against the canvas. Format and frame rate
        // are fixed here only to build the settings that do the resolving.
        var output = new RecordingVideoExportSettings(RecordingVideoExportFormat.Mp4, value, 30).Resolve(canvas);
        return $"{name} · {output.Width} × {output.Height}";
    }
}
