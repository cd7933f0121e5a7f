/*
 * Checks that a time set on a unit, and an uptime streamed from it, reach both the client's
 * CommsObjectState and the unit behind the UnitLink fixture shared by the "units" collection. Each
 * test works on its own unit number.
 */
using System;
using PritaraTime;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A unit's clock (PritaraTime, seconds since 2000-01-01 UTC) and uptime through the date-time
    /// and diagnostics comms tasks run by CommsManager.
    /// </summary>
    [Collection("units")]
    public sealed class ClockTests
    {
        private readonly UnitLink link;

        public ClockTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void TheTimeSetIsReadBack()
        {
            CommsObjectState unit = this.link[1];
            uint time = new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Utc).DateTimeToPritaraTime();

            QueueOutcome outcome = this.link.Execute(unit, new SetUnitTimeCommsTask(time), new GetUnitTimeCommsTask());

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            // The two-second window allows for the unit's clock moving on between the set and the
            // read. For example, a time T set and read back a second later gives T+1.
            Assert.InRange(unit.UnitTime, time, time + 2);
            Assert.InRange(this.link.Unit(1).UnitTime, time, time + 2);
        }

        [Fact]
        public void TheUptimeIsStreamedOnceItsEntryIsActive()
        {
            CommsObjectState unit = this.link[2];

            QueueOutcome outcome = this.link.Execute(unit, new SetUnitUptimeActiveFlagCommsTask(), new GetUnitUptimeCommsTask());

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            ulong uptime = this.link.Unit(2).UptimeSeconds;
            // Eventually polls, reading UnitUpTime through the link's Run, until the streamed
            // value has come within two seconds of the unit's own uptime. The message names the
            // failure if it never does.
            Assert.True(UnitLink.Eventually(() => this.link.Run(() => unit.UnitUpTime) + 2 >= uptime), "the uptime was not taken from the stream");
            Assert.InRange(unit.UnitUpTime, uptime - 2, uptime + 2);
        }
    }
}
