// Device stand-in: COUNTS command group - the count log (index range, entries, by time, reset) and the Bluetooth log address queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    /// <summary>One Bluetooth log record as stored in the log file: a generic log packet.</summary>
    public sealed class StandInBluetoothRecord
    {
        public uint Time { get; set; }
        public byte[] Bytes { get; set; }
    }

    public sealed partial class StandInUnit
    {
        private uint[] loggedCounts = new uint[4];

        /// <summary>Count log records (type 1: the counts of each line in the period), oldest first.</summary>
        public List<StandInLogEntry> CountLog { get; private set; }

        public uint CountLogOldest { get; set; }
        public uint CountLogFirst { get; set; }
        public uint CountLogNext { get; set; }

        /// <summary>Bluetooth logs: [0] in RAM (directory 0), [1] on the SD card (directory 0x80), file 0.</summary>
        public List<StandInBluetoothRecord>[] BluetoothLogs { get; private set; }

        private uint LogPeriod
        {
            get
            {
                byte[] value;
                return Settings.TryGetValue(0x1C08, out value) && value.Length >= 4 && BitConverter.ToUInt32(value, 0) > 0
                    ? BitConverter.ToUInt32(value, 0) : 900u;
            }
        }

        private void InitCountLog()
        {
            CountLog = new List<StandInLogEntry>();
            uint period = LogPeriod;
            uint now = UnitTime / period * period;
            for (uint i = 96; i > 0; i--)
            {
                uint time = now - i * period;
                uint hour = time / 3600 % 24;
                ushort people = (ushort)(hour >= 8 && hour < 20 ? (time / period % 7) + 3 : 0);
                AddCountRecord(time, new[] { people, (ushort)(people - people / 3), (ushort)(people / 2), (ushort)(people / 3) });
            }

            BluetoothLogs = new[] { new List<StandInBluetoothRecord>(), new List<StandInBluetoothRecord>() };
            for (int i = 0; i < 20; i++)
            {
                uint time = UnitTime - (uint)(20 - i) * 180;
                byte[] hash = BitConverter.GetBytes((long)(Address * 1000003 + i * 7919)).Take(6).ToArray();
                AddBluetoothRecord(i % 4 == 3 ? 1 : 0, time, 0, hash);
            }
        }

        private void AddCountRecord(uint time, ushort[] counts)
        {
            CountLog.Add(new StandInLogEntry { Index = CountLogNext++, Type = 1, Time = time, Data = counts.SelectMany(BitConverter.GetBytes).ToArray() });
            CountLogOldest = CountLog[0].Index;
        }

        /// <summary>Adds a generic log packet [size, type, time u32, data] to a Bluetooth log.</summary>
        public void AddBluetoothRecord(int log, uint time, byte type, byte[] data)
        {
            var packet = new PayloadWriter().U8(6 + data.Length).U8(type).U32(time).Bytes(data).ToArray();
            BluetoothLogs[log].Add(new StandInBluetoothRecord { Time = time, Bytes = packet });
        }

        public byte[] BluetoothLogFile(int log)
        {
            return BluetoothLogs[log].SelectMany(record => record.Bytes).ToArray();
        }

        /// <summary>Closes the log periods that have ended, with what the count lines counted in them.</summary>
        private void CatchUpCountLog()
        {
            uint period = LogPeriod;
            uint last = CountLog.Count > 0 ? CountLog[CountLog.Count - 1].Time : UnitTime / period * period - period;
            while (last + period <= UnitTime)
            {
                last += period;
                var counts = new ushort[4];
                for (int i = 0; i < 4; i++)
                {
                    counts[i] = (ushort)(Counts[i] - loggedCounts[i]);
                    loggedCounts[i] = Counts[i];
                }
                AddCountRecord(last, counts);
            }
        }

        /// <summary>
        /// 0 entries [first, last] -> [0, first, (length, type, time u32, data)...] covering the
        /// range; 1 index range; 2 reset; 3 by time; 16/18 Bluetooth log address queries
        /// (answered as 17/19).
        /// </summary>
        private void HandleCountLog(Link link, Frame f, PayloadReader r)
        {
            CatchUpCountLog();
            byte sub = r.U8();
            var reply = new PayloadWriter().U8(sub);
            switch (sub)
            {
                case 0:
                    uint first = Math.Max(r.U32(), CountLogOldest);
                    uint last = r.U32();
                    reply.U32(first);
                    foreach (StandInLogEntry entry in CountLog.Where(e => e.Index >= first && e.Index <= last))
                    {
                        reply.U8(6 + entry.Data.Length).U8((byte)entry.Type).U32(entry.Time).Bytes(entry.Data);
                    }
                    break;
                case 1:
                    reply.U32(CountLogOldest).U32(CountLogFirst).U32(CountLogNext);
                    break;
                case 2:
                    CountLog.Clear();
                    CountLogOldest = CountLogFirst = CountLogNext;
                    break;
                case 3:
                    uint start = r.U32(), end = r.U32();
                    var inRange = CountLog.Where(e => e.Time >= start && e.Time <= end).ToList();
                    uint from = inRange.Count > 0 ? inRange[0].Index : CountLogNext;
                    uint next = inRange.Count > 0 ? inRange[inRange.Count - 1].Index + 1 : CountLogNext;
                    reply.U32(from).U32(from).U32(next);
                    break;
                case 16:
                case 18:
                    byte log = r.U8();
                    uint low = r.U32(), high = r.U32();
                    List<StandInBluetoothRecord> records = log < 2 ? BluetoothLogs[log] : new List<StandInBluetoothRecord>();
                    var addressed = new List<Tuple<uint, uint, StandInBluetoothRecord>>();
                    uint address = 0;
                    for (int i = 0; i < records.Count; i++)
                    {
                        addressed.Add(Tuple.Create((uint)i, address, records[i]));
                        address += (uint)records[i].Bytes.Length;
                    }
                    reply = new PayloadWriter().U8(sub + 1).U8(log);
                    if (sub == 16)
                    {
                        foreach (var record in addressed.Where(a => a.Item1 >= low && a.Item1 <= high))
                        {
                            reply.U32(record.Item1).U32(record.Item2).U32((uint)record.Item3.Bytes.Length);
                        }
                    }
                    else
                    {
                        var timed = addressed.Where(a => a.Item3.Time >= low && a.Item3.Time <= high).ToList();
                        reply.U32(low).U32(high);
                        foreach (var record in new[] { timed.FirstOrDefault(), timed.LastOrDefault() })
                        {
                            reply.U32(record != null ? record.Item1 : 0).U32(record != null ? record.Item2 : 0)
                                 .U32(record != null ? (uint)record.Item3.Bytes.Length : 0);
                        }
                    }
                    break;
                default:
                    return;
            }
            Reply(link, f, Cmd.COUNTS, reply);
        }
    }
}
