using DeviceStandIn;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Build and protocol versions and the board type, read through GetBuildVersion and
    /// GetProtocolVersion run by CommsManager.
    /// </summary>
    [Collection("units")]
    public sealed class VersionTests
    {
        private readonly UnitLink link;

        public VersionTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void BuildAndProtocolVersionsAndTheBoardAreRead()
        {
            CommsObjectState unit = this.link[2];

            // Both tasks run in one call; the assertions below read what they stored on unit.
            QueueOutcome outcome = this.link.Execute(unit, new GetBuildVersionCommsTask(), new GetProtocolVersionCommsTask());

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            Assert.Equal("42.4.1.600", unit.BuildVersion);
            // Checks reference identity, not equality: the main image is the very object held as
            // the core VBF's firmware.
            Assert.Same(unit.MainImage, unit.CoreVbf.Firmware);
            Assert.Equal(300, unit.SafeImage.Revision);
            Assert.Equal("CAN Node", unit.Board);
            Assert.Equal(4, unit.DSPVariant);
            Assert.Equal(3u, unit.ProtocolVersion);
        }

        [Fact]
        public void GazelleBoardsAreResolvedByTheirFollowUpRead()
        {
            StandInUnit ipBoard = this.link.Unit(1);
            StandInUnit relayBoard = this.link.Unit(2);
            ipBoard.DspBoardType = relayBoard.DspBoardType = 5;
            relayBoard.BoardByte = 4;
            try
            {
                // An IP board is asked for its component versions; a board whose detect flag
                // (setting 0x1806) is 2 is a node.
                Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[1], new GetBuildVersionCommsTask()).Result);
                Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[2], new GetBuildVersionCommsTask()).Result);

                Assert.Equal("IP Master", this.link[1].Board);
                Assert.Equal(5, this.link[1].GazelleIPFirmwareVersion.Minor);
                Assert.Equal("Node", this.link[2].Board);
                Assert.Equal(3, this.link[2].BoardByte);
            }
            finally
            {
                ipBoard.DspBoardType = relayBoard.DspBoardType = 4;
                relayBoard.BoardByte = 3;
                this.link.Execute(new[] { this.link[1], this.link[2] }, new GetBuildVersionCommsTask());
            }
        }
    }
}
