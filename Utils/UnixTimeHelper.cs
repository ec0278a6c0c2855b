using System;

namespace Utils
{
    public static class UnixTimeHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unix seconds to local time.
        /// </summary>
        public static DateTime ConvertUnixSecondsToDateTime(double seconds)
        {
            return Epoch.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// A time to Unix seconds; an unspecified kind counts as local time.
        /// </summary>
        public static double ConvertDateTimeToUnixSeconds(DateTime time)
        {
            return (time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
