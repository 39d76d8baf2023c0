/*
 * Stops a pending reply text highlight scan, clears its "finding" status only if that message is
 * still shown, and reports whether a scan existed.
 */
namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    private bool CancelReplyTextHighlight()
    {
        if (_replyTextHighlightScan is not { } scan)
        {
            return false;
        }
        _replyTextHighlightScan = null;
        scan.Cancel();
        if (!_closed && _status.Text == Text("ScreenshotTextHighlightFinding"))
        {
            _status.Text = string.Empty;
        }
        return true;
    }
}
