using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PritaraTime
{
    /// <summary>
    /// One of the time zones a unit can hold in its settings table (General.TimeZone, key 14).
    /// </summary>
    public class PritaraTimeZoneInfo
    {
        /// <summary>
        /// The zones a unit knows, by their index in the settings table; the first is the default.
        /// Each names its Windows id and its IANA id, so the zone is found on Windows and on Linux.
        /// </summary>
        private static readonly ReadOnlyCollection<PritaraTimeZoneInfo> timeZones = new List<PritaraTimeZoneInfo>
        {
            new PritaraTimeZoneInfo(0, "UTC", "Etc/UTC", "(UTC) Coordinated Universal Time", false),
            new PritaraTimeZoneInfo(1, "Dateline Standard Time", "Etc/GMT+12", "(UTC-12:00) International Date Line West", false),
            new PritaraTimeZoneInfo(2, "Hawaiian Standard Time", "Pacific/Honolulu", "(UTC-10:00) Hawaii", false),
            new PritaraTimeZoneInfo(3, "Alaskan Standard Time", "America/Anchorage", "(UTC-09:00) Alaska", true),
            new PritaraTimeZoneInfo(4, "Pacific Standard Time", "America/Los_Angeles", "(UTC-08:00) Pacific Time (US & Canada)", true),
            new PritaraTimeZoneInfo(5, "US Mountain Standard Time", "America/Phoenix", "(UTC-07:00) Arizona", false),
            new PritaraTimeZoneInfo(6, "Mountain Standard Time", "America/Denver", "(UTC-07:00) Mountain Time (US & Canada)", true),
            new PritaraTimeZoneInfo(7, "Central Standard Time", "America/Chicago", "(UTC-06:00) Central Time (US & Canada)", true),
            new PritaraTimeZoneInfo(8, "Eastern Standard Time", "America/New_York", "(UTC-05:00) Eastern Time (US & Canada)", true),
            new PritaraTimeZoneInfo(9, "SA Pacific Standard Time", "America/Bogota", "(UTC-05:00) Bogota, Lima, Quito", false),
            new PritaraTimeZoneInfo(10, "Atlantic Standard Time", "America/Halifax", "(UTC-04:00) Atlantic Time (Canada)", true),
            new PritaraTimeZoneInfo(11, "Newfoundland Standard Time", "America/St_Johns", "(UTC-03:30) Newfoundland", true),
            new PritaraTimeZoneInfo(12, "E. South America Standard Time", "America/Sao_Paulo", "(UTC-03:00) Brasilia", false),
            new PritaraTimeZoneInfo(13, "Argentina Standard Time", "America/Argentina/Buenos_Aires", "(UTC-03:00) Buenos Aires", false),
            new PritaraTimeZoneInfo(14, "Azores Standard Time", "Atlantic/Azores", "(UTC-01:00) Azores", true),
            new PritaraTimeZoneInfo(15, "GMT Standard Time", "Europe/London", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", true),
            new PritaraTimeZoneInfo(16, "W. Europe Standard Time", "Europe/Berlin", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", true),
            new PritaraTimeZoneInfo(17, "Romance Standard Time", "Europe/Paris", "(UTC+01:00) Brussels, Copenhagen, Madrid, Paris", true),
            new PritaraTimeZoneInfo(18, "Central Europe Standard Time", "Europe/Budapest", "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague", true),
            new PritaraTimeZoneInfo(19, "W. Central Africa Standard Time", "Africa/Lagos", "(UTC+01:00) West Central Africa", false),
            new PritaraTimeZoneInfo(20, "GTB Standard Time", "Europe/Bucharest", "(UTC+02:00) Athens, Bucharest", true),
            new PritaraTimeZoneInfo(21, "FLE Standard Time", "Europe/Helsinki", "(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius", true),
            new PritaraTimeZoneInfo(22, "South Africa Standard Time", "Africa/Johannesburg", "(UTC+02:00) Harare, Pretoria", false),
            new PritaraTimeZoneInfo(23, "Israel Standard Time", "Asia/Jerusalem", "(UTC+02:00) Jerusalem", true),
            new PritaraTimeZoneInfo(24, "Russian Standard Time", "Europe/Moscow", "(UTC+03:00) Moscow, St. Petersburg", false),
            new PritaraTimeZoneInfo(25, "Arab Standard Time", "Asia/Riyadh", "(UTC+03:00) Kuwait, Riyadh", false),
            new PritaraTimeZoneInfo(26, "Arabian Standard Time", "Asia/Dubai", "(UTC+04:00) Abu Dhabi, Muscat", false),
            new PritaraTimeZoneInfo(27, "Pakistan Standard Time", "Asia/Karachi", "(UTC+05:00) Islamabad, Karachi", false),
            new PritaraTimeZoneInfo(28, "India Standard Time", "Asia/Kolkata", "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi", false),
            new PritaraTimeZoneInfo(29, "SE Asia Standard Time", "Asia/Bangkok", "(UTC+07:00) Bangkok, Hanoi, Jakarta", false),
            new PritaraTimeZoneInfo(30, "China Standard Time", "Asia/Shanghai", "(UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi", false),
            new PritaraTimeZoneInfo(31, "Singapore Standard Time", "Asia/Singapore", "(UTC+08:00) Kuala Lumpur, Singapore", false),
            new PritaraTimeZoneInfo(32, "W. Australia Standard Time", "Australia/Perth", "(UTC+08:00) Perth", false),
            new PritaraTimeZoneInfo(33, "Tokyo Standard Time", "Asia/Tokyo", "(UTC+09:00) Osaka, Sapporo, Tokyo", false),
            new PritaraTimeZoneInfo(34, "Korea Standard Time", "Asia/Seoul", "(UTC+09:00) Seoul", false),
            new PritaraTimeZoneInfo(35, "Cen. Australia Standard Time", "Australia/Adelaide", "(UTC+09:30) Adelaide", true),
            new PritaraTimeZoneInfo(36, "AUS Eastern Standard Time", "Australia/Sydney", "(UTC+10:00) Canberra, Melbourne, Sydney", true),
            new PritaraTimeZoneInfo(37, "E. Australia Standard Time", "Australia/Brisbane", "(UTC+10:00) Brisbane", false),
            new PritaraTimeZoneInfo(38, "New Zealand Standard Time", "Pacific/Auckland", "(UTC+12:00) Auckland, Wellington", true),
        }.AsReadOnly();

        private readonly string windowsID;
        private readonly string ianaID;

        private PritaraTimeZoneInfo(ushort index, string windowsID, string ianaID, string displayName, bool supportsDST)
        {
            this.Index = index;
            this.windowsID = windowsID;
            this.ianaID = ianaID;
            this.DisplayName = displayName;
            this.SupportsDST = supportsDST;
        }

        /// <summary>
        /// Copies a zone.
        /// </summary>
        protected PritaraTimeZoneInfo(PritaraTimeZoneInfo info)
            : this(info.Index, info.windowsID, info.ianaID, info.DisplayName, info.SupportsDST)
        {
        }

        /// <summary>
        /// All the zones a unit knows, the default first.
        /// </summary>
        public static IList<PritaraTimeZoneInfo> TimeZones
        {
            get { return timeZones; }
        }

        /// <summary>
        /// The zone's index in the unit's settings table.
        /// </summary>
        protected ushort Index { get; private set; }

        /// <summary>
        /// The name shown to the user.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Whether the zone has daylight saving time.
        /// </summary>
        public bool SupportsDST { get; private set; }

        /// <summary>
        /// The id of this zone for TimeZoneInfo.FindSystemTimeZoneById: a Windows id on Windows, an IANA id elsewhere (Mono).
        /// </summary>
        public string TimeZoneID
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? this.windowsID : this.ianaID; }
        }

        /// <summary>
        /// The zone at an index of the settings table.
        /// </summary>
        protected static PritaraTimeZoneInfo FromIndex(ushort index)
        {
            return timeZones.First(zone => zone.Index == index);
        }

        /// <summary>
        /// Zones are the same when their index is, so a unit's zone selects its entry in TimeZones.
        /// </summary>
        public override bool Equals(object obj)
        {
            PritaraTimeZoneInfo other = obj as PritaraTimeZoneInfo;
            return other != null && other.Index == this.Index;
        }

        public override int GetHashCode()
        {
            return this.Index;
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }

    /// <summary>
    /// A unit's time zone: the zone and whether daylight saving time is applied.
    /// In the settings table the low 15 bits hold the zone's index and the top bit the DST flag.
    /// </summary>
    public class PritaraTimeZone : PritaraTimeZoneInfo
    {
        private const ushort ApplyDSTFlag = 0x8000;

        /// <summary>
        /// A zone chosen by the user; DST is applied where the zone has it.
        /// </summary>
        public PritaraTimeZone(PritaraTimeZoneInfo info)
            : base(info)
        {
            this.ApplyDST = info.SupportsDST;
        }

        /// <summary>
        /// Whether the unit applies daylight saving time.
        /// </summary>
        public bool ApplyDST { get; set; }

        /// <summary>
        /// The zone held in a unit's settings table.
        /// </summary>
        public static PritaraTimeZone FromFlashTable(ushort value)
        {
            PritaraTimeZone zone = new PritaraTimeZone(FromIndex((ushort)(value & ~ApplyDSTFlag)));
            zone.ApplyDST = (value & ApplyDSTFlag) != 0;
            return zone;
        }

        /// <summary>
        /// The value to write to a unit's settings table.
        /// </summary>
        public ushort ToFlashTable()
        {
            return (ushort)(this.Index | (this.ApplyDST ? ApplyDSTFlag : 0));
        }
    }
}
