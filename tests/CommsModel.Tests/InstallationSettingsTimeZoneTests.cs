using System;
using PritaraTime;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// The time zones the installation settings offer, as this system (Mono on Linux too) knows them.
    /// </summary>
    public class InstallationSettingsTimeZoneTests
    {
        [Fact]
        public void EveryTimeZoneIsFoundOnThisSystemWithItsDSTRule()
        {
            foreach (PritaraTimeZoneInfo zone in PritaraTimeZoneInfo.TimeZones)
            {
                TimeZoneInfo system = TimeZoneInfo.FindSystemTimeZoneById(zone.TimeZoneID);
                bool observedDST = system.IsDaylightSavingTime(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc))
                    || system.IsDaylightSavingTime(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc));
                Assert.True(zone.SupportsDST == observedDST, zone.DisplayName);
            }
        }
    }
}
