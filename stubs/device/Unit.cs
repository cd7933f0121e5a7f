// Device stand-in: one stand-in unit - identity, request dispatch, discovery (PING, DISCOVERY_REQUEST, REPORT_EXISTENCE), topology and device list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// One stand-in people-counting unit. Its state lives in the partial class files, one per
    /// command group; tests may read and change it (take Sync while changing it).
    /// </summary>
    public sealed partial class StandInUnit
    {
        private readonly StandInNetwork network;
        private readonly List<Timer> timers = new List<Timer>();
        private readonly Dictionary<byte, Tuple<ushort, DateTime>> seenDevices = new Dictionary<byte, Tuple<ushort, DateTime>>();

        internal StandInUnit(StandInNetwork network, byte address, int index)
        {
            if (address < 1 || address > 125)
            {
                throw new ArgumentOutOfRangeException("address", "a unit address is 1 to 125");
            }
            this.network = network;
            Address = address;
            Index = index;
            RandomId = (ushort)new Random(address * 7919).Next(1, 32767);
            InitVersions();
            InitFlash();
            InitClock();
            InitDiagnostics();
            InitCountLog();
            InitColdfire();
            InitFirmware();
            InitFiles();
            InitVideo();
            InitLive();
            InitWorld();
        }

        /// <summary>Lock held while a request is handled.</summary>
        public object Sync { get; } = new object();

        /// <summary>The unit's address on the link (flash key 1).</summary>
        public byte Address { get; set; }

        /// <summary>Random id that tells units apart when addresses clash.</summary>
        public ushort RandomId { get; set; }

        /// <summary>Number of reboots, reported in PING replies.</summary>
        public byte RebootCount { get; set; }

        /// <summary>A silent unit answers nothing (a unit that is off or cut off).</summary>
        public bool Silent { get; set; }

        /// <summary>Position on the link; the first unit is the master.</summary>
        public int Index { get; private set; }

        public bool IsMaster { get { return Index == 0; } }

        public StandInNetwork Network { get { return network; } }

        internal void Handle(Link link, Frame frame)
        {
            if (Silent)
            {
                return;
            }
            if (network.ReplyDelayMs > 0)
            {
                Thread.Sleep(network.ReplyDelayMs);
            }
            lock (Sync)
            {
                try
                {
                    Dispatch(link, frame, frame.To == Address);
                }
                catch (Exception e)
                {
                    network.Trace("unit {0}: request ignored: {1}", Address, e.Message);
                }
            }
        }

        private void Dispatch(Link link, Frame f, bool direct)
        {
            var r = new PayloadReader(f.Payload);
            switch (f.Command)
            {
                case Cmd.PING: HandlePing(link, f); return;
                case Cmd.DISCOVERY_REQUEST: HandleDiscovery(link, f, direct); return;
                case Cmd.REPORT_EXISTENCE: HandleReportExistence(f, r); return;
            }
            if (!direct)
            {
                return;
            }
            switch (f.Command)
            {
                case Cmd.LIST_DEVICES: HandleListDevices(link, f); break;
                case Cmd.DEBUG: HandleDebug(link, f, r); break;
                case Cmd.RESET_UNIT: HandleReset(link, f, r); break;
                case Cmd.STREAM_REQUEST: HandleStreamRequest(link, f, r); break;
                case Cmd.DATETIME: HandleDateTime(link, f, r); break;
                case Cmd.FILESYSTEM: HandleFilesystem(link, f, r); break;
                case Cmd.DIAGNOSTICS: HandleDiagnostics(link, f, r); break;
                case Cmd.PROGRAM: HandleProgram(link, f, r); break;
                case Cmd.FLASH_TABLE: HandleFlashTable(link, f, r); break;
                case Cmd.COLDFIRE: HandleColdfire(link, f, r); break;
                case Cmd.COUNTS: HandleCountLog(link, f, r); break;
                case Cmd.WORLD_INFO: HandleWorldInfo(link, f, r); break;
                case Cmd.PEOPLE_COUNTER: HandlePeopleCounter(link, f, r); break;
                case Cmd.VIDEO: HandleVideo(link, f, r); break;
            }
        }

        /// <summary>Answers the request's sender from this unit.</summary>
        private void Reply(Link link, Frame request, byte command, PayloadWriter payload)
        {
            network.Send(link, request.From, Address, command, payload.ToArray());
        }

        /// <summary>Sends to address 0 on every link.</summary>
        private void Announce(byte command, PayloadWriter payload)
        {
            network.Send(null, 0, Address, command, payload.ToArray());
        }

        /// <summary>Runs an action on the unit after a delay, as a unit does after a timed command.</summary>
        private void After(int milliseconds, Action action)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                lock (Sync)
                {
                    timers.Remove(timer);
                    action();
                }
                timer.Dispose();
            });
            timers.Add(timer);
            timer.Change(Math.Max(1, milliseconds), Timeout.Infinite);
        }

        internal void StopTimers()
        {
            lock (Sync)
            {
                foreach (Timer timer in timers)
                {
                    timer.Dispose();
                }
                timers.Clear();
            }
        }

        private IEnumerable<StandInUnit> OtherUnits
        {
            get { return network.Units.Where(u => u != this && !u.Silent); }
        }

        #region discovery

        /// <summary>
        /// A bare PING is answered with [random id u16, reboot count u8], Local when it came from 0.
        /// </summary>
        private void HandlePing(Link link, Frame f)
        {
            if (f.Payload.Length != 0)
            {
                return;
            }
            Note(f.From, 0);
            byte[] payload = new PayloadWriter().U16(RandomId).U8(RebootCount).ToArray();
            var bytes = Wire.EncodeFrame(Wire.MakeHeader(f.From, Address, Cmd.PING, 0, (byte)(f.From == 0 ? 1 : 0)), payload);
            network.Trace("-> to {0} from {1} cmd 0x00 [{2}]", f.From, Address, BitConverter.ToString(payload));
            link.Send(bytes);
        }

        /// <summary>
        /// A bare request to this unit asks for its topology: every unit it sees answers with a
        /// topology report [3, FF FF, this address, hops, interface flag]. A plain broadcast is
        /// answered with an existence report [0, random id].
        /// </summary>
        private void HandleDiscovery(Link link, Frame f, bool direct)
        {
            if (direct && f.Payload.Length == 0)
            {
                foreach (StandInUnit neighbour in OtherUnits)
                {
                    byte[] report = new PayloadWriter().U8(3).U16(0xFFFF).U8(Address).U8(1).U8(4 /* CAN0 */).ToArray();
                    network.Send(link, f.From, neighbour.Address, Cmd.REPORT_EXISTENCE, report);
                }
            }
            else if (f.To == 0 && f.Local == 0)
            {
                Reply(link, f, Cmd.REPORT_EXISTENCE, new PayloadWriter().U8(0).U16(RandomId));
            }
        }

        /// <summary>Existence reports from the PC or tools are noted for the device list.</summary>
        private void HandleReportExistence(Frame f, PayloadReader r)
        {
            byte type = r.U8();
            if ((type == 0 || type == 4) && r.Remaining >= 2)
            {
                Note(f.From, r.U16());
            }
        }

        private void Note(byte address, ushort randomId)
        {
            if (address != 0)
            {
                seenDevices[address] = Tuple.Create(randomId, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// One reply per known device: [address, interface, seconds since seen u32, random id u16];
        /// [0] when it knows none.
        /// </summary>
        private void HandleListDevices(Link link, Frame f)
        {
            var entries = new List<PayloadWriter>();
            foreach (StandInUnit unit in OtherUnits)
            {
                entries.Add(new PayloadWriter().U8(unit.Address).U8(2 /* CAN0 */).U32(0).U16(unit.RandomId));
            }
            foreach (KeyValuePair<byte, Tuple<ushort, DateTime>> seen in seenDevices)
            {
                uint age = (uint)(DateTime.UtcNow - seen.Value.Item2).TotalSeconds;
                entries.Add(new PayloadWriter().U8(seen.Key).U8(1 /* UART1 */).U32(age).U16(seen.Value.Item1));
            }
            if (entries.Count == 0)
            {
                entries.Add(new PayloadWriter().U8(0));
            }
            foreach (PayloadWriter entry in entries)
            {
                Reply(link, f, Cmd.LIST_DEVICES, entry);
            }
        }

        #endregion
    }
}
