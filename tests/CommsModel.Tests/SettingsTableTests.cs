using System;
using System.Linq;
using System.Windows.Threading;
using DeviceStandIn;
using PeopleCounterModel;
using TestSupport;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A unit's settings table through the flash comms tasks run by CommsManager.
    /// </summary>
    [Collection("units")]
    public sealed class SettingsTableTests
    {
        private const ushort SiteName = 3;
        private const ushort Height = 0x1800;

        private readonly UnitLink link;

        public SettingsTableTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void ASettingSetAndWrittenIsReadBackAndAResetGivesTheDefaultsBack()
        {
            CommsObjectState unit = this.link[2];
            QueueOutcome set = this.link.Execute(unit, CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(new[] { FlashEntryCreation.CreateStringFlashEntry(SiteName, "North mall") }));
            Assert.Equal(CommsTaskResult.PASS, set.Result);
            Assert.Equal(StandInUnit.FlashString("North mall"), this.link.Unit(2).StoredSettings[SiteName]);

            var get = new GetFlashCommsTask(new ushort[] { SiteName });
            QueueOutcome read = this.link.Execute(unit, get);
            Assert.Equal(CommsTaskResult.PASS, read.Result);
            Assert.Equal("North mall", FlashEntryHelpers.getString(read.Payload<FlashTableCommsTaskResultPayload>(get).Entries.Single()));

            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(unit, new ResetFlashCommsTask(), new GetAllFlashCommsTask()).Result);
            Assert.Equal(this.link.Unit(2).Settings.Keys, unit.FlashEntries.Select(e => e.KeyID).OrderBy(k => k));
            Assert.Equal(string.Empty, FlashEntryHelpers.getString(FlashEntryHelpers.FindFlashEntry(unit.FlashEntries, SiteName)));
        }

        [Fact]
        public void ACancelDuringTheEntriesReadEndsTheReadAtOnce()
        {
            StandInUnit standIn = this.link.Unit(2);
            // The entries request is recognised in the log by its command, the unit's RandomId
            // bytes in BitConverter form, and a following 01 byte.
            string entriesRequest = "cmd 0x1B [" + BitConverter.ToString(BitConverter.GetBytes(standIn.RandomId)) + "-01";
            // The token is set on the user interface thread when the queue starts. The cancel is
            // posted to that thread's dispatcher, so it runs only after the token has been set.
            CommsTaskQueueCancellationToken token = null;
            this.link.Network.Log = line =>
            {
                if (line.StartsWith("<- to 2 ") && line.Contains(entriesRequest))
                {
                    // The unit goes silent at the same moment, so no answer can finish the read
                    // before the cancel.
                    standIn.Silent = true;
                    UiThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => token.Cancel("disconnected")));
                }
            };
            var queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(new GetAllFlashCommsTask());
            try
            {
                // The 3000 ms wait means CANCELED must arrive promptly, not after the task would
                // time out.
                Assert.Equal(CommsTaskResult.CANCELED, this.link.Wait<CommsTaskResult>(done => token = this.link.Comms.ExecuteCommsTaskQueue(queue, new[] { this.link[2] }, (result, errors) => done(result)), 3000));
            }
            finally
            {
                this.link.Network.Log = null;
                standIn.Silent = false;
            }
        }

        [Fact]
        public void DefaultsAreListedReadAndChanged()
        {
            CommsObjectState unit = this.link[1];
            var table = new GetFlashDefaultsTableCommsTask();
            var setDefault = new SetFlashDefaultsCommsTask(new[] { FlashEntryCreation.CreateShortFlashEntry(Height, 275) });
            var getDefault = new GetFlashDefaultsCommsTask(new ushort[] { Height });

            QueueOutcome listed = this.link.Execute(unit, table);
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(unit, setDefault).Result);
            QueueOutcome read = this.link.Execute(unit, getDefault);

            Assert.Equal(this.link.Unit(1).Defaults.Keys, listed.Payload<FlashTableCommsTaskResultPayload>(table).Entries.Select(e => e.KeyID));
            // The default for Height set to 275 is read back as 275.
            Assert.Equal(275, FlashEntryHelpers.getShort(read.Payload<FlashTableCommsTaskResultPayload>(getDefault).Entries.Single()));
        }
    }
}
