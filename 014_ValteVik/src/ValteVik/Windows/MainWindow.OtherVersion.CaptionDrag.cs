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
        if (!await SaveVideoEditAsync(opened, drag.Caption.Index < 0 ? drag.State with { ManualCaptions = manual.WithRange(
            drag.Caption.Index, range) } : drag.State with { CaptionCorrections = (corrections ?? RecordingCaptionCorrections.Empty)
            .WithRange(drag.Caption.Index, drag.Speech![drag.Caption.Index], range) },
            "VideoEditSaveFailed", true, true)
            || _windowClosed) return;
        RefreshVideoCaptions();
    }
}
