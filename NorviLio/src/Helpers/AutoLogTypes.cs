using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// The reasons for running Auto Log Uploader to upload logs.
    /// </summary>
    public enum AutoLogTypes
    {
        /// <summary>
        /// upload [--logfile] from [shell_log]
        /// </summary>
        [Description("shell_log")]
        ShellLog = 0,

        /// <summary>
        /// upload [--logfile] from [vpn_connect_error_log]
        /// </summary>
        [Description("vpn_connect_error_log")]
        VPNConnectErrLog = 1,

        /// <summary>
        /// upload [--logfile] from [analyze_log]
        /// </summary>
        [Description("analyze_log")]
        AnalyzeLog = 2,
    }

    /// <summary>
    /// Gives the text code sent with a log upload for each AutoLogTypes reason.
    /// </summary>
    public static class AutoLogTypesExtensions
    {
        /// <summary>
        /// An undefined value makes GetField return null, which is caught and logged, so the caller
        /// gets an empty string.
        /// </summary>
        public static string ToDescriptionString(this AutoLogTypes val)
        {
            try
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(AutoLogTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }
}
