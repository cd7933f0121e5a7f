using System;
using PritaraTime;
using PeopleCounterModel;
using System.Linq;

namespace JaldeRix.Utilities
{
    public class PritaraTimeZoneConverter
    {
        /// <summary>
        /// Converts the counter's pritara time to a local datetime
        /// </summary>
        /// <param name="unitTime">Pritara time from the counter</param>
        /// <param name="timezoneId">Timezone of the counter in flash entry format</param>
        /// <returns>A converted datetime representing the same timezone as the counter, not this machine</returns>
        public static DateTime PritaraTimeToCounterTimeZoneTime(uint unitTime, ushort timezoneId)
        {
            // Converts the raw unit time, then shifts it by the zone offset; the result has the
            // offset added but carries no zone information.
            DateTime time = PritaraTimeConversion.PritaraTimeToDateTime(unitTime);
            PritaraTimeZone timezone = PritaraTimeZone.FromFlashTable(timezoneId);
            TimeZoneInfo currentTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timezone.TimeZoneID);
            // When the zone entry turns DST off, the standard offset is used all year.
            TimeSpan offset =  timezone.ApplyDST ? currentTimeZoneInfo.GetUtcOffset(time) : currentTimeZoneInfo.BaseUtcOffset;
            return time.Add(offset);
        }

        internal static DateTime PritaraTimeToCounterTimeZoneTime(CommsModel.CommsObjectState commsObject)
        {
            // The time zone id is read from flash entry 14.
            return PritaraTimeToCounterTimeZoneTime(commsObject.UnitTime,
                FlashEntryHelpers.getUShort(FlashEntryHelpers.FindFlashEntry(commsObject.FlashEntries,14)));
        }
    }
}
