/*
 * Declares StartVPNTypes, whose three values each carry a short lowercase Description, and a
 * ToDescriptionString extension that reads that text back by reflection, so callers get "button",
 * "auto" or "scheme" rather than the member name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Utils;

namespace NorviLio.Helpers
{
    public enum StartVPNTypes
    {
        [Description("button")]
        StartByButton = 0,

        [Description("auto")]
        StartByAuto = 1,

        [Description("scheme")]
        StartByScheme = 2,
    }

    public static class StartVPNTypesExtensions
    {
        public static string ToDescriptionString(this StartVPNTypes val)
        {
            try
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Only the first Description attribute is used, and a member without one yields an
                // empty string.
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(StartVPNTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }
}
