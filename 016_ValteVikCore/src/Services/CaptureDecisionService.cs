/*
 * Declares why a capture may be ignored, and the interface that makes that decision for each
 * capture.
 */
namespace ValteVik.Core.Services;

public enum CaptureIgnoreReason
{
    /// <summary>
    /// None is the zero value, so a default CaptureIgnoreReason means the capture is not ignored.
    /// </summary>
    None,
    Injected,
    OwnedWindow,
    Paused,
    Debounced,
}

public interface ICaptureDecisionService
{
    CaptureDecision Decide(CaptureDecisionContext context);
}
