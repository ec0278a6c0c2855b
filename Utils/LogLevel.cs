using System;
using System.ComponentModel;

namespace Utils
{
    /// <summary>
    /// Log levels, lowest first. The description is the level text handed to the native SDK.
    /// </summary>
    public enum LogLevel
    {
        [Description("all")]
        ALL = 0,
        [Description("verbose")]
        VERBOSE = 1,
        [Description("trace")]
        TRACE = 2,
        [Description("debug")]
        DEBUG = 3,
        [Description("info")]
        INFO = 4,
        [Description("warn")]
        WARN = 5,
        [Description("error")]
        ERROR = 6,
        [Description("fatal")]
        FATAL = 7,
        [Description("off")]
        OFF = 8,
    }

    public static class LogLevelExtensions
    {
        public static string ToDescriptionString(this LogLevel level)
        {
            var field = typeof(LogLevel).GetField(level.ToString());
            var attributes = (DescriptionAttribute[])field?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : level.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Reads a level sent as text (its name or its description, in any case); text that names no
        /// level gives the fallback.
        /// </summary>
        public static LogLevel ParsefromServerData(LogLevel fallback, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return fallback;
            }
            text = text.Trim();
            foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
            {
                if (string.Equals(level.ToString(), text, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(level.ToDescriptionString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    return level;
                }
            }
            return fallback;
        }
    }
}
