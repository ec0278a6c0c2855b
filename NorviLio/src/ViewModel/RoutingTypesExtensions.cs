/*
 * Converts RoutingTypes values to and from their Description text: ToDescriptionString reads the
 * attribute by reflection, and FromDescriptionString searches every member for one whose text
 * equals the given string, falling back to Auto.
 */
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Utils;

namespace NorviLio.ViewModel
{
    public static class RoutingTypesExtensions
    {
        public static string ToDescriptionString(this RoutingTypes val)
        {
            try
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(RoutingTypesExtensions)}.{nameof(ToDescriptionString)}", ex);
                return string.Empty;
            }
        }

        public static RoutingTypes FromDescriptionString(this RoutingTypes routingType, string routingTypeStr)
        {
            // Enum.GetValues lists members by ascending underlying value, so if two share a
            // description the lower one wins; the comparison is exact and case-sensitive.
            foreach (RoutingTypes type in Enum.GetValues(typeof(RoutingTypes)))
            {
                if (type.ToDescriptionString() == routingTypeStr)
                {
                    return type;
                }
            }

            // A string that matches no member's description falls back to Auto rather than
            // throwing.
            return RoutingTypes.Auto;
        }

    }

}
