using System;
using AlroLio.Kernel.Common.Logging;
using log4net;

namespace SOLVARIO.Common {
    /// <summary>
    /// Static application log of the SOLVARIO line, written through LoggingService to the shared log file.
    /// </summary>
    public static class PDLog {
        private static readonly ILog Log = LoggingService.AcquireLog(typeof(PDLog), TracingLevelsEnum.Debug);

        /// <summary>
        /// Without arguments the text is logged as is, so braces in it are not read as
        /// placeholders.
        /// </summary>
        private static string Format(string format, object[] args) {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        /// <summary>
        /// With no message only the exception text is logged. Otherwise the message comes first,
        /// then a new line, then the exception.
        /// </summary>
        private static string Format(Exception ex, object message) {
            return message == null ? Convert.ToString(ex) : message + Environment.NewLine + ex;
        }

        public static void Debug(string format, params object[] args) { Log.Debug(Format(format, args)); }
        public static void Debug(Exception ex, object message = null) { Log.Debug(Format(ex, message)); }
        public static void Warn(string format, params object[] args) { Log.Warn(Format(format, args)); }
        public static void Warn(Exception ex, object message = null) { Log.Warn(Format(ex, message)); }
        public static void Error(string format, params object[] args) { Log.Error(Format(format, args)); }
        public static void Error(Exception ex, object message = null) { Log.Error(Format(ex, message)); }
        public static void Fatal(string format, params object[] args) { Log.Fatal(Format(format, args)); }
        public static void Fatal(Exception ex, object message = null) { Log.Fatal(Format(ex, message)); }
    }
}
