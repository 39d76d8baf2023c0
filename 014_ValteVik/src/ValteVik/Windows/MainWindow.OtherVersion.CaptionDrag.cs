using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task FinishVideoCaptionDragAsync(PointerRoutedEventArgs args)
    {
        if (_videoCaptionDrag?.PointerId != args.Pointer.PointerId) return;
        args.Handled = true;
        var drag = ResolveVideoCaptionDrag(
            _videoCaptionDrag, args.GetCurrentPoint(VideoTimelineContent).Position);
        _videoCaptionDrag = null;
        // The drag is cleared and the capture released before any check, so every exit leaves no
        // capture behind.
        VideoTimelineContent.ReleasePointerCaptures();
        if (_windowClosed || drag.Range is not { } range
            // The edit applies only to the state the drag started from.
            || _videoTrimState != drag.State || _openedProject is not { } opened) { DrawCaptionDragOutline(); return; }
        DrawCaptionDragOutline();
        var manual = drag.State.ManualCaptions;
        var corrections = drag.State.CaptionCorrections;
        if (!await SaveVideoEditAsync(opened, drag.State with { ManualCaptions = manual.Moved(
            drag.Caption.Index, range.Start, range.End, OriginalVideoDuration(),
            corrections?.RemapUtteranceSequences(manual, drag.Speech)) },
            "VideoEditSaveFailed", true, true)
            || _windowClosed) return;
        RefreshVideoCaptions();
    }
}
