using System;
using System.Linq;
using PritaraTime;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// The unit's time zone as the installation settings write it to and read it from the settings table.
    /// </summary>
    public class InstallationSettingsTimeZoneTests
    {
        private const string BuildWithTimeZones = "42.0.0.400";

        [Fact]
        public void TimeZoneAndItsDSTFlagComeBackFromTheSettingsTable()
        {
            var written = new InstallationSettingsModel();
            written.TimeZone = new PritaraTimeZone(PritaraTimeZoneInfo.TimeZones.First(zone => zone.TimeZoneID.Contains("London") || zone.TimeZoneID == "GMT Standard Time"));
            written.TimeZone.ApplyDST = false;

            var read = new InstallationSettingsModel();
            read.ParseFlashSettings(written.CreateFlashSettings(BuildWithTimeZones), BuildWithTimeZones);

            Assert.Equal(written.TimeZone, read.TimeZone);
            Assert.True(read.TimeZone.SupportsDST);
            Assert.False(read.TimeZone.ApplyDST);
        }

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
