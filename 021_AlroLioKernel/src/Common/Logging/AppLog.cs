/*
 * Holds one process-wide log4net logger, acquired through LoggingService at Debug level on first
 * use.
 */
using log4net;

namespace AlroLio.Kernel.Common.Logging
{
    public class AppLog
    {
        public static ILog Instance { get; private set; }

        static AppLog()
        {
            Instance = LoggingService.AcquireLog(typeof (AppLog), TracingLevelsEnum.Debug);
        }
    }
}
