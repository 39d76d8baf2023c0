/*
 * Message types for the screenshot capture flow, all deriving from Messages.BaseMessage. They
 * carry a capture type, captured screenshots and optional extra properties.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using Se7enRedLines.Collections;

namespace SOLVARIO.UI
{
    public static class CapturingMsg
    {
        public class CaptureScreenshotMessage : Messages.BaseMessage
        {
            /// <summary>
            /// Properties may be an anonymous object or null. Null becomes an empty anonymous
            /// object, so the dictionary is never built from null.
            /// </summary>
            public CaptureScreenshotMessage( CaptureType captureType, object properties = null ) : this( captureType, new DataValueDictionary<object>( properties ?? new { } ) )
            {
            }

            public CaptureScreenshotMessage( CaptureType captureType, DataValueDictionary<object> properties )
            {
                CaptureType = captureType;
                Properties = properties;
            }

            public CaptureType CaptureType { get; protected set; }
            public DataValueDictionary<object> Properties { get; protected set; }
        }

        /// <summary>
        /// Unlike the single-shot messages, the session messages carry only the capture type and
        /// allow it to be set publicly.
        /// </summary>
        public class CaptureScreenshotSessionMessage : Messages.BaseMessage
        {
            public CaptureScreenshotSessionMessage( CaptureType captureType )
            {
                CaptureType = captureType;
            }

            public CaptureType CaptureType { get; set; }
        }

        public class QuickCaptureScreenshotMessage : Messages.BaseMessage
        {
            public QuickCaptureScreenshotMessage( CaptureType captureType, object properties = null ) : this( captureType, new DataValueDictionary<object>( properties ?? new { } ) )
            {
            }

            public QuickCaptureScreenshotMessage( CaptureType captureType, DataValueDictionary<object> properties )
            {
                CaptureType = captureType;
                Properties = properties;
            }

            public CaptureType CaptureType { get; protected set; }
            public DataValueDictionary<object> Properties { get; protected set; }
        }

        public class QuickCaptureScreenshotSessionMessage : Messages.BaseMessage
        {
            public QuickCaptureScreenshotSessionMessage( CaptureType captureType )
            {
                CaptureType = captureType;
            }

            public CaptureType CaptureType { get; set; }
        }

        /// <summary>
        /// PreCaptureMessage and PostCaptureMessage carry no data. Only the message type itself
        /// signals the event.
        /// </summary>
        public class PreCaptureMessage : Messages.BaseMessage
        {
        }

        public class PostCaptureMessage : Messages.BaseMessage
        {
        }

        public class ScreenshotCapturedMessage : Messages.BaseMessage
        {
            /// <summary>
            /// This overload follows the same null-to-empty rule as CaptureScreenshotMessage for
            /// its properties.
            /// </summary>
            public ScreenshotCapturedMessage( Screenshot screenshot, object properties = null ) : this( screenshot, new DataValueDictionary<object>( properties ?? new { } ) )
            {
            }

            public ScreenshotCapturedMessage( Screenshot screenshot, DataValueDictionary<object> properties )
            {
                Screenshot = screenshot;
                Properties = properties;
            }

            /// <summary>
            /// Leaves Screenshot and Properties null, so receivers must handle both being null.
            /// </summary>
            public ScreenshotCapturedMessage()
            {
            }

            public Screenshot Screenshot { get; protected set; }
            public DataValueDictionary<object> Properties { get; protected set; }
        }

        public class ScreenshotCapturedBatchMessage : Messages.BaseMessage
        {
            public ScreenshotCapturedBatchMessage( Screenshot[] screenshots )
            {
                // The array is stored as given, without copying or checking for null.
                Screenshots = screenshots;
            }

            public Screenshot[] Screenshots { get; protected set; }
        }
    }
}
