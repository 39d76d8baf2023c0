/*
 * Configures log4net so that messages go to a colored console and to one shared rolling log file.
 * The static constructor attaches the console appender to the repository's root. AcquireLog hands
 * out named loggers, each cached by type name. Each logger is wired through its own
 * threshold-filtered forwarder to the single file appender built on the first call.
 * TracingLevelsEnum values are mapped to log4net levels by their numeric order.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using log4net.Config;
using System.Security.Principal;
using System.IO;

namespace AlroLio.Kernel.Common.Logging
{
    public enum TracingLevelsEnum
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public static class LoggingService
    {
        /// <summary>
        /// Cache keyed by the simple type name, so two types with the same name in different
        /// namespaces share one logger and the first caller's threshold.
        /// </summary>
        private static Dictionary<string, ILog> loggers = new Dictionary<string, ILog>();
        /// <summary>
        /// Created on the first AcquireLog call and reused by every later logger, so all of them
        /// write to one file.
        /// </summary>
        private static RollingFileAppender fileAppender;
        /// <summary>
        /// Pattern: thread name in brackets, timestamp, level left-aligned in five characters,
        /// message, newline.
        /// </summary>
        private static readonly string default_format = "[%t] %d{yyyy-MM-dd HH:mm:ss} %-5p - %m%n";

        static LoggingService()
        {
            //Configure Console
            ColoredConsoleAppender cappender = new ColoredConsoleAppender();
            cappender.Layout = new log4net.Layout.PatternLayout(default_format);

            ColoredConsoleAppender.LevelColors infocolors = new ColoredConsoleAppender.LevelColors();
            infocolors.Level = log4net.Core.Level.Info;
            infocolors.ForeColor = ColoredConsoleAppender.Colors.Cyan | ColoredConsoleAppender.Colors.HighIntensity;
            cappender.AddMapping(infocolors);

            ColoredConsoleAppender.LevelColors errorcolors = new ColoredConsoleAppender.LevelColors();
            errorcolors.Level = log4net.Core.Level.Error;
            errorcolors.ForeColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity;
            cappender.AddMapping(errorcolors);

            ColoredConsoleAppender.LevelColors fatalcolors = new ColoredConsoleAppender.LevelColors();
            fatalcolors.Level = log4net.Core.Level.Fatal;
            fatalcolors.ForeColor = ColoredConsoleAppender.Colors.HighIntensity | ColoredConsoleAppender.Colors.Yellow;
            fatalcolors.BackColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity;
            cappender.AddMapping(fatalcolors);

            ColoredConsoleAppender.LevelColors debugcolors = new ColoredConsoleAppender.LevelColors();
            debugcolors.Level = log4net.Core.Level.Debug;
            debugcolors.ForeColor = ColoredConsoleAppender.Colors.Purple | ColoredConsoleAppender.Colors.HighIntensity;
            cappender.AddMapping(debugcolors);

            ColoredConsoleAppender.LevelColors warncolors = new ColoredConsoleAppender.LevelColors();
            warncolors.Level = log4net.Core.Level.Warn;
            warncolors.ForeColor = ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.HighIntensity;
            cappender.AddMapping(warncolors);

            cappender.ActivateOptions();

            ILog logger = LogManager.GetLogger(typeof(LoggingService));
            // BasicConfigurator adds the console appender to the root logger, so events from
            // loggers in this repository reach the console without passing through the forwarders'
            // thresholds.
            BasicConfigurator.Configure(logger.Logger.Repository, cappender);
        }

        /// <summary>
        /// Synchronized makes the whole method lock on the type, serializing access to the cache
        /// and the lazy creation of the file appender.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static ILog AcquireLog(System.Type type, TracingLevelsEnum traceLevel)
        {
            string logName = type.Name;
            string logFile = LogFilePath;

            // A cached logger is returned as is; the traceLevel of this later call is ignored.
            if (loggers.ContainsKey(logName) && loggers[logName] != null)
                return loggers[logName];

            ILog log = LogManager.GetLogger(logName);

            RollingFileAppender appender = fileAppender;
            if (appender == null)
            {
                appender = new RollingFileAppender();
                appender.Layout = new log4net.Layout.PatternLayout(default_format);

                appender.File = logFile;
                // Rolls by size: about 1,000,000 bytes per file, keeping up to 10 older files,
                // while the active file keeps the same name.
                appender.MaxFileSize = 1000000;
                appender.MaxSizeRollBackups = 10;
                appender.RollingStyle = RollingFileAppender.RollingMode.Size;
                appender.StaticLogFileName = true;
                appender.AppendToFile = true;

                appender.ActivateOptions();
                fileAppender = appender;
            }
            // Every named logger forwards to the one shared file appender with its own threshold.
            ForwardingAppender forwarder = new ForwardingAppender();
            // Example: Warn has value 2, which SetTracingLevel maps to Level.Warn, so this
            // logger's Debug and Info events do not reach the file.
            forwarder.Threshold = SetTracingLevel((int)traceLevel);
            forwarder.AddAppender(appender);
            forwarder.ActivateOptions();
            ((log4net.Repository.Hierarchy.Logger)log.Logger).AddAppender(forwarder);

            loggers.Add(logName, log);
            return log;
        }

        public static string LogFilePath
        {
            get {
                // Built from the user's roaming application data folder plus a fixed relative
                // path, and recomputed on each read.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"/StepsToReproduce/Logs/Applog.log";
            }
        }

        /// <summary>
        /// Maps the enum's numeric value 0 through 4 onto the matching log4net level; any other
        /// number yields Level.All, which lets every event pass.
        /// </summary>
        private static log4net.Core.Level SetTracingLevel(int level)
        {
            log4net.Core.Level tracinglevel = log4net.Core.Level.All;
            switch (level)
            {
                case 0:
                    tracinglevel = log4net.Core.Level.Debug;
                    break;
                case 1:
                    tracinglevel = log4net.Core.Level.Info;
                    break;
                case 2:
                    tracinglevel = log4net.Core.Level.Warn;
                    break;
                case 3:
                    tracinglevel = log4net.Core.Level.Error;
                    break;
                case 4:
                    tracinglevel = log4net.Core.Level.Fatal;
                    break;
            }
            return tracinglevel;
        }
    }    
}
