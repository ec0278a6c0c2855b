/*
 * Turns an ApiAgentError value into the text of its Description attribute by reflecting on the
 * enum field of the same name; a failed lookup is logged and yields an empty string.
 */
using System;
using System.ComponentModel;
using Utils;

namespace NorviLio.Exceptions
{
    public static class ApiAgentErrorExtensions
    {
        public static string ToDescriptionString(this ApiAgentError val)
        {
            try
            {
                // A value with no named field, such as a cast number, makes GetField return null,
                // so this line throws into the catch.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(ApiAgentErrorExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }
    }


}
