using System;
using System.Net;
using DeviceStandIn;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// The IP board's network settings ("key: value" lines) through IPSettingsModel and the
    /// Coldfire comms tasks run by CommsManager.
    /// </summary>
    [Collection("units")]
    public sealed class IPSettingsTests
    {
        private readonly UnitLink link;

        public IPSettingsTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void SettingsReadFromTheIpBoardAreChangedSavedAndReadBack()
        {
            // The board's generation comes from its build version, read before the settings.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[1], new GetBuildVersionCommsTask()).Result);
            var model = new IPSettingsModel(this.link[1], this.link.Comms);
            // Wait starts the read on the user interface thread and blocks until the model calls
            // done with its result.
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.GetIPSettingsFromDeviceAsync(done)));
            Assert.Equal(IPAddress.Parse("192.168.0.101"), model.IPAddress);
            Assert.Equal("00-50-2C-10-01-01", model.MACAddress);
            Assert.Equal("1.5.12", model.Version);

            model.IPAddress = IPAddress.Parse("10.20.0.7");
            model.SubnetMask = IPAddress.Parse("255.255.0.0");
            model.DNS2 = IPAddress.Parse("10.20.0.2");
            model.ClientConfigSettingsList[0].ClientPort = 4505;
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.SaveIPSettingsToDeviceAsync(done)));
            Assert.Equal("10.20.0.7", this.link.Unit(1).NetSetting("IPaddr"));

            var reread = new IPSettingsModel(this.link[1], this.link.Comms);
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => reread.GetIPSettingsFromDeviceAsync(done)));
            Assert.Equal(IPAddress.Parse("255.255.0.0"), reread.SubnetMask);
            Assert.Equal(IPAddress.Parse("10.20.0.2"), reread.DNS2);
            Assert.Equal(4505, reread.ClientConfigSettingsList[0].ClientPort);
            Assert.False(reread.DHCPEnabled);
        }

        [Fact]
        public void ValidatorsRejectABadAddressAndSaveRefusesIt()
        {
            Assert.True(IPSettingsModel.ValidateAddress(false, "10.20.0.7", "255.255.0.0").Item1);
            Assert.False(IPSettingsModel.ValidateAddress(false, "10.20.0.300", "255.255.0.0").Item1);
            // With the first argument true, empty address and mask strings are accepted.
            Assert.True(IPSettingsModel.ValidateAddress(true, "", "").Item1);
            Assert.False(IPSettingsModel.ValidateSubnetMask("255.0.255.0").Item1);
            Assert.False(IPSettingsModel.ValidateGateway("10.20.0").Item1);
            Assert.False(IPSettingsModel.ValidatePassword("with space").Item1);

            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[2], new GetBuildVersionCommsTask()).Result);
            var model = new IPSettingsModel(this.link[2], this.link.Comms);
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.GetIPSettingsFromDeviceAsync(done)));
            model.SubnetMask = IPAddress.Parse("255.0.255.0");
            // The save throws before sending anything, so unit 2 still holds the subnet it was
            // read with, checked on the next line.
            Assert.Throws<InvalidOperationException>(() => model.SaveIPSettingsToDeviceAsync(null));
            Assert.Equal("255.255.255.0", this.link.Unit(2).NetSetting("subnet"));
        }

        [Fact]
        public void AGazelleReadThatEndsWithoutPassingLeavesTheModelUnfilled()
        {
            StandInUnit board = this.link.Unit(2);
            // The finally block sets DspBoardType back to 4 and reads the build version again, so
            // the comms object relearns the board generation for the tests that follow.
            board.MakeGazelleIPMaster();
            try
            {
                Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[2], new GetBuildVersionCommsTask()).Result);
                var opened = new IPSettingsModel(this.link[2], this.link.Comms);
                // This first read passes, which shows the board answers normally before the
                // cancelled read.
                Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => opened.GetIPSettingsFromDeviceAsync(done)));
                var reopened = new IPSettingsModel(this.link[2], this.link.Comms);
                // The read is queued and all task queues are cancelled in the same callback, so
                // its handler reports CANCELED and the model's address stays null.
                Assert.Equal(CommsTaskResult.CANCELED, this.link.Wait<CommsTaskResult>(done =>
                {
                    reopened.GetIPSettingsFromDeviceAsync(done);
                    this.link.Comms.CancelAllTaskQueues("Dialog closed");
                }));
                Assert.Null(reopened.IPAddress);
            }
            finally
            {
                board.DspBoardType = 4;
                this.link.Execute(this.link[2], new GetBuildVersionCommsTask());
            }
        }
    }
}
