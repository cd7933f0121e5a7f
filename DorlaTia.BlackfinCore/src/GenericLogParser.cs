/*
 * Splits a byte log into typed entries. Parse works on a copy of the input and keeps peeking a
 * variable-length size; while at least that many bytes remain, PopPacket removes the size, a
 * one-byte type id and the body, choosing a reader by type id through a lookup table. Every reader
 * consumes bytes from the front of the same working list, so the order of the pops matters. Bytes
 * of an incomplete trailing packet are returned in ParseResults.Unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PritaraTime;

namespace DorlaTia.BlackfinCore
{
    public class GenericLogParser
    {
        private const int InitialHeaderSize = 6;

        public ParseResults Parse(List<byte> data)
        {
            // Copying keeps the caller's list intact, since every Pop helper removes bytes from
            // the front of the list it is given.
            var workingData = new List<byte>(data);
            var outputList = new LogEntryList();

            while (DataContainsPacket(workingData))
            {
                outputList.Add(PopPacket(workingData));
            }

            return new ParseResults
                       {
                           Entries = outputList, 
                           Unused = workingData
                       };
        }

        /// <summary>
        /// The packet size counts the whole packet, so the body is size minus the header; e.g. size
        /// 10 has one size byte and a header of 6 (size byte, type byte, four-byte timestamp),
        /// leaving a 4-byte hash.
        /// </summary>
        private static GenericLogEntry PopMacAddressPacket(int size, List<byte> data)
        {
            return new MacAddressLogEntry
                       {
                           Timestamp = PopTimestamp(data),
                           MacAddressHash = PopData(data, size - CalculateHeaderSize(size))
                       };
        }

        private static GenericLogEntry PopBluetoothExternalPacket(int size, List<byte> data)
        {
            return new ExternalBluetoothEntry
            {
                Timestamp = PopTimestamp(data),
                Data = PopData(data, size - CalculateHeaderSize(size))
            };
        }

        private static GenericLogEntry PopFaultyPacket(int size, int typeId, List<byte> data)
        {
            var entry = new FaultyEntry
            {
                Size = size,
                TypeId = typeId
            };

            // The size and type bytes are already read, so the rest of the entry is what remains
            // of the size. The last packet is cut short to the bytes that remain, so a bad size
            // cannot make the read run past the end.
            var bytesAvailable = size - 1 - new GenericLogSizeReader().CalculateNumberOfSizeBytes(size);
            if ( data.Count < bytesAvailable )
                bytesAvailable = data.Count;

            entry.Bytes = PopData(data, bytesAvailable);
            return entry;
        }

        private static DateTime PopTimestamp(List<byte> data)
        {
            return PritaraTimeConversion.PritaraTimeToDateTime(PopUInt32(data));
        }

        private static uint PopUInt32(List<byte> data)
        {
            const int sizeOfInt = sizeof(uint);
            // BitConverter reads the four bytes in the platform's byte order; with fewer than four
            // bytes left it throws before anything is removed.
            var next4Bytes = data.Take(sizeOfInt).ToArray();
            var value = BitConverter.ToUInt32(next4Bytes, 0);
            data.RemoveRange(0, sizeOfInt);
            return value;
        }

        private static List<byte> PopData(List<byte> data, int size)
        {
            var result = data.Take(size).ToList();
            // RemoveRange throws when size exceeds the bytes left, so callers must pass a size
            // that fits.
            data.RemoveRange(0, size);
            return result;
        }

        private static int CalculateHeaderSize(int packetSize)
        {
			var sizeReader = new GenericLogSizeReader ();
			// Five covers the type byte and the four-byte timestamp; the rest is the length of the
			// size field itself.
			return 5 + sizeReader.CalculateNumberOfSizeBytes ( packetSize );
        }

        private bool DataContainsPacket(List<byte> data)
        {
            var sizeReader = new GenericLogSizeReader();
            var size = sizeReader.PeekSize(data);
            // PeekSize yields 0 for missing bytes, so an empty list is caught by the Count check;
            // a size larger than what is buffered leaves the packet for a later call.
            return data.Count > 0
                && data.Count >= size;
        }

        private GenericLogEntry PopPacket(List<byte> data)
        {
            var sizeReader = new GenericLogSizeReader();
            var size = (int) sizeReader.PopSize(data);
            var typeId = PopTypeId(data);

            return SafePacketLookup(typeId, size, data);
        }

        private int PopTypeId(List<byte> data)
        {
            var typeId = data[0];
            data.RemoveAt(0);
            return typeId;
        }

        private readonly Func<int, List<byte>, GenericLogEntry>[] packetLookupTable = new Func<int, List<byte>, GenericLogEntry>[]
        {
            PopMacAddressPacket,
            PopBluetoothExternalPacket
        };

        private GenericLogEntry SafePacketLookup(int typeId, int size, List<byte> data)
        {
            // Only type ids 0 and 1 have readers; any other id goes to PopFaultyPacket, which
            // keeps the raw body.
            if (typeId + 1 <= packetLookupTable.Count())
            {
                return packetLookupTable[typeId](size, data);
            }

            return PopFaultyPacket(size, typeId, data);
        }
    }

    public class GenericLogSizeReader
    {
        public uint PeekSize(List<byte> data)
        {
            // Reading through a lazily skipped enumerable leaves the list unchanged; past the end
            // it supplies 0.
            IEnumerable<byte> rest = data;
            return PopSize(() =>
                               {
                                   if (rest.Count() == 0)
                                       return 0;
                                   
                                   var output = rest.First();
                                   rest = rest.Skip(1);
                                   return output;
                               });
        }

        public uint PopSize(List<byte> data)
        {
            return PopSize(() =>
                               {
                                   byte next = data[0];
                                   data.RemoveAt(0);
                                   return next;
                               });
        }

        /// <summary>
        /// Each byte with its high bit set contributes its low seven bits ahead of the next byte;
        /// e.g. 0x81 then 0x48 gives (1 &lt;&lt; 7) | 0x48 = 200.
        /// </summary>
        public uint PopSize(Func<byte> popByte)
        {
            var size = popByte();

            if (AdditionalBytesRequired(size))
                return ((size & 0x7Fu) << 7) /* 7F = 0000 0000 0111 1111 */
                       | PopSize(popByte);
            else
                return size;
        }

        public int CalculateNumberOfSizeBytes(int packetSize)
        {
            // Counts seven-bit groups: 127 needs 1 byte, and 200 needs 2 because 200 >> 7 = 1.
            if (packetSize > 127)
                return 1 + CalculateNumberOfSizeBytes(packetSize >> 7);
            else
                return 1;
        }

        private static bool AdditionalBytesRequired(byte size)
        {
            return (size & 0x80) == 0x80; /* 80 = 1000 0000 */
        }
    }
}
