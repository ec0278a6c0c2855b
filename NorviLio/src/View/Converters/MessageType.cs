using System;
using System.ComponentModel;
using Utils;

namespace NorviLio.View.Converters
{
    /// <summary>
    /// The kind of a message-center notice; the description is the notice's "attribute" text.
    /// </summary>
    public enum MessageType
    {
        [Description("none")]
        None = 0,

        [Description("normal")]
        Normal,

        [Description("discounts")]
        Discounts,

        [Description("unknown")]
        Unknown,
    }

    public static class MessageTypeExtensions
    {
        /// <summary>
        /// Returns the Description text, or empty if there is none.
        /// </summary>
        public static string ToDescriptionString(this MessageType val)
        {
            try
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(MessageTypeExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// The member whose description is the text; a text that names none gives the fallback.
        /// </summary>
        public static MessageType FromDescriptionString(this MessageType fallback, string messageTypeStr)
        {
            foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
            {
                if (type.ToDescriptionString() == messageTypeStr)
                {
                    return type;
                }
            }

            return fallback;
        }
    }
}
