/*
 * Reads a unit's count log in two steps through UnitLink. GetCountLogIndicesCommsTask fills
 * OldestEntry and NextEntry on the client state. GetCountLogEntriesCommsTask then fetches an
 * inclusive index range into CountLog.Entries, keyed by entry index. Results are compared with the
 * log held by the unit itself.
 */
using System.Linq;
using DeviceStandIn;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A unit's count log through GetCountLogIndices and GetCountLogEntries run by CommsManager.
    /// </summary>
    [Collection("units")]
    public sealed class CountLogTests
    {
        private readonly UnitLink link;

        public CountLogTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void EntriesCoverExactlyTheRangeAsked()
        {
            CommsObjectState unit = this.link[1];
            StandInUnit standIn = this.link.Unit(1);

            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(unit, new GetCountLogIndicesCommsTask()).Result);
            Assert.Equal(standIn.CountLogOldest, unit.CountLog.OldestEntry);
            Assert.Equal(standIn.CountLogNext, unit.CountLog.NextEntry);

            // The range first to first+59 is inclusive, so 60 entries are expected; with
            // OldestEntry 100, the keys must be exactly 110 to 169.
            uint first = unit.CountLog.OldestEntry + 10;
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(unit, new GetCountLogEntriesCommsTask(first, first + 59)).Result);

            Assert.Equal(Enumerable.Range((int)first, 60).Select(i => (uint)i), unit.CountLog.Entries.Keys.OrderBy(k => k));
            StandInLogEntry last = standIn.CountLog.Single(e => e.Index == first + 59);
            Assert.Equal(last.Time, unit.CountLog.Entries[first + 59].TimeStamp);
            Assert.Equal(last.Data, unit.CountLog.Entries[first + 59].Data);
        }

        [Fact]
        public void AReplyThatDoesNotCoverTheRangeIsNotTaken()
        {
            CommsObjectState unit = this.link[2];
            uint next = this.link.Unit(2).CountLogNext;

            // The range runs two past NextEntry, beyond the last entry on the unit, so no reply
            // can cover it. The short timeout ends the wait.
            QueueOutcome outcome = this.link.Execute(unit, new GetCountLogEntriesCommsTask(next - 2, next + 2) { TimeOut = UnitLink.ShortTimeOut });

            Assert.Equal(CommsTaskResult.FAIL, outcome.Result);
            // A reply that falls short of the requested range leaves no partial entries in the
            // client's log.
            Assert.Empty(unit.CountLog.Entries);
        }
    }
}
