// Device stand-in: DIAGNOSTICS command group - error level, the diagnostic log (index range, entries, message strings, clear) and the diagnostic table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    /// <summary>One log record: index, type, time stamp (unit time) and data.</summary>
    public sealed class StandInLogEntry
    {
        public uint Index { get; set; }
        public uint Type { get; set; }
        public uint Time { get; set; }
        public byte[] Data { get; set; }
    }

    public sealed partial class StandInUnit
    {
        private const int DiagnosticLogCapacity = 500;

        /// <summary>Error level reported to GETERRORLEVEL; 0 is healthy.</summary>
        public uint ErrorLevel { get; set; }

        /// <summary>Retained diagnostic log records, oldest first.</summary>
        public List<StandInLogEntry> DiagnosticLog { get; private set; }

        /// <summary>Index of the oldest retained record, of the first record since boot, and of the next one.</summary>
        public uint DiagnosticOldest { get; set; }
        public uint DiagnosticFirst { get; set; }
        public uint DiagnosticNext { get; set; }

        /// <summary>Text for each record type.</summary>
        public Dictionary<uint, string> DiagnosticMessages { get; private set; }

        /// <summary>Diagnostic table entries the unit streams (set active).</summary>
        public SortedSet<ushort> ActiveTableEntries { get; private set; }

        /// <summary>Frame sync corrections word (table entry 0x120); bit 0x10 means warming up.</summary>
        public ushort FrameSyncCorrections { get; set; }

        private void InitDiagnostics()
        {
            DiagnosticLog = new List<StandInLogEntry>();
            DiagnosticMessages = new Dictionary<uint, string>
            {
                { 0x010001, "Unit started" },
                { 0x010002, "Unit reset by request" },
                { 0x010003, "Firmware image committed" },
                { 0x000301, "Settings written to flash" },
                { 0x020010, "Low light level" },
                { 0x020011, "Clock adjusted" },
            };
            ActiveTableEntries = new SortedSet<ushort>();
            uint boot = (uint)((BootTime - Epoch2000).TotalSeconds);
            AddDiagnostic(0x010001, new byte[] { 0 }, boot - 3 * 86400);
            AddDiagnostic(0x020010, new byte[] { 12, 0 }, boot - 2 * 86400);
            DiagnosticFirst = DiagnosticNext;
            AddDiagnostic(0x010001, new byte[] { 1 }, boot);
            AddDiagnostic(0x020011, FlashLong(7), boot + 60);
        }

        /// <summary>Appends a record at unit time (or the time given), dropping the oldest when full.</summary>
        public void AddDiagnostic(uint type, byte[] data, uint? time = null)
        {
            DiagnosticLog.Add(new StandInLogEntry { Index = DiagnosticNext++, Type = type, Time = time ?? UnitTime, Data = data });
            while (DiagnosticLog.Count > DiagnosticLogCapacity)
            {
                DiagnosticLog.RemoveAt(0);
            }
            DiagnosticOldest = DiagnosticLog.Count > 0 ? DiagnosticLog[0].Index : DiagnosticNext;
        }

        /// <summary>The value of a diagnostic table entry: 2 uptime u64, 0x120 frame sync word.</summary>
        public byte[] DiagnosticTableValue(ushort id)
        {
            switch (id)
            {
                case 2: return BitConverter.GetBytes(UptimeSeconds);
                case 0x120: return BitConverter.GetBytes(FrameSyncCorrections);
                default: return null;
            }
        }

        /// <summary>
        /// 0x10 entries [first, last] -> [0x10, first, records], 0x11 message counts, 0x12 index
        /// range, 0x13 message strings, 0x14 clear, 0x21 set active table entries, 0x40 error level.
        /// </summary>
        private void HandleDiagnostics(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            var reply = new PayloadWriter().U8(sub);
            switch (sub)
            {
                case 0x10:
                    uint first = Math.Max(r.U32(), DiagnosticOldest);
                    uint last = Math.Min(r.U32(), DiagnosticNext - 1);
                    reply.U32(first);
                    foreach (StandInLogEntry entry in DiagnosticLog.Where(e => e.Index >= first && e.Index <= last))
                    {
                        reply.U8(8 + entry.Data.Length).U24BE(entry.Type).U32BE(entry.Time).Bytes(entry.Data);
                    }
                    break;
                case 0x11:
                    reply.U32((uint)DiagnosticLog.Count);
                    break;
                case 0x12:
                    reply.U32(DiagnosticOldest).U32(DiagnosticFirst).U32(DiagnosticNext);
                    break;
                case 0x13:
                    int count = r.U16();
                    var known = new List<KeyValuePair<uint, string>>();
                    for (int i = 0; i < count; i++)
                    {
                        uint id = r.U32();
                        string text;
                        if (DiagnosticMessages.TryGetValue(id, out text))
                        {
                            known.Add(new KeyValuePair<uint, string>(id, text));
                        }
                    }
                    reply.U16(known.Count);
                    foreach (KeyValuePair<uint, string> message in known)
                    {
                        byte[] text = System.Text.Encoding.UTF8.GetBytes(message.Value);
                        reply.U32(message.Key).U8(text.Length).Bytes(text);
                    }
                    break;
                case 0x14:
                    DiagnosticLog.Clear();
                    DiagnosticOldest = DiagnosticFirst = DiagnosticNext;
                    ErrorLevel = 0;
                    break;
                case 0x21:
                    int entries = r.U8();
                    ActiveTableEntries.Clear();
                    for (int i = 0; i < entries; i++)
                    {
                        ActiveTableEntries.Add(r.U16());
                        r.U8(); // page
                    }
                    break;
                case 0x40:
                    reply.U32(ErrorLevel);
                    break;
                default:
                    return;
            }
            Reply(link, f, Cmd.DIAGNOSTICS, reply);
        }

        /// <summary>[0x23, count, (id u16, length u16, page 0, data)...] for the active entries.</summary>
        private PayloadWriter DiagnosticTableStream()
        {
            var values = ActiveTableEntries.Select(id => Tuple.Create(id, DiagnosticTableValue(id))).Where(v => v.Item2 != null).ToList();
            var payload = new PayloadWriter().U8(0x23).U8(values.Count);
            foreach (Tuple<ushort, byte[]> value in values)
            {
                payload.U16(value.Item1).U16(value.Item2.Length).U8(0).Bytes(value.Item2);
            }
            return payload;
        }
    }
}
