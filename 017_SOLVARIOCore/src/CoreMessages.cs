/*
 * Defines the string keys and payload types passed through the messaging layer, grouped by area:
 * capture, document model and recording. Each key pairs with the nested class that carries its
 * data, so a sender and a receiver must agree on both the string and the payload type.
 */
using System.Drawing;
using System.Windows.Forms;
using SOLVARIO.Core.Capture;
using SOLVARIO.Core.Capture.Screen;
using SOLVARIO.Core.Input;
using SOLVARIO.Core.Models;
using SOLVARIO.Common.Logging;

namespace SOLVARIO.Core
{
    /// <summary>
    /// Describes all messages that handles by Messaging module
    /// All messages should be defined in these namespace for convenient use across modules
    /// </summary>
    public static class CoreMessages
    {
        public static class Screenchots
        {
            public static string PreCapture = "capture.pre";
            public static string PostCapture = "capture.post";
            public static string CaptureRequest = "capture.request";
            public static string ScreenshotCaptured = "screenshot.captured";

            /// <summary>
            /// Payload for the capture.request key; it carries the CaptureParams of a requested
            /// capture.
            /// </summary>
            public class CaptureRequestMessage
            {
                public CaptureParams Params { get; set; }
            }

            public class ScreenshotCapturedMessage
            {
                /// <summary>
                /// The captured image is carried twice, as a GDI+ Bitmap and as a WPF BitmapSource.
                /// It travels with text about the active window and control and with the cursor
                /// state at capture time.
                /// </summary>
                public System.Drawing.Bitmap Bitmap { get; set; }
                public System.Windows.Media.Imaging.BitmapSource BitmapSource { get; set; }
                public string LastActions { get; set; }
                public string ForegroundWindowCaption { get; set; }
                public string ActiveControlText { get; set; }
                public CursorInfo Cursor { get; set; }
            }
        }

        public static class Models
        {
            public static string NewSlide = "new.slide";

            public class NewSlideMessage
            {
                public Slide Slide { get; set; }
            }
        }

        public static class Recording
        {
            public static string RecorderStateChanged = "recorder.changed";

            /// <summary>
            /// Carries both states so a listener can react to the transition and not only to the
            /// new state.
            /// </summary>
            public class RecorderStateChangedMessage
            {
                public RecorderState NewState { get; set; }
                public RecorderState OldState { get; set; }
            }
        }

    }


}
