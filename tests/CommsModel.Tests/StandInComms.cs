using System;
using System.Net;
using System.Net.Sockets;
using CommsModel;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A few stand-in units on one link (the first is the master), connected as the program's
    /// Connection does: a socket to 127.0.0.1 handed to BlackfinConnectionPoint.ConnectAsync on the
    /// user interface thread (ProgramUiThread), then a CommsManager around a
    /// BlackfinCommsConnectionPoint built there.
    /// </summary>
    internal sealed class StandInComms : IDisposable
    {
        private readonly BlackfinConnectionPoint point = new BlackfinConnectionPoint();

        internal StandInComms(params byte[] addresses)
            : this(null, addresses)
        {
        }

        /// <summary>Units at the given addresses, changed by setUp (when given) before the program connects.</summary>
        internal StandInComms(Action<StandInNetwork> setUp, params byte[] addresses)
        {
            this.Network = new StandInNetwork();
            foreach (byte address in addresses)
            {
                this.Network.AddUnit(address);
            }
            if (setUp != null)
            {
                setUp(this.Network);
            }
            this.Network.Start(0);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, this.Network.Port);
            bool connected = this.Wait<bool>(done =>
            {
                var args = new BlackfinConnectionPoint.ConnectEventArgs();
                args.ConnectHandlerEvent += (pass, connectArgs) => done(pass);
                this.point.ConnectAsync(socket, args);
            }, 25000);
            Assert.True(connected, "the stand-in units were not found");
            this.Comms = this.Run(() => new CommsManager(new BlackfinCommsConnectionPoint(this.point)));
        }

        internal StandInNetwork Network { get; private set; }

        internal CommsManager Comms { get; private set; }

        /// <summary>Runs a function on the user interface thread and returns its result.</summary>
        internal T Run<T>(Func<T> function)
        {
            return this.Wait<T>(done => done(function()), 10000);
        }

        internal void Run(Action action)
        {
            this.Run(() => { action(); return true; });
        }

        /// <summary>Starts a job on the user interface thread and waits for it to call back with its result.</summary>
        internal T Wait<T>(Action<Action<T>> start, int timeout = 30000)
        {
            return ProgramUiThread.Wait(start, timeout);
        }

        public void Dispose()
        {
            this.Run(() =>
            {
                this.Comms.Shutdown();
                this.point.Disconnect();
            });
            this.Network.Stop();
        }
    }
}
