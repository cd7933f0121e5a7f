using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using TestSupport;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// Connecting to a network of units (the device stand-in, units 3 and 7) as the connect screen
    /// does: ConnectionManager.Connect on the user interface thread, then the connection's events.
    /// </summary>
    public sealed class ConnectionManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test has a fresh network.
        /// </summary>
        private readonly StandInNetwork network = new StandInNetwork();

        public ConnectionManagerTests()
        {
            this.network.AddUnit(3);
            this.network.AddUnit(7);
            this.network.Start(0);
        }

        public void Dispose()
        {
            this.network.Stop();
        }

        [Fact]
        public void ConnectsByIpFindsTheUnitsAndDisconnects()
        {
            // ConnectAndWait waits for ConnectionComplete and asserts that a comms manager exists
            // before returning.
            object connection = Connections.ConnectAndWait(() => Connections.Connect(IPAddress.Loopback, this.network.Port));

            Assert.Equal("127.0.0.1:" + this.network.Port, Connections.Get<string>(connection, "RemoteAddress"));
            Assert.Contains(connection, Connections.All);
            // UnitAddresses sorts the addresses, so the result is { 3, 7 } whatever order the
            // units were found in.
            Assert.Equal(new byte[] { 3, 7 }, Connections.UnitAddresses(connection));
            Assert.Equal(126, Connections.CommsManager(connection).GetAddress());

            // The program's wizard shuts the comms manager down before the connect screen lets go
            // of the connection.
            var disconnected = new TaskCompletionSource<bool>();
            // The handler is added before Shutdown and Disconnect are called in this same step, so
            // it is in place before DisconnectionComplete can be raised.
            UiThread.Run(() =>
            {
                Connections.On(connection, "DisconnectionComplete", args => disconnected.TrySetResult(true));
                Connections.CommsManager(connection).Shutdown();
                Connections.Disconnect(connection);
            });

            // Wait returns false on timeout, and the message then names the missing event.
            Assert.True(disconnected.Task.Wait(10000), "DisconnectionComplete was not raised");
            Assert.DoesNotContain(connection, Connections.All);
            Assert.True(Connections.Get<bool>(connection, "IsDisconnected"));
        }

        /// <summary>
        /// The serial path's failure branch. Its way to the stand-in, over a pty with
        /// pty-serial-lines.so preloaded, is Unit.Tests' ConnectsOverSerialThroughAPtyPair.
        /// </summary>
        [Fact]
        public void ASerialPortThatWillNotOpenRaisesConnectionFailure()
        {
            var failed = new TaskCompletionSource<string>();
            object connection = null;
            UiThread.Run(() =>
            {
                // A random name in the temp folder names no serial device, so opening the port
                // fails.
                connection = Connections.Connect(new SerialPort(Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid().ToString("N")), 115200));
                Connections.On(connection, "ConnectionFailure", args => failed.TrySetResult((string)args[0]));
            });

            Assert.True(failed.Task.Wait(10000), "ConnectionFailure was not raised");
            Assert.DoesNotContain(connection, Connections.All);
            // A failed connection is dropped from the manager's list and is left with no comms
            // manager.
            Assert.Null(Connections.CommsManager(connection));
        }

        [Fact]
        public void ConnectToAPortNobodyListensOnRaisesConnectionFailure()
        {
            // Binding to port 0 lets the system pick a free port; stopping the listener at once
            // leaves that port with nobody listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var failed = new TaskCompletionSource<string>();
            object connection = null;
            UiThread.Run(() =>
            {
                connection = Connections.Connect(IPAddress.Loopback, closedPort);
                Connections.On(connection, "ConnectionFailure", args => failed.TrySetResult((string)args[0]));
            });

            Assert.True(failed.Task.Wait(20000), "ConnectionFailure was not raised");
            // args[0] is the failure message, which must contain this text.
            Assert.Contains("Connect(IP) failed", failed.Task.Result);
            Assert.DoesNotContain(connection, Connections.All);
            Assert.Null(Connections.CommsManager(connection));
        }

        [Fact]
        public void ALostLinkRaisesAFatalConnectionErrorAndDropsTheConnection()
        {
            object connection = Connections.ConnectAndWait(() => Connections.Connect(IPAddress.Loopback, this.network.Port));
            var error = new TaskCompletionSource<bool>();
            var disconnected = new TaskCompletionSource<bool>();
            UiThread.Run(() =>
            {
                // args[1], the event's second argument after the connection, is asserted true
                // below.
                Connections.On(connection, "ConnectionError", args => error.TrySetResult((bool)args[1]));
                Connections.On(connection, "DisconnectionComplete", args => disconnected.TrySetResult(true));
            });

            this.network.Stop();

            Assert.True(error.Task.Wait(20000), "ConnectionError was not raised");
            Assert.True(error.Task.Result);
            // After the error, the connection must also finish disconnecting and leave the
            // manager's list.
            Assert.True(disconnected.Task.Wait(10000), "DisconnectionComplete was not raised");
            Assert.DoesNotContain(connection, Connections.All);
        }
    }
}
