/*
 * A startup command that records the capture type and whether capture runs as a session; the
 * constructor sets both, and only subclasses can change them afterwards.
 */
namespace SOLVARIO.Common.App
{
    public class PdArticleCaptureCommand : PdStartupCommand
    {
        public PdArticleCaptureCommand(CaptureType captureType, bool isSession)
        {
            CaptureType = captureType;
            IsSession = isSession;
        }

        public CaptureType CaptureType { get; protected set; }

        public bool IsSession { get; protected set; }
    }
}
