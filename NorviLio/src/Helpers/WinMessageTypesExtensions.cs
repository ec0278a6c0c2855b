/*
 * Declares WinMessageTypes, four members whose Description text matches their own names, plus an
 * extension that fetches that text by reflection, logs any failure and returns an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Utils;

namespace NorviLio.Helpers
{
    public enum WinMessageTypes
    {
        [Description("wake")]
        wake = 0,

        [Description("netchange")]
        netchange = 1,

        [Description("sleep")]
        sleep = 2,

        [Description("shutdown")]
        shutdown = 3,
    }

    public static class WinMessageTypesExtensions
    {
        public static string ToDescriptionString(this WinMessageTypes val)
        {
            try
            {
                // For wake, ToString gives "wake", GetField finds that member and its attribute
                // supplies "wake"; a value with no member, such as (WinMessageTypes)9, gives a
                // null field and drops into the catch.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(WinMessageTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }
}
