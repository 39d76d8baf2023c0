/*
 * Declares the private enums that MainWindow's other partial parts switch on. It also ends a video
 * trim drag when the pointer is released, applying the final position and saving the resulting
 * draft.
 */
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Project;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private enum CaptionGesture
    {
        Move,
        Start,
        End
    }

    private enum DocumentStepEdit
    {
        Skip,
        Restore,
        Duplicate,
        Delete,
        InsertNote,
        InsertSection,
        Move,
        DeleteSelection,
        SkipSelection,
        RestoreSelection,
        MergeSelection,
        RotateScreenshot,
        MergeNext,
        MoveUp,
        MoveDown,
        ChangeImage,
        AdjustPixelate,
        AdjustRay,
        RedactFaceRegions,
        EnhanceSelection
    }

    private enum LibraryFixedScope
    {
        All,
        VideoEditor,
        History,
        Screenshots
    }

    private enum OnboardingPage
    {
        Welcome,
        Capture,
        Edit,
        Permissions,
        Mode
    }

    private enum RecordingFrameStepAction
    {
        Add,
        Replace,
        Split
    }

    private enum Showcase
    {
        Guide,
        Video,
        Reply,
        Capture
    }

    private enum VideoInspector
    {
        Steps,
        Style,
        Focus,
        Camera,
        Captions,
        Music,
        Media
    }

    /// <summary>
    /// Only the pointer that started the drag can end it. A release from any other pointer, or one
    /// when no drag is active, is ignored.
    /// </summary>
    private async void VideoTrimHandle_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // A completed drag commits the proposal and stops before saving.
        if (_videoTrimDrag?.PointerId == e.Pointer.PointerId)
        {
            // Replays the move handler so the release position is folded into the draft before the
            // draft is read.
            VideoTrimHandle_PointerMoved(sender, e);
            var draft = _videoTrimDrag.Draft;
            // Cleared before the await, so events arriving during the save no longer see an active
            // drag.
            _videoTrimDrag = null;
            (sender as FrameworkElement)?.ReleasePointerCapture(e.Pointer);
            UpdateVideoTrimOverlay();
            e.Handled = true;
            // Saves the draft captured above, which is unaffected by the field now being null.
            await SaveVideoTrimAsync(draft);
        }
    }
}
