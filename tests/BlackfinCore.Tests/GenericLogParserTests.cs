using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using Xunit;

namespace BlackfinCore.Tests
{
    public class GenericLogParserTests
    {
        [Fact]
        public void ParseSplitsEntriesByTypeAndKeepsThePartialTail()
        {
            var log = new List<byte>();
            // MAC address entry: size 9 = size byte, type 0, timestamp 86400 (2000-01-02 UTC), 3 bytes.
            log.AddRange(new byte[] { 9, 0 });
            log.AddRange(BitConverter.GetBytes(86400u));
            log.AddRange(new byte[] { 0x11, 0x22, 0x33 });
            // Unknown type 9: size 5 = size byte, type byte, 3 bytes.
            log.AddRange(new byte[] { 5, 9, 0xA1, 0xA2, 0xA3 });
            // External Bluetooth entry of 200 bytes: two size bytes (0x81 0x48), type 1, timestamp, 193 bytes.
            log.AddRange(new byte[] { 0x81, 0x48, 1 });
            log.AddRange(BitConverter.GetBytes(90000u));
            log.AddRange(Enumerable.Range(0, 193).Select(i => (byte)i));
            // Start of an entry whose remaining bytes have not arrived.
            log.AddRange(new byte[] { 9, 0, 0x01 });

            ParseResults results = new GenericLogParser().Parse(log);

            Assert.Equal(3, results.Entries.Count);
            var mac = Assert.IsType<MacAddressLogEntry>(results.Entries[0]);
            Assert.Equal(new DateTime(2000, 1, 2, 0, 0, 0, DateTimeKind.Utc), mac.Timestamp);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, mac.MacAddressHash);
            var faulty = Assert.IsType<FaultyEntry>(results.Entries[1]);
            Assert.Equal(9, faulty.TypeId);
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0xA3 }, faulty.Bytes);
            var bluetooth = Assert.IsType<ExternalBluetoothEntry>(results.Entries[2]);
            Assert.Equal(new DateTime(2000, 1, 2, 1, 0, 0, DateTimeKind.Utc), bluetooth.Timestamp);
            Assert.Equal(Enumerable.Range(0, 193).Select(i => (byte)i), bluetooth.Data);
            Assert.Equal(new byte[] { 9, 0, 0x01 }, results.Unused);
        }
    }
}
