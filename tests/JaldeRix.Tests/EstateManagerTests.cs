using System;
using System.Linq;
using DeviceStandIn;
using EstateManagerStandIn;
using JaldeRix.EstateManager;
using TestSupport;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// Connecting through an estate-manager server (the stand-in), as the connect screen's
    /// estate-manager type does: the address book, the devices of the chosen group, the unit's
    /// tool server, then ConnectionManager.Connect to it (the device stand-in, units 3 and 7).
    /// </summary>
    public sealed class EstateManagerTests : IDisposable
    {
        private static readonly string ApiKey = new string('a', 36);
        private readonly StandInNetwork network = new StandInNetwork();
        private readonly EstateManagerServer server;

        public EstateManagerTests()
        {
            this.network.AddUnit(3);
            this.network.AddUnit(7);
            this.network.Start(0);
            this.server = new EstateManagerServer(ApiKey, "127.0.0.1", this.network.Port);
            this.server.Groups.Add(5, "Shop");
            this.server.Devices.Add(new Device { Serial = 3051003, FriendlySerial = "3051003", GroupId = 5, IsConnected = true });
            this.server.Devices.Add(new Device { Serial = 3051004, FriendlySerial = "3051004", GroupId = 5, IsConnected = false });
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Dispose();
            this.network.Stop();
        }

        /// <summary>
        /// Can't run under Mono: DataContractJsonSerializer reads JaldeRix's assembly attributes,
        /// and Mono fails on ThemeInfo, whose assembly (PresentationFramework) it lacks.
        /// </summary>
        [Fact(Skip = "Mono: reading JaldeRix's data contracts loads its ThemeInfo attribute (PresentationFramework)")]
        public void ConnectsToAUnitThroughItsToolServer()
        {
            var helper = new EMAPIHelper("127.0.0.1", this.server.Port, ApiKey);

            EMGroup shop = helper.GetAddressBook().Children.Single();
            EMDevice device = helper.GetDevicesInGroup(shop.Id).Single(d => d.IsConnected);
            EMToolConnection tool = helper.StartToolServer(device.FriendlySerial);
            object connection = Connections.ConnectAndWait(() => Connections.Connect(tool.IPAddress, tool.Port));

            Assert.Equal("Shop", shop.Name);
            Assert.Equal(new[] { "3051003" }, this.server.StartedToolServers);
            Assert.Equal(new byte[] { 3, 7 }, Connections.UnitAddresses(connection));
            UiThread.Run(() => Connections.Disconnect(connection));
        }

        [Fact]
        public void AWrongApiKeyIsRefused()
        {
            var helper = new EMAPIHelper("127.0.0.1", this.server.Port, new string('b', 36));

            Exception refused = Assert.Throws<UnauthorizedAccessException>(() => helper.GetAddressBook());

            Assert.Equal("Forbidden: Invalid API Key", refused.Message);
        }
    }
}
