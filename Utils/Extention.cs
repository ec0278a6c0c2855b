using System.Globalization;

namespace Utils
{
    public static class Extention
    {
        /// <summary>
        /// The number shown for a span of hours: the hours under 24, else the days ("36" hours
        /// gives "1.5"); the caller adds the unit.
        /// </summary>
        public static string ToDayHourDisplay(this int hours)
        {
            return hours < 24 ? hours.ToString(CultureInfo.CurrentCulture) : (hours / 24.0).ToString("0.#", CultureInfo.CurrentCulture);
        }
    }
}
