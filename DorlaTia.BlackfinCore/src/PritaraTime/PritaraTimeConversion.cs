using System;

namespace PritaraTime
{
    /// <summary>
    /// Converts between the unit's time, seconds since 00:00:00 UTC on January 1, 2000, and DateTime.
    /// </summary>
    public static class PritaraTimeConversion
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The unit's time as a UTC DateTime.
        /// </summary>
        public static DateTime PritaraTimeToDateTime(this uint time)
        {
            return Epoch.AddSeconds((double)time);
        }

        /// <summary>
        /// The unit's time for a DateTime; a local or unspecified time is taken as local time.
        /// </summary>
        public static uint DateTimeToPritaraTime(this DateTime time)
        {
            return (uint)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
