using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Media.Playback;
using Windows.System;
using Windows.UI;
using Windows.ApplicationModel.Resources;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Pauses playback and saves the edit through ProjectManifestStore. The change is shown only if
    /// the same project view is still current when the save returns.
    /// </summary>
    private async Task ApplyVideoFrameStepAsync(RecordingFrameStepAction action)
    {
        if (!CanEditVideoFrameStep() || _openedProject is not { } project) return;
        ProjectPlayer.MediaPlayer?.Pause();
        // The navigation revision is captured so a result that arrives after the user moved on is
        // dropped.
        var navigation = _projectNavigationRevision;
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        // Add, Replace and Split register no step id, so selection changes never cancel them; only
        // closing the window does.
        _recordingStepEdit = (null, operation);
        var token = operation.Token;
        try
        {
            // _recordingStepEdit is already set, so this disables every frame-step button while
            // the save runs.
            UpdateVideoFrameStepControls();
            var selectedStep = SelectedRecordingActionStepId();
            // Replace and Split dereference the selection. Their buttons are enabled only while a
            // step is selected.
            var saved = action == RecordingFrameStepAction.Add
                ? await ProjectManifestStore.AddRecordingActionFrameStepAsync(project, selectedStep, token)
                : action == RecordingFrameStepAction.Replace
                    ? await ProjectManifestStore.ReplaceRecordingStepFrameAsync(project, selectedStep!.Value, token)
                    : await ProjectManifestStore.SplitRecordingStepAsync(project, selectedStep!.Value, token);
            // Leaves quietly when the view changed. The finally block still clears the edit.
            if (!TryGetRecordingStepView(project, navigation, out var current)) return;
            if (saved is null)
            {
                StatusText.Text = LicenseText("RecordingFrameStepFailed",
                    LicenseText("RecordingFrameStepChanged"));
                return;
            }
            _recordingStepEdit = null;
            // This reads the first step past the old count, so it relies on the saved manifest
            // having grown and holding the new step last. With 4 steps before the edit, the new
            // step is Steps[4]. A manifest that did not grow would throw here.
            var added = saved.Steps[project.Manifest.Steps.Count];
            var updated = current with
            {
                Manifest = saved,
                ScreenshotPaths = current.ScreenshotPaths.ToDictionary(),
                EvidencePaths = current.EvidencePaths.ToDictionary()
            };
            // The pre-edit manifest and screenshot map are recorded alongside the saved one.
            PresentRecordingStepChange(updated, project.Manifest, current.ScreenshotPaths, added.Id,
                action == RecordingFrameStepAction.Replace ? "RecordingFrameStepReplaced" :
                action == RecordingFrameStepAction.Split ? "RecordingFrameStepSplit" : "RecordingFrameStepAdded");
            await RefreshProjectLibraryAsync();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception failure) when (failure is IOException or InvalidDataException or UnauthorizedAccessException
            or JsonException)
        {
            // The failure is reported only while the same view is still shown.
            if (TryGetRecordingStepView(project, navigation, out _))
                StatusText.Text = LicenseText("RecordingFrameStepFailed", failure.Message);
        }
        finally
        {
            // Cleared on every exit, including cancellation and stale views, so the controls are
            // enabled again.
            _recordingStepEdit = null;
            // After the window closed, the controls are left untouched.
            if (!_windowClosed) UpdateVideoFrameStepControls();
        }
    }
}
