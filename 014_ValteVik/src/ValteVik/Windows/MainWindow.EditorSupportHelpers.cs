/*
 * Helpers for the main editor window's partial class. They build the annotation-tool and
 * camera-layout toggle buttons, place caption and keystroke badges over the video frame, and route
 * activation events into draining activated project files. Several predicates check a result of
 * async work before it is applied. They compare the path, fingerprint, request version, navigation
 * revision or project reference that was captured earlier with the window's current fields. They
 * also check that the window has not closed.
 */
using Microsoft.UI.Windowing;
using Windows.Graphics;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Windows.Media.Editing;
using Primitives = Microsoft.UI.Xaml.Controls.Primitives;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// These exception types add no members of their own. Only their type tells them apart from the
    /// base exceptions they derive from.
    /// </summary>
    private sealed class BrandLogoLicenseRequiredException : InvalidOperationException;
    private sealed class BrandPresetTeamRequiredException : InvalidOperationException;
    private sealed class BrandPresetDestinationChangedException : IOException;
    /// <summary>
    /// Bundles one camera layout with the controls that make up its card, so that Select can
    /// restyle all of them together.
    /// </summary>
    private sealed record CameraLayoutCard(
        RecordingCameraLayout Layout,
        Primitives.ToggleButton Button,
        Border Shell,
        Border Glyph,
        TextBlock Title,
        FontIcon Check)
    {
        /// <summary>
        /// Holds the value from the last Select call. The private setter means only Select changes
        /// it.
        /// </summary>
        public bool Selected { get; private set; }

        /// <summary>
        /// A selected card gets border 2 and padding 7, and an unselected card gets border 1 and
        /// padding 8. Both add up to 9, so the card's content does not shift when the selection
        /// changes.
        /// </summary>
        public void Select(bool selected)
        {
            Selected = selected;
            Button.IsChecked = selected;
            Shell.Background = selected ? InspectorSelection : InspectorCard;
            Shell.BorderBrush = selected ? App.AccentTextBrush : InspectorBorder;
            Shell.BorderThickness = new Thickness(selected ? 2 : 1);
            Shell.Padding = new Thickness(selected ? 7 : 8);
            Glyph.BorderBrush = selected ? App.AccentTextBrush : InspectorGray;
            Title.FontWeight = selected ? FontWeights.SemiBold : FontWeights.Medium;
            Check.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    /// <summary>
    /// These static brushes are created once and shared by every window instance and every card.
    /// </summary>
    private static readonly SolidColorBrush InspectorGray = InspectorBrush(0xB3B3B3);
    private static readonly SolidColorBrush InspectorCanvas = InspectorBrush(0x191919);
    private static readonly SolidColorBrush InspectorCard = InspectorBrush(0x2D2D2D);
    private static readonly SolidColorBrush InspectorHover = InspectorBrush(0x353535);
    private static readonly SolidColorBrush InspectorSelection = InspectorBrush(0x424242);
    private static readonly SolidColorBrush InspectorBorder = InspectorBrush(0x484848);
    private static readonly Uri LicensePurchasePage = new("https://vendor.example/pricing/");
    private static readonly Uri LicenseManagementPage = new("https://vendor.example/activate/");
    private sealed partial record DesktopCaptureHandoff(
        SavedCaptureProject Capture,
        string Name,
        ProjectEditorWorkspace Workspace);
    /// <summary>
    /// The timer tick and an activation request both lead to the same drain of activated project
    /// files.
    /// </summary>
    private void HandleActivationTimerTick(Microsoft.UI.Dispatching.DispatcherQueueTimer _, object __) =>
        DrainActivatedProjectFilesAsync();
    private void HandleProjectActivationRequested() =>
        DrainActivatedProjectFilesAsync();
    private void HandleWindowActivationChanged(object _, WindowEventArgs __)
    {
        // The null-conditional call makes this a no-op when the activation timer was never
        // created.
        _projectActivationTimer?.Stop();
    }

    /// <summary>
    /// Brings the window forward first, so the licence center opens over it. The canResumeDelivery
    /// callback is passed through unchanged, and the result is the licence center's own result.
    /// </summary>
    private async Task<bool> ResolveLicenseAsync(
        string? notice,
        Func<ExportEntitlement, bool> canResumeDelivery)
    {
        Activate();
        return await ShowLicenseCenterAsync(notice, false, false, canResumeDelivery);
    }

    private async void HandleStyleColorSelected(uint color)
    {
        // A colour pick is ignored when no canvas style target is current. Otherwise only the
        // colour is supplied, and the other style argument is passed as null.
        var target = CurrentCanvasStyleTarget();
        if (target is not null)
            await ApplyCanvasStyleAsync(target, null, color);
    }
    /// <summary>
    /// Brushes for the caption lane and its fills, built once and shared.
    /// </summary>
    private static readonly SolidColorBrush CaptionLaneBrush = CaptionBrush(255, 44, 44, 44);
    private static readonly SolidColorBrush CaptionFill = CaptionBrush(59, 255, 149, 0);
    private static readonly SolidColorBrush CaptionSelectedFill = CaptionBrush(102, 255, 149, 0);

    private async Task LaunchActivationLinkAsync(Uri uri)
    {
        var ok = await TryLaunchApplicationUriAsync(uri);
        // The window may have closed while the launch was awaited, so its controls are left alone
        // in that case.
        if (_windowClosed) return;
        // A successful launch clears any earlier error text and hides it, so an old failure
        // message does not stay visible.
        SettingsLicenseLinkError.Text = ok
            ? string.Empty
            : LicenseText("LicenseActivationLinkUnavailable");
        SettingsLicenseLinkError.Visibility = ok ? Visibility.Collapsed : Visibility.Visible;
    }
    private void HandleProjectCanvasSizeChanged(object _, SizeChangedEventArgs __) =>
        UpdateVideoCanvasLayout();
    private static void UpdateVideoOverlay(
        Border badge,
        TextBlock label,
        TranslateTransform offset,
        string? value,
        bool keystroke,
        LogicalRect? frameBounds,
        RecordingCanvas canvas,
        double canvasWidth,
        double canvasHeight)
    {
        // With no frame bounds or no text, the badge is hidden and none of its layout is touched.
        if (frameBounds is not { } bounds || string.IsNullOrEmpty(value))
        {
            badge.Visibility = Visibility.Collapsed;
            return;
        }
        // Sizes come from the displayed frame's width and height, not the canvas, so the badge
        // scales with the video frame inside the canvas.
        var layout = VideoCaptionRenderer.Layout(bounds.Width, bounds.Height, keystroke, canvas.IsPortrait);
        label.Text = value;
        label.FontSize = layout.FontSize;
        badge.Padding = new Thickness(
            layout.HorizontalPadding, layout.VerticalPadding,
            layout.HorizontalPadding, layout.VerticalPadding);
        badge.CornerRadius = new CornerRadius(layout.CornerRadius);
        badge.MaxWidth = layout.MaximumWidth;
        // A caption is laid out centred across the canvas, so the offset is the wanted centre
        // minus the canvas centre. With bounds.X 100, AnchorX 300 and a canvas width of 1000, the
        // offset is 400 - 500 = -100. A keystroke badge is laid out from the canvas's left edge.
        offset.X = bounds.X + layout.AnchorX - (keystroke ? 0 : canvasWidth / 2);
        // The bottom margin lifts the badge from the canvas bottom to the frame's bottom, plus
        // layout.Bottom. With a canvas height of 800, bounds.Y 50 and a height of 600, the margin
        // is 150 + layout.Bottom.
        badge.Margin = new Thickness(
            0, 0, 0,
            canvasHeight - bounds.Y - bounds.Height + layout.Bottom);
        // The alignment must match the offset formula above: centred for captions and left-aligned
        // for keystrokes.
        badge.HorizontalAlignment = keystroke ? HorizontalAlignment.Left : HorizontalAlignment.Center;
        badge.VerticalAlignment = VerticalAlignment.Bottom;
        badge.Visibility = Visibility.Visible;
    }
    private void HandleProjectAnnotationSelectionChanged(
        object _, SelectionChangedEventArgs __) =>
        RefreshAnnotationKindFields();

    /// <summary>
    /// Each tool button is added to the panel and to _projectAnnotationToolButtons in the same
    /// order. A null kind is allowed and is passed on as is to SelectProjectAnnotationTool.
    /// </summary>
    private void AddProjectAnnotationTool(
        AnnotationKind? kind,
        VirtualKey? key,
        string glyph,
        string labelKey,
        string helpKey)
    {
        var button = new Primitives.ToggleButton
        {
            Width = 38,
            MinHeight = 36,
            Padding = new Thickness(0)
        };
        // Kinds from Ellipse through Counter show their glyph as plain text, and every other kind
        // uses an icon font. A null kind fails the pattern, so it also gets a FontIcon.
        button.Content = kind is >= AnnotationKind.Ellipse and <= AnnotationKind.Counter
            ? new TextBlock { Text = glyph, FontSize = 16 }
            : new FontIcon { Glyph = glyph, FontSize = 15 };
        var label = LicenseText(labelKey);
        AutomationProperties.SetName(button, label);
        // When there is a shortcut, its key name follows the label after two spaces in the tooltip
        // title.
        var title = key.HasValue ? $"{label}  {key}" : label;
        ToolTipService.SetToolTip(button, title + "\n" + LicenseText(helpKey));
        button.Click += (_, _) => SelectProjectAnnotationTool(kind);
        if (key is { } shortcutKey)
        {
            var accelerator = new KeyboardAccelerator { Key = shortcutKey };
            accelerator.Invoked += (_, args) =>
            {
                // The shortcut does nothing while the button is disabled or a text-accepting
                // control has focus, so typing a letter into a text box does not switch tools. The
                // event is marked handled only when the tool was actually selected.
                if (!button.IsEnabled || FocusedControlAcceptsText()) return;
                SelectProjectAnnotationTool(kind);
                args.Handled = true;
            };
            button.KeyboardAccelerators.Add(accelerator);
        }
        ProjectAnnotationTools.Children.Add(button);
        _projectAnnotationToolButtons.Add((kind, button));
    }

    /// <summary>
    /// Both canvas presets clear CustomSize, so that the chosen aspect applies instead of a custom
    /// size.
    /// </summary>
    private Task SetPortraitVideoCanvasAsync() => ChangeVideoCanvasAsync(
        static canvas => canvas with { Aspect = RecordingAspect.Vertical9x16, CustomSize = null });

    private Task SetLandscapeVideoCanvasAsync() => ChangeVideoCanvasAsync(
        static canvas => canvas with { Aspect = RecordingAspect.Wide16x9, CustomSize = null });
    /// <summary>
    /// The error helpers pair a fixed message key with the error detail from the caller.
    /// </summary>
    private void ShowVideoFocusError(string error) =>
        ShowVideoFocusMessage("VideoFocusSaveFailed", error);

    private void ShowVideoMusicError(string error) =>
        ShowVideoMusicMessage("VideoMusicFailed", error);

    private void ShowVideoCanvasError(string message) =>
        ShowVideoStyleFeedback("VideoCanvasSaveFailed", message);
    private bool IsSelectedVideoPlacement(RecordingMediaPlacement item) =>
        item.Id == _selectedVideoPlacement;
    private bool IsSelectedVideoClip(RecordingVideoClip clip) =>
        clip.Id == _selectedVideoClipId;
    /// <summary>
    /// Adds the step's timeline seek position to the pair. Start is nullable because SeekPosition
    /// can return no position.
    /// </summary>
    private (CaptureStep Step, int Index, TimeSpan? Start) CaptionWithStart(
        (CaptureStep Step, int Index) item) => (item.Step, item.Index,
            _recordingTimeline.SeekPosition(item.Step.Id));

    /// <summary>
    /// Returns false once the window has closed, or once the path, capture fingerprint or
    /// navigation revision differs from the values captured before the refresh started.
    /// </summary>
    private bool ProjectRefreshRemainsCurrent(
        string path, ProjectFileFingerprint previousCapture, long navigationRevision) =>
        !_windowClosed &&
        path == _lastVideoPath &&
        previousCapture == _lastVideoFingerprint &&
        navigationRevision == _projectNavigationRevision;

    /// <summary>
    /// The project is compared by reference, so a different OpenedProject instance counts as a
    /// change even if its contents are equal. The check also fails while the video view or step
    /// batch actions are showing.
    /// </summary>
    private bool ProjectBackgroundRequestRemainsCurrent(
        int request, OpenedProject? project, Guid? stepId) =>
        !_windowClosed &&
        request == _projectBackgroundRequestVersion &&
        ReferenceEquals(project, _openedProject) &&
        stepId == PrimaryProjectStepRow()?.Id &&
        !ShowingProjectVideo &&
        !UsingProjectStepBatchActions;

    /// <summary>
    /// Stacked is mapped to SideBySide, and every other layout is returned unchanged.
    /// </summary>
    internal static RecordingCameraLayout NormalizeCameraLayout(RecordingCameraLayout mode) =>
        mode == RecordingCameraLayout.Stacked ? RecordingCameraLayout.SideBySide : mode;

    /// <summary>
    /// Tests the Locked flag in the current thread's key state, so it reports the toggle state
    /// rather than whether the key is held.
    /// </summary>
    internal static bool IsCapsLockToggled(VirtualKey key) =>
        (InputKeyboardSource.GetKeyStateForCurrentThread(key) &
            global::Windows.UI.Core.CoreVirtualKeyStates.Locked) != 0;

    /// <summary>
    /// Tests the Down flag, so this is true only while the key is physically held.
    /// </summary>
    internal static bool IsProjectEditingKey(VirtualKey key) =>
        (InputKeyboardSource.GetKeyStateForCurrentThread(key) &
            global::Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;

    /// <summary>
    /// The scan must still be the current _projectTextHighlightScan by reference. This rejects a
    /// result once a newer scan has replaced it, even if the older token was never cancelled.
    /// </summary>
    private bool ShouldApplyProjectHighlightResult(
        CancellationToken token,
        CancellationTokenSource? scan,
        OpenedProject? project,
        Guid stepId) =>
        !_windowClosed &&
        !token.IsCancellationRequested &&
        ReferenceEquals(_projectTextHighlightScan, scan) &&
        !ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible &&
        PrimaryProjectStepRow()?.Id == stepId &&
        TryGetCurrentProject(project, out _);

    /// <summary>
    /// The label wraps and is centred inside the button. Both an automation name and an automation
    /// id are set on the button.
    /// </summary>
    internal static Primitives.ToggleButton CameraLayoutButton(
        string label, string id)
    {
        var button = new Primitives.ToggleButton
        {
            Content = new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MinHeight = 36
        };
        AutomationProperties.SetName(button, label);
        AutomationProperties.SetAutomationId(button, id);
        return button;
    }

    /// <summary>
    /// Two equal star-sized columns with a gap of 4 between them. The first button stays in the
    /// default column 0.
    /// </summary>
    internal static Grid TwoButtonRow(Primitives.ToggleButton first, Primitives.ToggleButton second)
    {
        var grid = new Grid { ColumnSpacing = 4 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.Children.Add(first);
        Grid.SetColumn(second, 1);
        grid.Children.Add(second);
        return grid;
    }
}
