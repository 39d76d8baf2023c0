/*
 * Defines a notification payload with a severity, a text and a display time in milliseconds. A new
 * instance starts as Info, with the display time taken from the UI's application notification
 * time.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.UI;

namespace BelreVia.Metro
{
    public class Messages
    {
        public static class Notifications
        {
            public enum NotificationType
            {
                /// <summary>
                /// Info is pinned to 0, so it is also the enum's default value.
                /// </summary>
                Info = 0,
                Warning,
                Error
            }
            
            public class ApplicationNotificationMessage
            {
                public ApplicationNotificationMessage()
                {
                    // The int cast drops any fractional part of the configured TimeSpan, so 1500.7
                    // ms becomes 1500.
                    NotificationTimeMsec = (int)(UIConstants.AppNotificationTime.TotalMilliseconds);
                    NotificationType = NotificationType.Info;
                }

                public NotificationType NotificationType { get; set; }
                
                public string Notification { get; set; }

                public int NotificationTimeMsec { get; set; }
            }
        }
    }
}
