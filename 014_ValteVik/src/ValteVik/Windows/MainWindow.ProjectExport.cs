/*
 * Exports the opened project's recording as an edited video or as edited captions.
 * ExportEditedVideoAsync refuses to start while any other save or export runs, and it falls back
 * to the original video when there are no edits and the entitlement forbids editing. Otherwise it
 * holds _exportingEditedRecording for its whole run. A loop publishes while editing is allowed and
 * asks ConfirmEditedRecordingExportAsync whether to go on when it is not. HasEditedRecording
 * decides whether the recording differs from the original.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using global::Windows.ApplicationModel.Activation;
using global::Windows.Storage;
using global::Windows.System;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using CaptureMode = ValteVik.Contracts.CaptureMode;
using Microsoft.Graphics.Canvas;
using System.Numerics;
using Windows.Graphics;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async void ExportEditedVideo_Click(object _, RoutedEventArgs args) =>
        await ExportEditedVideoAsync(subtitles: false);

    private async void ExportEditedCaptions_Click(object _, RoutedEventArgs args) =>
        await ExportEditedVideoAsync(subtitles: true);

    private async Task ExportEditedVideoAsync(bool subtitles)
    {
        // Caption export also requires real edits, while video export can go ahead on an unedited
        // recording.
        if (_windowClosed || _savingStepFraming || _exportingEditedRecording || _exportingOriginalVideo
            || _exportingOriginalCaptions || _savingVideoEdit || UsingVideoExportResult || _localExportProgress is not null
            || _openedProject is not { RecordingPath: not null } project || (subtitles && !HasEditedRecording(project)))
        {
            return;
        }

        bool hasEdits = HasEditedRecording(project);
        RecordingOverlaySelection overlays = SelectedRecordingOverlays();
        // Caption export never takes this fallback. Only an unedited video without the editing
        // entitlement is exported as the original.
        if (!subtitles && !hasEdits && !ExportEntitlementPolicy.AllowsVideoEditing(CurrentExportEntitlement()))
        {
            await ExportOriginalVideoAsync(editedFallback: false, overlays);
            return;
        }

        // The navigation revision is captured so every later check can stop the export once the
        // user has moved to another project.
        long navigation = _projectNavigationRevision;
        _exportingEditedRecording = true;
        // Refreshes the original-export controls so they reflect the busy flag just set.
        UpdateOriginalVideoExport();
        UpdateOriginalCaptionExport();
        try
        {
            // Both survive loop passes. The source is captured once and reused, and the draft is
            // updated by PublishEditedVideoAsync's callback and passed on to the confirmation.
            RecordingVideoExportSettings? draft = null;
            RecordingExportSource? source = null;
            while (CanContinueProjectExport(project, navigation) && IsCurrentRecordingExportProject(project))
            {
            if (ExportEntitlementPolicy.AllowsVideoEditing(CurrentExportEntitlement()))
            {
                // A changed preview source or a stale editor file ends the export before any
                // capture starts.
                if (_recordingPreviewSourceChanged)
                {
                    StatusText.Text = LicenseText("VideoOriginalSourceChanged");
                    return;
                }
                if (_editorRecordingFile is { } editorSource && !editorSource.IsCurrent)
                {
                    InvalidateChangedRecordingPreview();
                    return;
                }
                try
                {
                    source ??= await CaptureEditedRecordingSourceAsync(project);
                    // Checked again after the await, because the user may have navigated away
                    // while the source was captured.
                    if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project))
                    {
                        return;
                    }
                    if (subtitles)
                    {
                        await PublishEditedRecordingCaptionsAsync(project, source, navigation);
                    }
                    else
                    {
                        await PublishEditedVideoAsync(project, source, navigation, overlays, draft,
                            selection => draft = selection);
                    }
                    // A finished publish leaves the loop. Only the entitlement-change catch below
                    // falls through to the confirmation and another pass.
                    return;
                }
                catch (ExportEntitlementChangedException)
                {
                    // The message appears only if the export still belongs to the current
                    // navigation.
                    if (CanContinueProjectExport(project, navigation))
                    {
                        StatusText.Text = LicenseText("ExportEditedVideoRequiresPro");
                    }
                }
            }
            // Reached when editing is not allowed or the entitlement changed mid-export. False
            // stops the export, and true loops so the entitlement is checked again.
            if (!await ConfirmEditedRecordingExportAsync(project, navigation, overlays,
                draft, hasEdits, subtitles))
            {
                return;
            }
            }
        }
        catch (OperationCanceledException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText(subtitles
                    ? "RecordingCaptionExportCancelled" : "ExportOriginalVideoCancelled");
            }
        }
        catch (ProjectFileContentChangedException)
        {
            // A content change invalidates the preview only if the same project is still open
            // under the same navigation.
            if (navigation == _projectNavigationRevision && IsCurrentRecordingExportProject(project))
            {
                InvalidateChangedRecordingPreview();
            }
        }
        catch (NotSupportedException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText(subtitles
                    ? "ExportEditedCaptionsUnsupported" : "ExportEditedVideoUnsupported");
            }
        }
        catch (Exception exception)
        {
            if (!_windowClosed)
            {
                StatusText.Text = RecordingExportFailure(exception, subtitles
                    ? "ExportCaptionsFailed" : "ExportEditedVideoFailed");
            }
        }
        finally
        {
            // Cleared in finally so a failed or cancelled export never leaves the other exports
            // blocked.
            _exportingEditedRecording = false;
            if (!_windowClosed)
            {
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
            }
        }
    }

    /// <summary>
    /// A browser tutorial always counts as edited. Otherwise a null trim state means no edits, and
    /// any departure from the defaults counts as an edit: an active trim, a non-original canvas,
    /// clips, camera scenes, focus clips, music, placements or caption edits.
    /// </summary>
    private bool HasEditedRecording(OpenedProject project) =>
        project is not null && project.RecordingPath is not null && IsCurrentRecordingExportProject(project) &&
        (HasBrowserTutorial(project) ||
        (_videoTrimState is not null &&
            !(_videoTrimState is { Trim: { IsActive: false }, Canvas.IsOriginal: true } &&
            _videoTrimState.Clips is null && _videoTrimState.CameraScenes is null &&
            _videoTrimState.Focus is not { HasClips: true } && _videoTrimState.Music is null &&
            _videoTrimState.Placements is not { HasItems: true } &&
            !_videoTrimState.HasCaptionEdits)));
}
