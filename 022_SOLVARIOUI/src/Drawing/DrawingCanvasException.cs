/*
 * Exception type for drawing-canvas errors, with message, inner-exception and serialization
 * constructors; the parameterless constructor supplies the message "Unknown".
 */
using System;
using System.Runtime.Serialization;

namespace SOLVARIO.UI.Drawing
{
    [Serializable]
    public class DrawingCanvasException : Exception
    {
        public DrawingCanvasException(string message)
            : base(message)
        {
        }

        public DrawingCanvasException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public DrawingCanvasException()
            : base("Unknown")
        {
        }

        protected DrawingCanvasException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
