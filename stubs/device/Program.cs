// Device stand-in: command line, the TCP listener on 127.0.0.1, one link per client and dispatch to the stand-in units.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// DeviceStandIn PORT [ADDRESSES] [-v], e.g. "DeviceStandIn 4505 1,2,3".
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DeviceStandIn PORT [ADDRESSES, e.g. 1 or 1,2,3] [-v]");
                return 2;
            }
            var network = new StandInNetwork();
            string addresses = args.Length > 1 && args[1] != "-v" ? args[1] : "1";
            foreach (string address in addresses.Split(','))
            {
                network.AddUnit(byte.Parse(address.Trim()));
            }
            if (args.Contains("-v"))
            {
                network.Log = Console.WriteLine;
            }
            network.Start(port);
            Console.WriteLine("Device stand-in listening on 127.0.0.1:{0}, units {1}", network.Port, addresses);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            network.Stop();
            return 0;
        }
    }

    /// <summary>
    /// A few stand-in units sharing one link, reached over TCP on 127.0.0.1. Every client
    /// connection (the program, or socat for the serial path) is a link to the same units.
    /// </summary>
    public sealed class StandInNetwork
    {
        private readonly List<StandInUnit> units = new List<StandInUnit>();
        private readonly List<Link> links = new List<Link>();
        private TcpListener listener;

        /// <summary>The port listened on (useful after Start(0)).</summary>
        public int Port { get; private set; }

        /// <summary>Replies longer than this go out as multi-packet messages; 0 never splits.</summary>
        public int MaxPacketPayload { get; set; } = 512;

        /// <summary>A unit's processing time before it answers a request.</summary>
        public int ReplyDelayMs { get; set; } = 5;

        /// <summary>Optional trace of requests and replies.</summary>
        public Action<string> Log { get; set; }

        public IList<StandInUnit> Units
        {
            get { lock (units) { return units.ToList(); } }
        }

        /// <summary>Adds a unit with the given address (1-125); the first unit is the master.</summary>
        public StandInUnit AddUnit(byte address)
        {
            StandInUnit unit;
            lock (units)
            {
                unit = new StandInUnit(this, address, units.Count);
                units.Add(unit);
            }
            IList<StandInUnit> all = Units;
            all[0].SetNodeList(all.Count > 1 ? all.Skip(1).Select(u => u.Address).ToArray() : new byte[] { 0 });
            return unit;
        }

        /// <summary>The unit at the given address, or null.</summary>
        public StandInUnit Unit(byte address)
        {
            return Units.FirstOrDefault(u => u.Address == address);
        }

        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "stand-in accept" }.Start();
            return Port;
        }

        public void Stop()
        {
            try
            {
                listener.Stop();
            }
            catch (SocketException)
            {
            }
            List<Link> open;
            lock (links)
            {
                open = links.ToList();
                links.Clear();
            }
            foreach (Link link in open)
            {
                link.Close();
            }
            foreach (StandInUnit unit in Units)
            {
                unit.StopTimers();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var link = new Link(this, client);
                lock (links)
                {
                    links.Add(link);
                }
                link.Start();
            }
        }

        internal void Closed(Link link)
        {
            lock (links)
            {
                links.Remove(link);
            }
        }

        internal void Dispatch(Link link, Frame frame)
        {
            Trace("<- to {0} from {1} cmd 0x{2:X2} [{3}]", frame.To, frame.From, frame.Command, BitConverter.ToString(frame.Payload));
            foreach (StandInUnit unit in Units)
            {
                if (frame.To == 0 || frame.To == unit.Address)
                {
                    unit.Handle(link, frame);
                }
            }
        }

        /// <summary>
        /// Sends a message on a link (or on every link when link is null), split into a
        /// multi-packet message when it is long: the joined data ends with its CRC-8.
        /// </summary>
        internal void Send(Link link, byte to, byte from, byte command, byte[] payload)
        {
            Trace("-> to {0} from {1} cmd 0x{2:X2} [{3}]", to, from, command, BitConverter.ToString(payload));
            var bytes = new List<byte>();
            if (MaxPacketPayload > 0 && payload.Length > MaxPacketPayload && payload.Length < 19000)
            {
                var joined = new byte[payload.Length + 1];
                Array.Copy(payload, joined, payload.Length);
                joined[payload.Length] = Wire.Crc8(payload, 0, payload.Length);
                for (int offset = 0; offset < joined.Length; offset += MaxPacketPayload)
                {
                    int count = Math.Min(MaxPacketPayload, joined.Length - offset);
                    byte status = (byte)(offset == 0 ? 1 : offset + count >= joined.Length ? 3 : 2);
                    var part = new byte[count];
                    Array.Copy(joined, offset, part, 0, count);
                    bytes.AddRange(Wire.EncodeFrame(Wire.MakeHeader(to, from, command, status, 0), part));
                }
            }
            else
            {
                bytes.AddRange(Wire.EncodeFrame(Wire.MakeHeader(to, from, command, 0, 0), payload));
            }

            List<Link> targets;
            lock (links)
            {
                targets = link != null ? new List<Link> { link } : links.ToList();
            }
            foreach (Link target in targets)
            {
                target.Send(bytes.ToArray());
            }
        }

        internal void Trace(string format, params object[] args)
        {
            Action<string> log = Log;
            if (log != null)
            {
                log(string.Format(format, args));
            }
        }
    }

    /// <summary>
    /// One client connection: reads frames on its own thread and writes replies whole.
    /// </summary>
    internal sealed class Link
    {
        private readonly StandInNetwork network;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();

        public Link(StandInNetwork network, TcpClient client)
        {
            this.network = network;
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public void Start()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "stand-in link" }.Start();
        }

        private void ReadLoop()
        {
            var reader = new FrameReader();
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (Frame frame in reader.Push(buffer, count))
                    {
                        network.Dispatch(this, frame);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        public void Send(byte[] bytes)
        {
            lock (sendLock)
            {
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Close()
        {
            network.Closed(this);
            client.Close();
        }
    }
}
