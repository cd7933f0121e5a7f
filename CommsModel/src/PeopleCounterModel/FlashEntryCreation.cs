/*
 * Builds BlackfinFlashEntry objects from typed values or from comma-separated text. Each entry
 * holds a key ID, a byte size and a data buffer. The array builders for short, ushort, Int32, byte
 * and float follow one path: check the input, set KeySize from the value count and the element
 * width, allocate Data, copy the first numValues elements into a fresh array and pass it to the
 * matching FlashEntryHelpers setter. Single-value and whole-array overloads delegate to these
 * builders. The FromString methods validate text with a regex, parse it and then call the
 * builders. CreateFlashEntryFromString looks up a key's data type in
 * BlackfinFlashTable.blackfinIds and dispatches on that type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DorlaTia.BlackfinCore;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// Holds no state, and each method returns a newly built entry, so the methods can be called in
    /// any order.
    /// </summary>
    static internal class FlashEntryCreation
    {
        /// <summary>
        /// Builds one placeholder entry per key, in enumeration order, with KeySize 0 and a
        /// one-element Data array. An empty sequence yields an empty list, and duplicate keys are
        /// not filtered, so they produce duplicate entries.
        /// </summary>
        static internal IEnumerable<BlackfinFlashEntry> CreateDefaultEntries(IEnumerable<ushort> keys)
        {
            List<BlackfinFlashEntry> entries = new List<BlackfinFlashEntry>();

            foreach(ushort key in keys)
            {
                BlackfinFlashEntry flashEntry = new BlackfinFlashEntry();
                flashEntry.KeyID = key;
                flashEntry.KeySize = 0;
                flashEntry.Data = new byte[1];

                entries.Add(flashEntry);
            }
            return entries;
        }

        static internal BlackfinFlashEntry CreateShortArrayFlashEntry(ushort key, short[] data)
        {
            // Converts every element of data by passing data.Length as the count.
            return CreateShortArrayFlashEntry(key, data, data.Length);
        }

        /// <summary>
        /// Stores only the first numValues elements. If numValues exceeds data.Length, an
        /// InvalidOperationException is thrown before anything is allocated.
        /// </summary>
        static internal BlackfinFlashEntry CreateShortArrayFlashEntry(ushort key, short[] data, int numValues)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateShortArrayFlashEntry data can not be null");
            }

            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateShortArrayFlashEntry numValues greater than data available");
            }

            // KeySize is a byte count at two bytes per short, so three values give KeySize 6. Data
            // is sized to KeySize before the helper runs.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)(numValues * sizeof(short)) };
            flashEntry.Data = new byte[flashEntry.KeySize];

            short[] tempData = new short[numValues];
            // Buffer.BlockCopy counts bytes, not elements, hence numValues * sizeof(short). The
            // copy into an array of exactly numValues elements trims extra values: a 10-element
            // array with numValues 4 passes only 4 values on, and the caller's array is left
            // unchanged.
            Buffer.BlockCopy(data, 0, tempData, 0, numValues * sizeof(short));
            // The helper receives the entry with KeyID, KeySize and a Data buffer of KeySize bytes
            // already set.
            FlashEntryHelpers.setShortList(flashEntry, tempData);

            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateShortFlashEntry(ushort key, short data)
        {
            // Wraps the single value in a one-element array, which gives KeySize 2.
            return CreateShortArrayFlashEntry(key, new short[] { data }, 1);
        }

        static internal BlackfinFlashEntry CreateUShortArrayFlashEntry(ushort key, ushort[] data)
        {
            return CreateUShortArrayFlashEntry(key, data, data.Length);
        }

        static internal BlackfinFlashEntry CreateUShortArrayFlashEntry(ushort key, ushort[] data, int numValues)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateShortArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateShortArrayFlashEntry numValues greater than data available");
            }

            // Two bytes per ushort, so five values give KeySize 10 and a 10-byte Data buffer.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)(numValues * sizeof(ushort)) };
            flashEntry.Data = new byte[flashEntry.KeySize];

            ushort[] tempData = new ushort[numValues];
            // Byte-count copy, as in the short version: numValues * 2 bytes, which is exactly
            // numValues ushort elements.
            Buffer.BlockCopy(data, 0, tempData, 0, numValues * sizeof(ushort));
            FlashEntryHelpers.setUShortList(flashEntry, tempData);
            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateUShortFlashEntry(ushort key, ushort data)
        {
            // One ushort gives KeySize 2.
            return CreateUShortArrayFlashEntry(key, new ushort[] { data }, 1);
        }

        static internal BlackfinFlashEntry CreateLongArrayFlashEntry(ushort key, Int32[] data)
        {
            return CreateLongArrayFlashEntry(key, data, data.Length);
        }

        static internal BlackfinFlashEntry CreateLongArrayFlashEntry(ushort key, Int32[] data, int numValues)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateLongArrayFlashEntry data can not be null");
            }
            if (numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateLongArrayFlashEntry numValues can not be greater than data length");
            }

            // Int32 values take four bytes each, so three values give KeySize 12 and a 12-byte
            // Data buffer.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)(numValues * sizeof(Int32)) };
            flashEntry.Data = new byte[flashEntry.KeySize];

            Int32[] tempData = new Int32[numValues];
            // Copies numValues * 4 bytes, which is exactly the first numValues Int32 elements.
            Buffer.BlockCopy(data, 0, tempData, 0, numValues * sizeof(Int32));
            FlashEntryHelpers.setLongList(flashEntry, tempData);

            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateLongFlashEntry(ushort key, Int32 data)
        {
            // One Int32 gives KeySize 4.
            return CreateLongArrayFlashEntry(key, new Int32[] { data }, 1);
        }

        static internal BlackfinFlashEntry CreateByteArrayFlashEntry(ushort key, byte[] data)
        {
            return CreateByteArrayFlashEntry(key, data, data.Length);
        }

        static internal BlackfinFlashEntry CreateByteArrayFlashEntry(ushort key, byte[] data, int numValues)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateByteArrayFlashEntry data can not be null");
            }

            if(numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateByteArrayFlashEntry numValues can not be greater than data length");
            }
            // Each byte value takes one byte of storage, so four values give KeySize 4.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)(byte)(numValues) };
            flashEntry.Data = new byte[flashEntry.KeySize];

            byte[] tempData = new byte[numValues];
            // For byte arrays the BlockCopy length equals numValues because the elements are
            // already bytes.
            Buffer.BlockCopy(data, 0, tempData, 0, numValues);
            FlashEntryHelpers.setByteList(flashEntry, tempData);
            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateByteFlashEntry(ushort key, byte data)
        {
            return CreateByteArrayFlashEntry(key, new byte[]{data}, 1);
        }

        static internal BlackfinFlashEntry CreateFloatArrayFlashEntry(ushort key, float[] data)
        {
            return CreateFloatArrayFlashEntry(key, data, data.Length);
        }

        static internal BlackfinFlashEntry CreateFloatArrayFlashEntry(ushort key, float[] data, int numValues)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateFloatArrayFlashEntry data can not be null");
            }
            if(numValues > data.Length)
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateFloatArrayFlashEntry numValues can not be greater than data.Length");
            }

            // Four bytes per float, so two values give KeySize 8.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key, KeySize = (ushort)(byte)(numValues * sizeof(float)) };
            flashEntry.Data = new byte[flashEntry.KeySize];

            float[] tempData = new float[numValues];
            // Copies numValues * 4 bytes, which is the first numValues floats.
            Buffer.BlockCopy(data, 0, tempData, 0, numValues * sizeof(float));
            FlashEntryHelpers.setFloatList(flashEntry, tempData);

            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateFloatFlashEntry(ushort key, float data)
        {
            return CreateFloatArrayFlashEntry(key, new float[] { data }, 1);
        }

        static internal BlackfinFlashEntry CreateStringFlashEntry(ushort key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateStringFlashEntry data can not be null");
            }

            // Unlike the numeric builders, only KeyID is assigned here. KeySize and Data are not
            // set before the entry is passed to FlashEntryHelpers.setString. An empty string
            // passes the null check and goes through as well.
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry { KeyID = key };

            FlashEntryHelpers.setString(flashEntry, data);
            return flashEntry;
        }

        static internal BlackfinFlashEntry CreateShortFlashEntryFromString(ushort key, string data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateShortFlashEntryFromString data can not be null");
            }             
            // Accepts one or more optionally negative integers separated by single commas. For
            // example, "12,-3,40" passes, while "", "12," and "12, 3" are rejected. The pattern
            // checks only the shape, so "40000" passes here and then makes Int16.Parse throw an
            // OverflowException.
            if(!Regex.IsMatch(data, @"^(?:-?\d+,)*-?\d+$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateShortFlashEntryFromString data does not match correct format");
            }

            // After validation, Split yields exactly one non-empty numeric string per value.
            string[] values = data.Split(',');
            short[] returnValue = new short[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                returnValue[i] = Int16.Parse(values[i]);
            }

            // The parsed array goes to the whole-array builder, so KeySize is two bytes per parsed
            // value.
            return CreateShortArrayFlashEntry(key, returnValue);
        }

        static internal BlackfinFlashEntry CreateLongFlashEntryFromString(ushort key, string data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateLongFlashEntryFromString data can not be null");
            }
            // Same shape rule as the short parser. A value outside the Int32 range, such as
            // "3000000000", passes the pattern but fails in Int32.Parse with an OverflowException.
            if (!Regex.IsMatch(data, @"^(?:-?\d+,)*-?\d+$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateLongFlashEntryFromString data does not match correct format");
            }

            string[] values = data.Split(',');

            Int32[] returnValue = new Int32[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                returnValue[i] = Int32.Parse(values[i]);
            }

            return CreateLongArrayFlashEntry(key, returnValue);
        }

        static internal BlackfinFlashEntry CreateByteFlashEntryFromString(ushort key, string data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateByteFlashEntryFromString data can not be null");
            }
            // The byte pattern allows no minus sign, so "-1" is rejected here. "300" matches the
            // pattern but then makes Byte.Parse throw an OverflowException.
            if(!Regex.IsMatch(data, @"^(?:\d+,)*\d+$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateByteFlashEntryFromString data does not match correct format");
            }

            string[] values = data.Split(',');
            byte[] returnValue = new byte[values.Length];

            for(int i = 0; i < values.Length; i++)
            {
                returnValue[i] = Byte.Parse(values[i]);
            }

            return CreateByteArrayFlashEntry(key, returnValue);
        }

        static internal BlackfinFlashEntry CreateFloatFlashEntryFromString(ushort key, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "FlashEntryCreation.CreateFloatFlashEntryFromString data can not be null");
            }
            // \x2E is a literal period. Each value is unsigned digits with an optional fractional
            // part. "1.5,20" passes, while "-1.5", ".5" and "1." are rejected.
            if (!Regex.IsMatch(data, @"^(?:\d+(?:\x2E?\d+)?,)*\d+(?:\x2E?\d+)?$"))
            {
                throw new InvalidOperationException("FlashEntryCreation.CreateFloatFlashEntryFromString data does not match correct format");
            }

            string[] values = data.Split(',');
            float[] returnValue = new float[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                // float.Parse uses the invariant culture, so a value like "1.5" that passed the
                // pattern reads the same whatever the current culture's decimal separator is.
                returnValue[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
            }

            // Two parsed values give KeySize 8 through the float array builder.
            return CreateFloatArrayFlashEntry(key, returnValue);
        }

        static internal BlackfinFlashEntry CreateFlashEntryFromString(ushort key, string data)
        {            
            Flash_Data_Types typeValue = default(Flash_Data_Types);
            // Scans the whole table without stopping, so if a key appeared more than once, the
            // last match's dataType would win.
            foreach(BlackfinIds blackfinId in BlackfinFlashTable.blackfinIds)
            {
                if(blackfinId.identify == key)
                {
                    typeValue = blackfinId.dataType;
                }
            }

            // The default enum value serves as the "not found" marker, so a key absent from the
            // table throws an InvalidOperationException before data is examined.
            if(typeValue == default(Flash_Data_Types))
            {
                throw new InvalidOperationException("Flash key does not exist");
            }

            BlackfinFlashEntry flashEntry = null;

            // Null or empty text for a non-string type yields an entry with KeySize 0 and Data
            // null, instead of reaching the parsers, whose patterns reject empty input.
            // String-typed keys continue: an empty string is stored through
            // CreateStringFlashEntry, and a null one throws an ArgumentNullException there.
            if(String.IsNullOrEmpty(data) && typeValue != Flash_Data_Types.STRING)
            {
                flashEntry = new BlackfinFlashEntry();
                flashEntry.KeyID = key;
                flashEntry.KeySize = 0;
                flashEntry.Data = null;
            }
            else
            {
                // Each numeric branch goes through its FromString parser, which throws an
                // InvalidOperationException on malformed text before any entry is built.
                switch (typeValue)
                {
                    case Flash_Data_Types.SHORT:
                        flashEntry = CreateShortFlashEntryFromString(key, data);
                        break;

                    case Flash_Data_Types.LONG:
                        flashEntry = CreateLongFlashEntryFromString(key, data);
                        break;

                    case Flash_Data_Types.FLOAT:
                        flashEntry = CreateFloatFlashEntryFromString(key, data);
                        break;

                    case Flash_Data_Types.STRING:
                        flashEntry = CreateStringFlashEntry(key, data);
                        break;

                    case Flash_Data_Types.BYTE:
                        flashEntry = CreateByteFlashEntryFromString(key, data);
                        break;

                    // Any data type without a branch above throws. There is no text parser for
                    // ushort values in this dispatch, although a ushort array builder exists.
                    default:
                        throw new InvalidOperationException("Input type not currently supported");
                }
            }
            return flashEntry;
        }
    }
}
