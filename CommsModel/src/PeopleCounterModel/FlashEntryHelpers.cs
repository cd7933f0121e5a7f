/*
 * Reads and writes typed values in the raw byte payloads of Blackfin flash entries, and also
 * finds, copies and clones those entries. Every typed getter and setter first looks up the entry's
 * KeyID in BlackfinFlashTable.blackfinIds to confirm its declared data type. It then reads or
 * writes the Data array little-endian through a BinaryReader or BinaryWriter over a MemoryStream.
 * KeySize records how many bytes of Data are meaningful: setters update it after writing, and list
 * getters divide it by the element size to know how many values to read. Numeric setters write
 * into the existing Data array, while setString replaces it with a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    /// <summary>
    /// Provides utility methods for working with BlackfinFlashEntries.
    /// </summary>

    internal static class FlashEntryHelpers
    {
        /// <summary>
        /// Scans entries in enumeration order and returns the first whose KeyID equals key, so with
        /// duplicate keys only the earliest is found. Returns null for an empty sequence or when no
        /// entry matches; only a null sequence throws.
        /// </summary>
        internal static BlackfinFlashEntry FindFlashEntry(IEnumerable<BlackfinFlashEntry> entries, ushort key)
        {
            if (entries == null)
                throw new ArgumentNullException("entries", "FlashEntryHelpers.FindFlashEntry entries can not be null");

            BlackfinFlashEntry returnVal = null;
            foreach (BlackfinFlashEntry checkEntry in entries)
                if (checkEntry.KeyID == key)
                {
                    returnVal = checkEntry;
                    break;
                }

            return returnVal;
        }

        /// <summary>
        /// Copies the payload of src into dst for the same key: KeySize is taken over and Data
        /// becomes a fresh array of the same length. The key check runs before anything is changed,
        /// so a mismatched pair leaves dst untouched. A null src.Data fails at the Length access,
        /// after all three checks have passed.
        /// </summary>
        internal static void CopyFlashEntryData(BlackfinFlashEntry dst, BlackfinFlashEntry src)
        {
            if (dst == null)
                throw new ArgumentNullException("dst", "FlashEntryHelpers.CopyFlashEntryData dst can not be null");
            if (src == null)
                throw new ArgumentNullException("src", "FlashEntryHelpers.CopyFlashEntryData src can not be null");
            if (dst.KeyID != src.KeyID)
                throw new InvalidOperationException("FlashEntryHelpers.CopyFlashEntryData keys must match");

            dst.KeySize = src.KeySize;
            // Allocating a new array rather than assigning src.Data keeps the two entries from
            // sharing one buffer. This matters because the numeric setters write in place into
            // Data, and a shared array would let a write to one entry show up in the other.
            dst.Data = new byte[src.Data.Length];
            src.Data.CopyTo(dst.Data, 0);

        }

        /// <summary>
        /// Builds a new entry carrying entry's KeyID, then lets CopyFlashEntryData fill in KeySize
        /// and a separate copy of Data. The KeyID must be set first, because CopyFlashEntryData
        /// refuses to copy between entries whose keys differ.
        /// </summary>
        internal static BlackfinFlashEntry CopyFlashEntry(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.CopyFlashEntry entry can not be null");

            BlackfinFlashEntry returnValue = new BlackfinFlashEntry();
            returnValue.KeyID = entry.KeyID;

            CopyFlashEntryData(returnValue, entry);

            return returnValue;
        }


        /// <summary>
        /// Check to see if the flashentry is the expected type
        /// </summary>
        /// <exception cref="ArgumentNullException">Throws ArgumentNullException if entry parameter is null</exception>
        /// <exception cref="InvalidOperationException">Throws InvalidOperationException if the entry is not in the blackfin table</exception>
        /// <param name="entry">entry to checkt the type on</param>
        /// <param name="dataType">type to check for</param>
        /// <returns>true if the entry matches the given type, false if not</returns>

        private static bool isEntryCorrectType(BlackfinFlashEntry entry, Flash_Data_Types dataType)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.isEntryCorrectType entry can not be null");

            // The first table row whose identify equals KeyID decides the answer; later rows with
            // the same id are never looked at. Unlike GetDataType, an id missing from the table is
            // an error here. So every typed getter and setter throws InvalidOperationException for
            // an unknown key before touching Data.
            foreach (BlackfinIds id in BlackfinFlashTable.blackfinIds)
            {
                if (id.identify == entry.KeyID)
                {
                    if (id.dataType == dataType)
                        return true;
                    else
                        return false;
                }
            }
            throw new InvalidOperationException("FlashEntryHelpers.isEntryCorrectType entry does not exist in table");
        }

        #region GetValue methods
        /// <summary>
        /// Decodes the whole payload into boxed values according to the type registered for the
        /// key, reading KeySize bytes' worth of elements. Example: a SHORT entry with KeySize 6 and
        /// Data 01 00 02 00 03 00 yields 1, 2 and 3 as Int16. With KeySize 7 the division still
        /// gives 3 elements and the odd byte is ignored. Any failure while reading, such as Data
        /// shorter than KeySize or a null Data, is caught and returns an empty list.
        /// </summary>
        internal static IList<object> getValues(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("BlackfinFlashTable GetValue entry null");
            }
            IList<object> returnList = new List<object>();

            int i = 0;
            // GetDataType does not throw for a key missing from the table; it returns the enum's
            // default value. Such an entry is then decoded by whichever case matches that value,
            // or by none, which gives an empty list.
            Flash_Data_Types type = GetDataType(entry);
            try
            {
                // The MemoryStream constructor sits inside the try, so a null Data throws here and
                // ends in the catch below.
                using (MemoryStream ms = new MemoryStream(entry.Data))
                using (BinaryReader br = new BinaryReader(ms))
                    switch (type)
                    {
                        case Flash_Data_Types.FLOAT:
                            // FLOAT elements are four bytes each and are read as Single; for
                            // example, KeySize 8 gives two values.
                            for (i = 0; i < entry.KeySize / sizeof(float); i++)
                            {
                                returnList.Add(br.ReadSingle());
                            }
                            break;
                        case Flash_Data_Types.LONG:
                            // LONG entries are read as 4-byte Int32 values, the same layout that
                            // setLong and getLongList use.
                            for (i = 0; i < entry.KeySize / sizeof(int); i++)
                            {
                                returnList.Add(br.ReadInt32());
                            }
                            break;
                        case Flash_Data_Types.SHORT:
                            for (i = 0; i < entry.KeySize / sizeof(short); i++)
                            {
                                returnList.Add(br.ReadInt16());
                            }
                            break;
                        case Flash_Data_Types.STRING:
                            UTF8Encoding utf8 = new UTF8Encoding();
                            // Decodes exactly KeySize bytes as UTF-8 and keeps any trailing NUL
                            // characters, unlike getString, which trims them. A KeySize larger
                            // than Data makes GetString throw, so the list comes back empty.
                            returnList.Add(utf8.GetString(entry.Data, 0, entry.KeySize));
                            break;
                        // CHAR and BYTE entries both yield one Byte per payload byte, so KeySize
                        // bytes give KeySize values.
                        case Flash_Data_Types.CHAR:
                            for (i = 0; i < entry.KeySize; i++)
                            {
                                returnList.Add(br.ReadByte());
                            }
                            break;
                        case Flash_Data_Types.BYTE:
                            for (i = 0; i < entry.KeySize; i++)
                            {
                                returnList.Add(br.ReadByte());
                            }
                            break;
                    }
            }
            catch (Exception)
            {
                // Clearing discards any elements already read, so callers get either every value
                // or none.
                returnList.Clear();
            }

            return returnList;
        }

        /// <summary>
        /// Gets the string associated with the flash id.
        /// </summary>
        /// <param name="entry"> The entry that holds this string</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NullReferenceException"></exception> 
        /// <exception cref="InvalidOperationException"></exception> 

        internal static string getString(BlackfinFlashEntry entry)
        {
            // The checks run in this order, so a null Data is reported before the type lookup. An
            // unknown key throws InvalidOperationException from isEntryCorrectType. The same order
            // is used by every typed getter and setter below.
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getString Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getString entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.STRING) == false)
                throw new InvalidOperationException("FlashEntryHelper.getString entry is not of type string");


            try
            {
                // Decodes only the first KeySize bytes, then strips trailing NULs so a value
                // written by setString comes back without its terminator. Example: Data 61 62 63
                // 00 with KeySize 4 decodes to "abc\0" and returns "abc". If KeySize exceeds
                // Data.Length the decoding throws, and the exception propagates to the caller.
                string value = Encoding.UTF8.GetString(entry.Data, 0, entry.KeySize);
                if (value == null)
                    throw new InvalidOperationException("FlashEntryHelpers.getString entry does not contain a string");
                return value.TrimEnd('\0');
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Encodes value as UTF-8, appends one zero byte, replaces Data with that new array and
        /// sets KeySize to its length. Example: "abc" becomes 61 62 63 00 with KeySize 4, and an
        /// empty string becomes a single 00 with KeySize 1. Because a fresh array is assigned, the
        /// string may be longer than the old payload, unlike with the numeric setters. The ushort
        /// cast keeps only the low 16 bits, so a length past 65535 wraps.
        /// </summary>
        internal static void setString(BlackfinFlashEntry entry, string value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setString Entry can not be null");
            if (value == null)
                throw new ArgumentNullException("value", "FlashEntryHelpers.setString value can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.STRING) == false)
                throw new InvalidOperationException("FlashEntryHelper.setString entry is not of type string");

            try
            {
                List<byte> bytes = new List<byte>();
                bytes.AddRange(Encoding.UTF8.GetBytes(value));
                // This terminating zero is what getString trims off again on read.
                bytes.Add((byte) '\0');
                entry.Data = bytes.ToArray();
                entry.KeySize = (ushort)entry.Data.Length;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads only the first two bytes of Data as a little-endian Int16, whatever KeySize says;
        /// for example, 34 12 gives 4660. Data shorter than two bytes makes ReadInt16 throw
        /// EndOfStreamException, which propagates to the caller.
        /// </summary>
        internal static short getShort(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getShort Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getShort entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.getShort entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadInt16();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Reads KeySize / 2 little-endian Int16 values from the start of Data; for example,
        /// KeySize 4 with Data 01 00 FF FF gives 1 and -1. If Data holds fewer bytes than KeySize,
        /// the reader throws EndOfStreamException instead of returning a shorter list.
        /// </summary>
        internal static List<short> getShortList(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getShortList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getShortList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.getShortList entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    List<short> returnVal = new List<short>();
                    for (int i = 0; i < entry.KeySize / sizeof(short); i++)
                        returnVal.Add(br.ReadInt16());
                    return returnVal;
                }
                catch (Exception)
                {
                    throw;
                }
        }
        /// <summary>
        /// Uses the same scheme for LONG entries with four-byte Int32 elements. KeySize 12 yields
        /// three values, and a KeySize that is not a multiple of four drops the leftover bytes.
        /// </summary>
        internal static List<int> getLongList(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getLongList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getLongList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.getLongList entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    List<int> returnVal = new List<int>();
                    for (int i = 0; i < entry.KeySize / sizeof(int); i++)
                        returnVal.Add(br.ReadInt32());
                    return returnVal;
                }
                catch (Exception)
                {
                    throw;
                }
        }


        /// <summary>
        /// Accepts SHORT entries, as getUShort does, and reads the same two-byte elements as
        /// unsigned. The bytes FF FF, which getShortList returns as -1, come back here as 65535.
        /// </summary>
        internal static List<ushort> getUShortList(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getUShortList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getUShortList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.getUShortList entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    List<ushort> returnVal = new List<ushort>();
                    for (int i = 0; i < entry.KeySize / sizeof(ushort); i++)
                        returnVal.Add(br.ReadUInt16());
                    return returnVal;
                }
                catch (Exception)
                {
                    throw;
                }
        }
        /// <summary>
        /// Reads one element per payload byte, so the list length equals KeySize when Data is at
        /// least that long.
        /// </summary>
        internal static List<byte> getByteList(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getByteList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getByteList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.BYTE) == false)
                throw new InvalidOperationException("FlashEntryHelper.getByteList entry is not of type byte");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    List<byte> returnVal = new List<byte>();
                    for (int i = 0; i < entry.KeySize / sizeof(byte); i++)
                        returnVal.Add(br.ReadByte());
                    return returnVal;
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes value little-endian into the first two bytes of the existing Data array and sets
        /// KeySize to 2. The MemoryStream wraps Data at a fixed size, so the array is not resized
        /// and bytes past the second keep their old contents. A Data array shorter than two bytes
        /// makes the write throw NotSupportedException before KeySize changes.
        /// </summary>
        internal static void setShort(BlackfinFlashEntry entry, short value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setShort Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setShort entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setShort entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    // KeySize is set only after the write has succeeded, so a failed write leaves
                    // the old size in place.
                    entry.KeySize = sizeof(short);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes the values in order from the start of Data and sets KeySize to 2 × Count; for
        /// example, three values take six bytes and KeySize 6. Data must already be at least that
        /// long, because the fixed-size stream cannot grow. If it is shorter, the write throws
        /// partway, the values already written stay in the array, and KeySize keeps its old value.
        /// A null list throws at the foreach before anything is written.
        /// </summary>
        internal static void setShortList(BlackfinFlashEntry entry, IList<short> value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setShortList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setShortList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setShortList entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    foreach (short number in value)
                        bw.Write(number);
                    entry.KeySize = (ushort) ( sizeof(short) * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
        }
        
        /// <summary>
        /// Reads the same two bytes as getShort, but as unsigned: 00 80 gives 32768 here and -32768
        /// from getShort.
        /// </summary>
        internal static ushort getUShort(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getUShort Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getUShort entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.getUShort entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadUInt16();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes the two bytes of value into the existing Data and sets KeySize to 2, under the
        /// same fixed-size rule as setShort.
        /// </summary>
        internal static void setUShort(BlackfinFlashEntry entry, ushort value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setUShort Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setUShort entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setUShort entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    entry.KeySize = sizeof(ushort);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Unsigned counterpart of setShortList. KeySize becomes 2 × Count, and because of the
        /// ushort cast a count above 32767 wraps instead of failing.
        /// </summary>
        internal static void setUShortList(BlackfinFlashEntry entry, IList<ushort> value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setUShortList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setUShortList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.SHORT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setUShortList entry is not of type short");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    foreach (ushort number in value)
                        bw.Write(number);
                    entry.KeySize = (ushort)(sizeof(ushort) * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// LONG payloads are four bytes wide, and this reads the first four as a little-endian
        /// Int32, ignoring KeySize; for example, 01 00 00 00 gives 1.
        /// </summary>
        internal static int getLong(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getLong Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getLong entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.getLong entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadInt32();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Reads the same four bytes as getLong, but unsigned, so FF FF FF FF gives 4294967295
        /// instead of -1.
        /// </summary>
        internal static uint getULong(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getULong Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getULong entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.getULong entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadUInt32();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes four bytes into the existing Data and sets KeySize to 4. A Data array shorter
        /// than four bytes cannot be extended, so the write throws and KeySize stays as it was.
        /// </summary>
        internal static void setULong(BlackfinFlashEntry entry, uint value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setULong Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setULong entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.setULong entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    entry.KeySize = sizeof(uint);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Signed counterpart of setULong, with the same four-byte layout and KeySize 4.
        /// </summary>
        internal static void setLong(BlackfinFlashEntry entry, int value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setLong Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setLong entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.setLong entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    entry.KeySize = sizeof(int);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes each Int32 in order and sets KeySize to 4 × Count, so two values occupy eight
        /// bytes. The existing Data array must be long enough to hold them all.
        /// </summary>
        internal static void setLongList(BlackfinFlashEntry entry, IList<int> value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setLongList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setLongList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.LONG) == false)
                throw new InvalidOperationException("FlashEntryHelper.setLongList entry is not of type long");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    foreach (int number in value)
                        bw.Write(number);
                    entry.KeySize = (ushort) (sizeof(int) * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
        }
        
        /// <summary>
        /// Writes one byte per element and sets KeySize equal to Count. The bytes are copied into
        /// the existing Data array from index 0, and any later bytes keep their old contents.
        /// </summary>
        internal static void setByteList(BlackfinFlashEntry entry, IList<byte> value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setByteList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setByteList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.BYTE) == false)
                throw new InvalidOperationException("FlashEntryHelper.setByteList entry is not of type byte");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    foreach (byte b in value)
                        bw.Write(b);
                    entry.KeySize = (ushort)(value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
        }
        /// <summary>
        /// Returns Data[0] through the reader; an empty Data array throws EndOfStreamException.
        /// </summary>
        internal static byte getByte(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getByte Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getByte entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.BYTE) == false)
                throw new InvalidOperationException("FlashEntryHelper.getByte entry is not of type byte");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadByte();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Overwrites only the first byte of Data and sets KeySize to 1. A longer array keeps its
        /// remaining bytes, but getByteList will then read just one.
        /// </summary>
        internal static void setByte(BlackfinFlashEntry entry, byte value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setByte Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setByte entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.BYTE) == false)
                throw new InvalidOperationException("FlashEntryHelper.setByte entry is not of type byte");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    entry.KeySize = sizeof(byte);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian IEEE 754 single-precision value; for
        /// example, 00 00 80 3F gives 1.0.
        /// </summary>
        internal static float getFloat(BlackfinFlashEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.getFloat Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.getFloat entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.FLOAT) == false)
                throw new InvalidOperationException("FlashEntryHelper.getFloat entry is not of type float");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryReader br = new BinaryReader(ms))
                try
                {
                    return br.ReadSingle();
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes the four bytes of value in place and sets KeySize to 4, with the same
        /// fixed-length Data rule as the other numeric setters.
        /// </summary>
        internal static void setFloat(BlackfinFlashEntry entry, float value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setFloat Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setFloat entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.FLOAT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setFloat entry is not of type float");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    bw.Write(value);
                    entry.KeySize = sizeof(float);
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Writes the floats in order and sets KeySize to 4 × Count. Calling getValues on the
        /// result returns the same floats as boxed Single values.
        /// </summary>
        internal static void setFloatList(BlackfinFlashEntry entry, IList<float> value)
        {
            if (entry == null)
                throw new ArgumentNullException("entry", "FlashEntryHelpers.setFloatList Entry can not be null");
            if (entry.Data == null)
                throw new NullReferenceException("FlashEntryHelpers.setFloatList entry.Data can not be null");
            if (isEntryCorrectType(entry, Flash_Data_Types.FLOAT) == false)
                throw new InvalidOperationException("FlashEntryHelper.setFloatList entry is not of type float");


            using (MemoryStream ms = new MemoryStream(entry.Data))
            using (BinaryWriter bw = new BinaryWriter(ms))
                try
                {
                    foreach (float number in value)
                        bw.Write(number);
                    entry.KeySize = (ushort)(sizeof(float) * value.Count);
                }
                catch (Exception)
                {
                    throw;
                }
        }
        #endregion


        /// <summary>
        /// Returns the data type of the first table row whose identify equals KeyID. A key that is
        /// not in the table yields default(Flash_Data_Types), the enum's zero value, rather than an
        /// exception. This is why getValues falls back to that type, or to an empty list, for
        /// unknown keys instead of throwing.
        /// </summary>
        private static Flash_Data_Types GetDataType(BlackfinFlashEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("BlackfinFlashTable GetDataType entry null");
            }
            foreach (BlackfinIds id in BlackfinFlashTable.blackfinIds)
            {
                if (id.identify == entry.KeyID)
                {
                    return id.dataType;
                }
            }
            return default(Flash_Data_Types);
        }
    }
}
