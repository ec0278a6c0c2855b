/*
 * Collects the program's log lines, drops those below the current level or lacking the filter
 * text, and hands the rest to a log4net repository of its own and to a delegate. GetLogger builds
 * the repository lazily under SyncRoot, Dispose tears it down and ResetLogger rebuilds it.
 * currentLevel is kept apart from the repository, so a level set before the repository exists
 * still applies once GetLogger creates it.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Utils
{
    public delegate void WriteLogDelegate(LogLevel level, string info, Exception ex);

    /// <summary>
    /// The program's log: lines at or above the level set go to a rolling log4net file (when
    /// log4net is enabled) and to OnWriteLogDelegate.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// A separate log4net repository, so this setup leaves the default one alone.
        /// </summary>
        private const string RepositoryName = "Utils.LogHelper";
        /// <summary>
        /// Guards logger and the repository's setup, so GetLogger, Dispose and UpdateLog4NetLevel
        /// don't interleave.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static ILog logger;
        private static LogLevel currentLevel = LogLevel.INFO;

        public static bool IsSupportLog4netLogger { get; set; }

        /// <summary>
        /// True: the log folder is "log" beside the program; false: under the user's local
        /// application data.
        /// </summary>
        public static bool IsSelfContained { get; set; } = true;

        /// <summary>
        /// When set, only lines that contain this text are written.
        /// </summary>
        public static string Log4netLoggerFilter { get; set; }

        public static WriteLogDelegate OnWriteLogDelegate { get; set; }

        public static string LogFolder => IsSelfContained
            ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorviLio", "log");

        public static void UpdateLog4NetLevel(LogLevel level)
        {
            lock (SyncRoot)
            {
                // Stored first, so a repository created later by GetLogger starts at this level;
                // when one already exists, its root level changes at once.
                currentLevel = level;
                if (logger != null)
                {
                    ((Hierarchy)LogManager.GetRepository(RepositoryName)).Root.Level = ToLog4netLevel(level);
                }
            }
        }

        public static void WriteLog(LogLevel level, string info)
        {
            WriteLog(level, info, null);
        }

        public static void WriteLog(LogLevel level, string info, Exception ex)
        {
            // Levels compare by their numbers: with the level at INFO (4), DEBUG (3) is dropped
            // and WARN (5) passes; OFF on either side drops every line.
            if (level == LogLevel.OFF || level < currentLevel || currentLevel == LogLevel.OFF)
            {
                return;
            }
            var filter = Log4netLoggerFilter;
            // The filter matches ignoring case, so "pipe" keeps "NamedPipeHelper.SendAsync
            // failed"; a null message never matches.
            if (!string.IsNullOrEmpty(filter) && (info == null || info.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0))
            {
                return;
            }
            if (IsSupportLog4netLogger)
            {
                try
                {
                    // Passing typeof(LogHelper) as the boundary type lets log4net find the real
                    // caller's frame rather than this method's.
                    GetLogger().Logger.Log(typeof(LogHelper), ToLog4netLevel(level), info, ex);
                }
                catch (Exception)
                {
                    // A log file that can't be written must not stop the caller.
                }
            }
            // Called whether or not log4net is on, after the file write was tried.
            OnWriteLogDelegate?.Invoke(level, info, ex);
        }

        /// <summary>
        /// Closes the log files, so the log folder can be replaced.
        /// </summary>
        public static void Dispose()
        {
            lock (SyncRoot)
            {
                if (logger != null)
                {
                    // Shutdown closes the appender and frees the file; clearing logger makes the
                    // next GetLogger build a fresh setup.
                    LogManager.GetRepository(RepositoryName).Shutdown();
                    logger = null;
                }
            }
        }

        /// <summary>
        /// Opens the log files again, after Dispose.
        /// </summary>
        public static void ResetLogger()
        {
            Dispose();
            GetLogger();
        }

        private static ILog GetLogger()
        {
            lock (SyncRoot)
            {
                if (logger != null)
                {
                    return logger;
                }
                Hierarchy hierarchy;
                try
                {
                    hierarchy = (Hierarchy)LogManager.GetRepository(RepositoryName);
                }
                catch (log4net.Core.LogException)
                {
                    hierarchy = (Hierarchy)LogManager.CreateRepository(RepositoryName);
                }
                // Starts from an empty configuration, so only the appender added below sits on the
                // root.
                hierarchy.ResetConfiguration();
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
                layout.ActivateOptions();
                // Writes NorviLio.log in LogFolder. At 10 MB the file becomes NorviLio.log.1,
                // older backups shift up, and at most five are kept. MinimalLock opens the file
                // only for each write, so it can be read or moved in between.
                var appender = new RollingFileAppender
                {
                    File = Path.Combine(LogFolder, "NorviLio.log"),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "10MB",
                    StaticLogFileName = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout,
                };
                // The appender, like the layout above, takes its settings only once
                // ActivateOptions runs.
                appender.ActivateOptions();
                hierarchy.Root.AddAppender(appender);
                hierarchy.Root.Level = ToLog4netLevel(currentLevel);
                hierarchy.Configured = true;
                logger = LogManager.GetLogger(RepositoryName, "NorviLio");
                return logger;
            }
        }

        private static Level ToLog4netLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.ALL: return Level.All;
                case LogLevel.VERBOSE: return Level.Verbose;
                case LogLevel.TRACE: return Level.Trace;
                case LogLevel.DEBUG: return Level.Debug;
                case LogLevel.INFO: return Level.Info;
                case LogLevel.WARN: return Level.Warn;
                case LogLevel.ERROR: return Level.Error;
                case LogLevel.FATAL: return Level.Fatal;
                // OFF and any value outside the enum map to Level.Off.
                default: return Level.Off;
            }
        }
    }
}
