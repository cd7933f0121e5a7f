using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using TestSupport;
using Xunit;

namespace Unit.Tests
{
    /// <summary>
    /// Connecting to the device stand-in (two units, addresses 3 and 7) as the program's
    /// Connection.Connect does: an open serial port or a connected socket handed to
    /// BlackfinConnectionPoint.ConnectAsync from the user interface thread. The TCP connect
    /// itself is JaldeRix.Tests' ConnectionManagerTests.
    /// </summary>
    public sealed class ConnectionTests : IDisposable
    {
        private readonly StandInNetwork network = new StandInNetwork();
        private readonly BlackfinConnectionPoint point = new BlackfinConnectionPoint();

        public ConnectionTests()
        {
            this.network.AddUnit(3);
            this.network.AddUnit(7);
            this.network.Start(0);
        }

        public void Dispose()
        {
            this.point.ShutdownDevice();
            this.network.Stop();
        }

        [Fact]
        public void ConnectsOverSerialThroughAPtyPair()
        {
            string path = Path.Combine(Path.GetTempPath(), "unit-pty-" + Guid.NewGuid().ToString("N"));
            var socatStart = new ProcessStartInfo("socat", "pty,link=" + path + ",raw,echo=0 tcp:127.0.0.1:" + this.network.Port)
            {
                UseShellExecute = false,
            };
            using (Process socat = Process.Start(socatStart))
            {
                try
                {
                    // Waits at most 100 × 50 ms = 5 s for socat to create the link.
                    for (int i = 0; i < 100 && !File.Exists(path); i++)
                    {
                        Thread.Sleep(50);
                    }
                    var port = new SerialPort(path, 115200);
                    port.Open();
                    // Under Mono, DataReceived is raised only by SerialDataEvents, so the connect
                    // and the version read happen inside this block. Disposing it stops the
                    // polling thread before the port is closed.
                    using (new SerialDataEvents(port))
                    {
                        Assert.True(this.Connect(args => this.point.ConnectAsync(port, args)));

                        Assert.Equal(new byte[] { 3, 7 }, this.point.VirtualBlackfins.Select(unit => unit.Address));
                        Assert.Equal(BlackfinConnectionPoint.ConnectionType.SERIAL, this.point.GetConnectionType());
                        Assert.Equal("42.4.1.600", this.ReadBuildVersion(this.point.VirtualBlackfins[0]).MainImage.ToString());
                        // Disconnect hands back the transport that was passed in.
                        Assert.Same(port, this.point.Disconnect());
                    }
                    port.Close();
                }
                finally
                {
                    // Runs even when an assertion fails, so socat is not left running and the link
                    // file is removed.
                    socat.Kill();
                    socat.WaitForExit();
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void ConnectionFailsWhenNoUnitAnswers()
        {
            foreach (StandInUnit unit in this.network.Units)
            {
                // With every unit silent, discovery finds nothing and the connect must report
                // failure.
                unit.Silent = true;
            }
            Socket socket = this.ConnectedSocket();
            Stopwatch watch = Stopwatch.StartNew();

            Assert.False(this.Connect(args => this.point.ConnectAsync(socket, args)));

            // The failure must arrive in under 21 s.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(21));
            Assert.Empty(this.point.VirtualBlackfins);
            Assert.Same(socket, this.point.Disconnect());
        }

        private Socket ConnectedSocket()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, this.network.Port);
            return socket;
        }

        /// <summary>Starts the connection on the user interface thread and waits for ConnectHandlerEvent there.</summary>
        private bool Connect(Action<BlackfinConnectionPoint.ConnectEventArgs> connectAsync)
        {
            var result = new TaskCompletionSource<bool>();
            // Set by the handler to the thread that raised the event, for the check that callbacks
            // come back on the UI thread.
            Thread thread = null;
            var args = new BlackfinConnectionPoint.ConnectEventArgs();
            args.ConnectHandlerEvent += (pass, connectArgs) =>
            {
                thread = Thread.CurrentThread;
                result.TrySetResult(pass);
            };

            // Returns once ConnectAsync has returned; the result comes later through the event.
            UiThread.Run(() => connectAsync(args));

            Assert.True(result.Task.Wait(25000), "ConnectHandlerEvent was not raised");
            Assert.Same(UiThread.Thread, thread);
            return result.Task.Result;
        }

        private DebugCommands.DebugPacketEventArgsPackage ReadBuildVersion(VirtualBlackfin unit)
        {
            var reply = new TaskCompletionSource<PacketEventArgs.Result>();
            // When the reply succeeds, DebugInfo on these args holds the build version that is
            // returned below.
            var args = new DebugCommands.DebugPacketEventArgs();
            args.ReplyHandlerEvent += (result, replyArgs) => reply.TrySetResult(result);

            // The 5000 is the request's own timeout argument, below the 10 s wait that follows.
            UiThread.Run(() => unit.DebugCommands.WriteGetBuildVersionAsync(5000, args));

            Assert.True(reply.Task.Wait(10000), "the build version request did not finish");
            Assert.Equal(PacketEventArgs.Result.SUCCEEDED, reply.Task.Result);
            return args.DebugInfo;
        }
    }
}
