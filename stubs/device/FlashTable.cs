// Device stand-in: FLASH_TABLE command group - the settings table (working values, values written to flash, defaults).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        /// <summary>The working settings (key -> value bytes) that gets and sets use.</summary>
        public SortedDictionary<ushort, byte[]> Settings { get; private set; }

        /// <summary>The settings as last written to flash (write table); a reboot reloads them.</summary>
        public SortedDictionary<ushort, byte[]> StoredSettings { get; private set; }

        /// <summary>The default for each key; a reset or a zero-length set restores them.</summary>
        public SortedDictionary<ushort, byte[]> Defaults { get; private set; }

        public static byte[] FlashString(string s) { return Encoding.UTF8.GetBytes(s).Concat(new byte[] { 0 }).ToArray(); }
        public static byte[] FlashShort(short v) { return BitConverter.GetBytes(v); }
        public static byte[] FlashLong(int v) { return BitConverter.GetBytes(v); }
        public static byte[] FlashFloat(float v) { return BitConverter.GetBytes(v); }
        public static byte[] FlashShorts(params short[] v) { return v.SelectMany(BitConverter.GetBytes).ToArray(); }

        public short SettingAsShort(ushort key) { return BitConverter.ToInt16(Settings[key], 0); }

        private void InitFlash()
        {
            uint serial = 3051000u + Address;
            Defaults = new SortedDictionary<ushort, byte[]>
            {
                { 0, FlashString("") },                     // General.Name
                { 1, FlashShort(Address) },                 // General.CommsID
                { 2, FlashString("PCU" + serial) },         // General.DeviceID
                { 3, FlashString("") },                     // General.SiteName
                { 4, FlashString("") },                     // General.SiteID
                { 5, FlashString("") },                     // General.LocaleDescription
                { 6, FlashLong((int)serial) },              // General.SerialNumber
                { 7, FlashShort(0) },                       // General.HardwareDisable
                { 8, FlashShort(0) },                       // General.CommsTestMode
                { 9, FlashFloat(24f) },                     // General.MaxVoltage
                { 10, new byte[] { 0xFF } },                // General.AllowedBackboard
                { 11, FlashShort(0) },                      // General.ApplicationVariant
                { 12, FlashShort(0) },                      // General.HeartbeatSignal
                { 13, FlashString("PC-IP") },               // General.ProductID
                { 14, FlashShort(0) },                      // General.TimeZone
                { 15, FlashString("") },                    // General.UserString
                { 16, new byte[] { 1 } },                   // General.AlgorithmLevel
                { 0x800, new byte[] { 4 } },                // Uart.Uart0Speed
                { 0x801, new byte[] { 4 } },                // Uart.Uart1Speed
                { 0x802, new byte[] { 0 } },                // Uart.FormatFlag
                { 0x803, new byte[] { 0 } },                // Uart.Uart1ExtensionModule
                { 0xC00, FlashShort(500) },                 // CAN0.Speed
                { 0x1800, FlashShort(300) },                // ReTracker.Height (cm)
                { 0x1801, FlashShort((short)(Index * 250)) }, // ReTracker.X
                { 0x1802, FlashShort(0) },                  // ReTracker.Y
                { 0x1803, new byte[] { 1 } },               // ReTracker.Lens
                { 0x1804, FlashFloat(1f) },                 // ReTracker.Spread
                { 0x1805, new byte[] { Address } },         // ReTracker.NodeList
                { 0x1806, new byte[] { (byte)(IsMaster ? 1 : 2) } }, // ReTracker.DetectFlag
                { 0x1807, new byte[] { 0 } },               // ReTracker.CoupleDetect
                { 0x1809, FlashShort(0) },                  // ReTracker.DiscPresent
                { 0x1C08, FlashLong(900) },                 // Counter.LogPeriod (s)
                { 0x1C09, FlashShort(0) },                  // Counter.OpMode
                { 0x1E00, new byte[32] },                   // Counter.Status (per register: 1 enabled, 2 relay output)
                { 0x2C00, new byte[] { 0 } },               // Relay1.Polarity
                { 0x2C01, FlashShort(200) },                // Relay1.CountlinePulseWidths
                { 0x2C02, FlashShort(0) },                  // Relay1.HeartbeatPeriod
                { 0x2C03, FlashShort(0) },                  // Relay1.HeartbeatPulseWidth
                { 0x3000, new byte[] { 50 } },              // Video.Quality
                { 0x3001, FlashShort(320) },                // Video.Width
                { 0x3002, FlashShorts(0, 0, 320, 240) },    // Video.AOI
                { 0x3004, FlashShort(0) },                  // Video.Blanking
                { 0x3008, new byte[] { 0 } },               // Video.MasterID
                { 0x300A, FlashShorts(100, 100) },          // Video.CalibrationParameters
                { 0x300B, FlashShort(5) },                  // Video.FPS
                { 0x300C, FlashShort(1) },                  // Video.DVRFPS
                { 0x3400, FlashShort(0) },                  // Coldfire.Flags
                { 0x3C01, FlashString("0.0.0.0") },         // IP.IPAddress
                { 0x3C07, new byte[] { 1 } },               // IP.DHCPEnabled
                { 0x4000, FlashString("") },                // ClientConnection.Address
                { 0x4001, FlashShort(0) },                  // ClientConnection.Port
                { 0x4002, FlashShort(900) },                // ClientConnection.Interval
                { 0x4005, new byte[] { 0 } },               // ClientConnection.Enable
            };
            for (ushort line = 0; line < 16; line++)
            {
                Defaults[(ushort)(0x1D00 + line)] = FlashString("Line " + (line + 1));   // Counter.LinestrNN
                Defaults[(ushort)(0x1C10 + line)] = new byte[] { 0, 0 };                  // Counter.LinedefNN (off)
            }
            for (ushort register = 0; register < 32; register++)
            {
                Defaults[(ushort)(0x1E10 + register)] = FlashString("");                  // Counter.RegisterNN ("name|script", blank when off)
            }
            for (ushort relay = 0x2C10; relay <= 0x2C1B; relay++)
            {
                Defaults[relay] = FlashShort(0);        // Relay settings: onboard 0-1, CAN I/O modules 0, 1, 3, 7, 15 (flags, period, width, line pairs)
            }
            Defaults[0x2C1C] = FlashShorts(0, 50, 0, 0);    // InputFET0 (flags, debounce, filters)
            Defaults[0x2C1D] = FlashShorts(0, 50, 0, 0);    // InputFET1
            Defaults[0x3800] = new byte[] { 0 };            // CANIO.ModuleID (0 when none is found)
            Defaults[0x3801] = new byte[10];                // CANIO.Channels (a flag byte each)
            Defaults[0x3802] = new byte[0];                 // CANIO.PulseWidthGates (channel, min, max words)
            Defaults[0x1402] = new byte[] { 0 };            // ReTracker.DeferredInitialisation
            Defaults[0x4800] = FlashShort(0);               // Bluetooth.Mode (classic low byte, low energy high byte)
            Defaults[0x4801] = FlashLong(0);                // Bluetooth.SPPTimeout
            Defaults[0x4802] = FlashShorts(new short[13]);  // Bluetooth.Beacon (UUID words, major, minor, power, interval, timeout)

            // As installed: named, placed at a site, one count line across the view and its register.
            Settings = Copy(Defaults);
            Settings[0] = FlashString("Entrance " + Address);
            Settings[3] = FlashString("Stand-in site");
            Settings[4] = FlashString("0001");
            Settings[0x1C10] = new byte[] { 1, 0x11 }.Concat(FlashShorts(-150, 0, 150, 0)).ToArray();
            Settings[0x1E10] = FlashString("Line 1|L0;");
            Settings[0x1E00][0] = 1;
            StoredSettings = Copy(Settings);
        }

        private static SortedDictionary<ushort, byte[]> Copy(SortedDictionary<ushort, byte[]> table)
        {
            return new SortedDictionary<ushort, byte[]>(table.ToDictionary(e => e.Key, e => (byte[])e.Value.Clone()));
        }

        /// <summary>The master's node list names the other units on the link ([0] when there are none).</summary>
        internal void SetNodeList(byte[] nodes)
        {
            lock (Sync)
            {
                Defaults[0x1805] = nodes;
                Settings[0x1805] = (byte[])nodes.Clone();
                StoredSettings[0x1805] = (byte[])nodes.Clone();
            }
        }

        /// <summary>
        /// [random id u16, sub, ...]: 0 indices, 1 entries, 2 set, 3 write table, 4 reset,
        /// 5 set defaults, 6 default indices, 7 default entries, 8 delayed set. A request with
        /// another unit's random id is not for this unit.
        /// </summary>
        private void HandleFlashTable(Link link, Frame f, PayloadReader r)
        {
            ushort randomId = r.U16();
            if (randomId != RandomId)
            {
                return;
            }
            byte sub = r.U8();
            var reply = new PayloadWriter().U16(RandomId).U8(sub);
            switch (sub)
            {
                case 0:
                case 6:
                    SortedDictionary<ushort, byte[]> table = sub == 0 ? Settings : Defaults;
                    reply.U16(table.Count);
                    foreach (ushort key in table.Keys)
                    {
                        reply.U16(key);
                    }
                    break;
                case 1:
                case 7:
                    SortedDictionary<ushort, byte[]> source = sub == 1 ? Settings : Defaults;
                    while (r.Remaining >= 2)
                    {
                        ushort key = r.U16();
                        byte[] value;
                        if (source.TryGetValue(key, out value))
                        {
                            reply.U16(key).U16(value.Length).Bytes(value);
                        }
                    }
                    reply.U16(0xFFFF).U16(0);
                    break;
                case 2:
                case 8:
                    byte delay = sub == 8 ? r.U8() : (byte)0;
                    List<KeyValuePair<ushort, byte[]>> records = ReadRecords(r, false);
                    byte newAddress = Address;
                    foreach (KeyValuePair<ushort, byte[]> record in records)
                    {
                        if (record.Key == 1)
                        {
                            newAddress = (byte)BitConverter.ToInt16(record.Value.Length >= 2 ? record.Value : Defaults[1], 0);
                        }
                    }
                    reply.U8(newAddress).U8(0);
                    Reply(link, f, Cmd.FLASH_TABLE, reply);
                    if (delay > 0)
                    {
                        After(delay * 1000, () => ApplySettings(records));
                    }
                    else
                    {
                        ApplySettings(records);
                    }
                    return;
                case 3:
                    StoredSettings = Copy(Settings);
                    AddDiagnostic(0x000301, new byte[0]);
                    Reply(link, f, Cmd.FLASH_TABLE, reply);
                    // The unit announces its rewritten table, as after every flash write.
                    Announce(Cmd.REPORT_EXISTENCE, new PayloadWriter().U8(2).U16(RandomId));
                    return;
                case 4:
                    Settings = Copy(Defaults);
                    StoredSettings = Copy(Defaults);
                    byte resetAddress = (byte)BitConverter.ToInt16(Defaults[1], 0);
                    reply.U8(resetAddress);
                    Reply(link, f, Cmd.FLASH_TABLE, reply);
                    Address = resetAddress;
                    return;
                case 5:
                    r.U8(); // number of keys, always 0
                    foreach (KeyValuePair<ushort, byte[]> record in ReadRecords(r, true))
                    {
                        Defaults[record.Key] = record.Value;
                    }
                    break;
                default:
                    return;
            }
            Reply(link, f, Cmd.FLASH_TABLE, reply);
        }

        /// <summary>Records (key u16, length u16, data) up to the 0xFFFF key; defaults are word aligned.</summary>
        private static List<KeyValuePair<ushort, byte[]>> ReadRecords(PayloadReader r, bool wordAligned)
        {
            var records = new List<KeyValuePair<ushort, byte[]>>();
            while (r.Remaining >= 2)
            {
                ushort key = r.U16();
                if (key == 0xFFFF)
                {
                    break;
                }
                ushort length = r.U16();
                records.Add(new KeyValuePair<ushort, byte[]>(key, r.Bytes(length)));
                if (wordAligned && length % 2 != 0)
                {
                    r.U8();
                }
            }
            return records;
        }

        /// <summary>A zero-length value restores the key's default; key 1 moves the unit to a new address.</summary>
        private void ApplySettings(List<KeyValuePair<ushort, byte[]>> records)
        {
            foreach (KeyValuePair<ushort, byte[]> record in records)
            {
                byte[] value = record.Value.Length == 0 && Defaults.ContainsKey(record.Key)
                    ? (byte[])Defaults[record.Key].Clone()
                    : record.Value;
                Settings[record.Key] = value;
                if (record.Key == 1 && value.Length >= 2)
                {
                    short address = BitConverter.ToInt16(value, 0);
                    if (address >= 1 && address <= 125)
                    {
                        Address = (byte)address;
                    }
                }
            }
        }
    }
}
