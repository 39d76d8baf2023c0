using System;

namespace SOLVARIO.Common.Logging
{
    /// <summary>
    /// One message written through SystemLog.
    /// </summary>
    public class SystemLogEventArgs : EventArgs
    {
        public string Message { get; set; }
        public TracingLevelsEnum TracingLevelsEnum { get; set; }
        public Exception Exception { get; set; }
    }
}
