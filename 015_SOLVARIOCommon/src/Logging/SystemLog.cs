/*
 * Forwards messages at five severity levels to AppLog.Instance, then raises LogUpdated with the
 * same text and level so listeners can mirror what is logged. Each level has a plain method that
 * calls ToString on the message and a format method built on string.Format. Every call writes
 * through AppLog first and notifies subscribers second. A single shared instance is created on the
 * first read of Instance and reused after that.
 */
using System;
using AlroLio.Kernel.Common.Logging;

namespace SOLVARIO.Common.Logging
{
    using HandlersList = System.EventHandler<SystemLogEventArgs>;

    public class SystemLog
    {
        public event HandlersList LogUpdated;

        /// <summary>
        /// Level defaults to Debug, which the Debug methods rely on by leaving it out.
        /// </summary>
        public void OnLogUpdated(string message, TracingLevelsEnum level = TracingLevelsEnum.Debug, Exception error = null)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave a null to invoke.
            HandlersList handler = LogUpdated;
            
            if (handler != null)
            {
                var e = new SystemLogEventArgs
                            {
                                Exception = error,
                                Message = message,
                                TracingLevelsEnum = level
                            };

                handler(this, e);
            }
        }
        

        private static SystemLog _instance;

        public static SystemLog Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SystemLog();
                }

                return _instance;
            }
        }

        public bool OnlyErrorsAndWarnings { get; set; }

        public static string LogFilePath
        {
            get
            {
                return LoggingService.LogFilePath;
            }
        }

        /// <summary>
        /// Shuts down the repository behind AppLog's logger; no LogUpdated event is raised here.
        /// </summary>
        public void Close()
        {
            AppLog.Instance.Logger.Repository.Shutdown();
        }

        public void Debug(object message)
        {
            AppLog.Instance.Debug(message);
            // The message must not be null, since ToString is called on it after AppLog has
            // already received it.
            OnLogUpdated(message.ToString());
        }

        public void DebugFormat(string format, object arg1)
        {
            // Formatting once here means AppLog and listeners get the same string; for example,
            // format "x={0}" with 5 gives "x=5" to both.
            string formattedMessage = string.Format(format, arg1);

            AppLog.Instance.Debug(formattedMessage);
            OnLogUpdated(formattedMessage);
        }

        public void DebugFormat(string format, params object[] args)
        {
            AppLog.Instance.DebugFormat(format, args);
            // AppLog receives the format and arguments unformatted, while the text for listeners
            // is built separately here with string.Format.
            OnLogUpdated(string.Format(format, args));
        }

        public void Info(object message)
        {
            AppLog.Instance.Info(message);
            OnLogUpdated(message.ToString(), TracingLevelsEnum.Info);
        }

        public void InfoFormat(string format, params object[] args)
        {
            AppLog.Instance.InfoFormat(format, args);
            OnLogUpdated(string.Format(format, args), TracingLevelsEnum.Info);
        }

        public void Warn(object message)
        {
            AppLog.Instance.Warn(message);
            OnLogUpdated(message.ToString(), TracingLevelsEnum.Warn);
        }

        public void WarnFormat(string format, params object[] args)
        {
            AppLog.Instance.WarnFormat(format, args);
            OnLogUpdated(string.Format(format, args), TracingLevelsEnum.Warn);
        }

        public void Error(object message)
        {
            AppLog.Instance.Error(message);
            OnLogUpdated(message.ToString(), TracingLevelsEnum.Error);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            AppLog.Instance.ErrorFormat(format, args);
            OnLogUpdated(string.Format(format, args), TracingLevelsEnum.Error);
        }

        public void Fatal(object message)
        {
            AppLog.Instance.Fatal(message);
            OnLogUpdated(message.ToString(), TracingLevelsEnum.Fatal);
        }

        public void FatalFormat(string format, params object[] args)
        {
            AppLog.Instance.FatalFormat(format, args);
            OnLogUpdated(string.Format(format, args), TracingLevelsEnum.Fatal);
        }
    }
}
