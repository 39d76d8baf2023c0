/*
 * Groups two message types that declare no members, so only the type of each message carries
 * meaning.
 */
namespace SOLVARIO.Common
{
    public static class AppMessages
    {
        public class OnLicenseChangedMessage : Messages.BaseMessage
        {
        }

        public class OnFreeFeaturesInfoChangedMessage : Messages.BaseMessage
        {
        }
    }
}
