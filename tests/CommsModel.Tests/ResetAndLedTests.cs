using DeviceStandIn;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Resetting a unit or its IP board, and flashing its LEDs so an installer can find it.
    /// </summary>
    [Collection("units")]
    public sealed class ResetAndLedTests
    {
        private readonly UnitLink link;

        public ResetAndLedTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void TheUnitAndItsIpBoardAreResetAfterTheirDelay()
        {
            StandInUnit standIn = this.link.Unit(1);
            int reboots = standIn.RebootCount;

            // Both resets run one after the other on unit 1, each after its Delay.
            QueueOutcome outcome = this.link.Execute(this.link[1], new ResetIPBoardCommsTask { Delay = 1 }, new ResetUnitCommsTask { Delay = 1 });

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            Assert.True(UnitLink.Eventually(() => standIn.IpBoardResets == 1 && standIn.RebootCount == reboots + 1), "the unit was not reset");
        }

        [Fact]
        public void TheLedsFlashUntilTheyAreStopped()
        {
            // The network model is made on the user interface thread, where the comms objects post
            // their work.
            var network = this.link.Run(() => new NetworkLayerModel(this.link.Comms, new TopologyBasedGroupingAlgorithm()));
            StandInUnit standIn = this.link.Unit(2);

            this.link.Run(() => { network.StartFlashingLEDs(this.link[2]); return true; });
            Assert.True(UnitLink.Eventually(() => standIn.LedsFlashing), "the LEDs do not flash");

            this.link.Run(() => { network.StopFlashingLEDs(this.link[2]); return true; });
            // Stopping is checked by the LED power reaching LedOff, not just by flashing ending.
            Assert.True(UnitLink.Eventually(() => standIn.LedPower == StandInUnit.LedOff), "the LEDs were not turned off");
        }
    }
}
