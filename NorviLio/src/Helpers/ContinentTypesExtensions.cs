/*
 * Reads the Description attribute of a ContinentTypes value through reflection on its enum field,
 * and gives an empty string when none is set.
 */
using System;
using System.ComponentModel;
using Utils;

namespace NorviLio.Helpers
{
    //获取Attribute
    public static class ContinentTypesExtensions
    {
        public static string ToDescriptionString(this ContinentTypes val)
        {
            try
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                // Errors are logged under the tag "ContinentTypesExtensions.ToDescriptionString",
                // and the caller gets an empty string instead of an exception.
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(ContinentTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }
}
