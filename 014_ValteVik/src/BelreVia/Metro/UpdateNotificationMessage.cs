using static SOLVARIO.Common.Messages;

namespace BelreVia.Metro
{
    /// <summary>Result of an update check: the short text shown in place of the licence info.</summary>
    public class UpdateInfoResult
    {
        public string ShortText { get; set; }
    }

    /// <summary>Tells the start page that an update is available.</summary>
    public class UpdateNotificationMessage : BaseMessage
    {
        public UpdateNotificationMessage(UpdateInfoResult updateInfo) { UpdateInfo = updateInfo; }
        public UpdateInfoResult UpdateInfo { get; private set; }
    }
}
