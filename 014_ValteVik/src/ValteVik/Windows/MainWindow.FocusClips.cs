/*
 * Supplies the focus track's layout and availability checks and sets up the focus inspector. The
 * track's vertical position depends on whether captions occupy the row above it. Whether it
 * appears depends on the trim state's focus data and on which inspector is open.
 * InitializeVideoFocus labels the controls and attaches handlers that lead to access checks, point
 * picking, applying, generating and removal, while ResetVideoFocus returns all of that interaction
 * state to idle.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// The focus row sits one caption pitch lower when captions are shown; otherwise it starts at
    /// the caption track's top.
    /// </summary>
    private double VideoFocusTrackTop => CaptionTrackTop + (HasTimelineCaptions ? CaptionTrackPitch : 0);

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the row shows when focus clips exist. It also
    /// shows when the focus inspector is open and focus data exists, even if that data has no clips
    /// yet.
    /// </summary>
    private bool HasVideoFocusTrack
        => _videoTrimState?.Focus?.HasClips == true || _videoInspector == VideoInspector.Focus
            && _videoTrimState?.Focus is not null;

    private RecordingFocusClip? SelectedVideoFocus => _videoTrimState?.Focus?.Find(_selectedVideoFocusId);

    /// <summary>
    /// Fits(...) == true also fails when the trim state or its focus data is null, so the focus
    /// tools stay off until focus data that fits the original video duration is present.
    /// </summary>
    private bool CanUseVideoFocus => !_windowClosed && !_applicationExitInProgress && !_savingVideoEdit && !_licenseDialogOpen
        && !_generatingVideoFocus && ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible
        && _videoInspector == VideoInspector.Focus && _videoTrimState?.Focus?.Fits(OriginalVideoDuration()) == true;

    // Labels the focus inspector and its timeline buttons and wires their commands.
    private void InitializeVideoFocus()
    {
        SetAccessibleLabel(VideoInspectorFocusButton, "VideoFocusPanel");
        SetAccessibleLabel(VideoFocusLeadingHandle, "VideoFocusResizeStart");
        SetAccessibleLabel(VideoFocusTrailingHandle, "VideoFocusResizeEnd");
        ToolTipService.SetPlacement(VideoInspectorFocusButton, PlacementMode.Right);
        VideoFocusHeading.Text = LicenseText("VideoFocusHeading");
        VideoFocusAccessNotice.Text = LicenseText("VideoInspectorProDetail");
        VideoFocusUnlockButton.Content = LicenseText("VideoInspectorUnlock");
        VideoFocusAmount.Header = LicenseText("VideoFocusAmount");
        VideoFocusLength.Header = LicenseText("VideoFocusLength");
        VideoFocusTransition.Header = LicenseText("VideoFocusTransition");
        VideoFocusFollowsCursor.Header = LicenseText("VideoFocusFollowCursor");
        VideoFocusApplyButton.Content = LicenseText("VideoCanvasApply");
        VideoFocusApplyAllButton.Content = LicenseText("VideoFocusApplyAll");
        VideoFocusDeleteButton.Content = LicenseText("VideoFocusRemove");
        VideoFocusChangeButton.Content = LicenseText("VideoFocusChangePoint");
        VideoFocusAutoButton.Content = LicenseText("VideoFocusAuto");
        // The inspector is refreshed after the access prompt whatever the prompt returns, so the
        // panel reflects any change in entitlement.
        VideoFocusUnlockButton.Click += async (_, _) =>
        {
            await RequireVideoEditingAccessAsync();
            UpdateVideoFocusInspector();
        };
        VideoFocusPickButton.Click += async (_, _) => await BeginVideoFocusPickAsync(false);
        // Both pick buttons share one routine; the flag separates picking for a new point from
        // re-picking the selected focus's point.
        VideoFocusChangeButton.Click += async (_, _) => await BeginVideoFocusPickAsync(forSelected: true);
        VideoFocusApplyButton.Click += async (_, _) => await ApplySelectedVideoFocusAsync();
        VideoFocusApplyAllButton.Click += async (_, _) => await ApplyVideoFocusScaleAsync();
        VideoFocusAutoButton.Click += async (_, _) => await GenerateVideoFocusAsync();
        SetAccessibleLabel(VideoTimelineFocusAdd, "VideoFocusAdd");
        SetAccessibleLabel(VideoTimelineFocusAuto, "VideoFocusAuto");
        VideoTimelineFocusAdd.Click += async (_, _) =>
        {
            SetVideoInspector(VideoInspector.Focus);
            await BeginVideoFocusPickAsync(false);
        };
        VideoTimelineFocusAuto.Click += async (_, _) =>
        {
            SetVideoInspector(VideoInspector.Focus);
            // Unlike the inspector's Auto button, this timeline button checks editing access first
            // and generates only when access is granted.
            if (await RequireVideoEditingAccessAsync()) await GenerateVideoFocusAsync();
        };
        VideoFocusDeleteButton.Click += async (_, _) => await RemoveSelectedVideoFocusAsync();
    }

    private void VideoInspectorFocus_Click(object sender, RoutedEventArgs args)
        => SetVideoInspector(VideoInspector.Focus);

    // Clears the focus selection, any point pick or resize in progress, and
    // their overlays.
    private void ResetVideoFocus()
    {
        _selectedVideoFocusId = null;
        _displayedFocusProperties = null;
        // The pick is cleared before the overlays are updated, so they are drawn with no pick in
        // progress.
        _videoFocusPick = null;
        UpdateVideoFocusPickOverlays();
        CancelVideoFocusResize();
        VideoFocusPickLayer.Visibility = Visibility.Collapsed;
        VideoFocusFeedback.Visibility = Visibility.Collapsed;
        _focusedVideoPicture = null;
    }
}
