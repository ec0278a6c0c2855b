/*
 * Maps each GotoPurchasePageTypes value to its Description attribute text through reflection,
 * logging any failure and returning an empty string instead.
 */
using System;
using System.Windows.Media.Effects;
using System.ComponentModel;
using Utils;

namespace NorviLio.ViewModel
{
    public static class GotoPurchasePageTypesExtensions
    {
        /// <summary>
        /// Returns the Description text; values without one, or undefined values, give an empty
        /// string.
        /// </summary>
        public static string ToDescriptionString(this GotoPurchasePageTypes val)
        {
            try
            {
                // GetField looks up the field named by val.ToString(). For an undefined value that
                // name is a number, so GetField returns null and the next call throws.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(GotoPurchasePageTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }
}
