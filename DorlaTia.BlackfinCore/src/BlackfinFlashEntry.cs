/*
 * Holds one flash key record (a 16-bit key ID, a declared size and a raw byte payload) and
 * converts the payload to and from a NUL-terminated UTF-8 string, a 16-bit or 32-bit integer, or a
 * list of 16-bit integers. Each property setter raises PropertyChanged. The DataFrom helpers go
 * through the Data and KeySize setters, so each raises two notifications. The DataAs readers turn
 * any read failure into InvalidOperationException, and AreEntriesTheSame compares the record with
 * a raw key, size and byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorlaTia.BlackfinCore
{
    class BlackfinFlashEntry : System.ComponentModel.INotifyPropertyChanged
    {
        private UInt16 m_keyID;
        private UInt16 m_keySize;
        private byte[] m_data;

        public bool updated = false;

        #region Properties
        public UInt16 KeyID
        {
            get { return m_keyID; }
            set
            {
                m_keyID = value;
                NotifyPropertyChanged("KeyID");
            }
        }

        public UInt16 KeySize
        {
            get { return m_keySize; }
            set
            {
                m_keySize = value;
                NotifyPropertyChanged("KeySize");
            }
        }

        public byte[] Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                NotifyPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Decodes only up to the first line break and strips trailing NUL characters, so bytes
        /// 'A','B',0 give "AB". Empty data makes ReadLine return null, which ends as
        /// InvalidOperationException. Null data throws when the MemoryStream is built, before the
        /// try block.
        /// </summary>
        public String DataAsString()
        {
            const char NULL_CHAR = (char)0x00;
            using (MemoryStream dataStream = new MemoryStream(m_data))
            {
                StreamReader reader = new StreamReader(dataStream);
                try
                {
                    return reader.ReadLine().TrimEnd(NULL_CHAR);
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("Cannot convert flash entry data to string");
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Reads the first two bytes little-endian, so 0x34,0x12 gives 4660. Any later bytes are
        /// ignored, and fewer than two bytes ends as InvalidOperationException.
        /// </summary>
        public Int16 DataAsShort()
        {
            using (MemoryStream dataStream = new MemoryStream(m_data))
            {
                BinaryReader reader = new BinaryReader(dataStream);
                try
                {
                    return reader.ReadInt16();
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("Flash key value is not a valid integer");
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        public List<Int16> DataAsShortList()
        {
            List<Int16> retList = new List<Int16>();
            using (MemoryStream dataStream = new MemoryStream(m_data))
            {
                BinaryReader reader = new BinaryReader(dataStream);
                try
                {
                    // The count comes from KeySize, not from the array length. A KeySize of 5
                    // reads two values and skips the odd byte. A payload shorter than KeySize
                    // makes the whole call fail rather than return a partial list.
                    for (int i = 0; i < KeySize / 2; i++)
                    {
                        retList.Add(reader.ReadInt16());
                    }
                    return retList;
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("Flash key value is not a valid integer");
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        public Int32 DataAsInt()
        {
            using (MemoryStream dataStream = new MemoryStream(m_data))
            {
                BinaryReader reader = new BinaryReader(dataStream);
                try
                {
                    // Reads the first four bytes little-endian; any shorter payload fails.
                    return reader.ReadInt32();
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("Flash key value is not a valid integer");
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        public void DataFromString(string val)
        {
            List<byte> dataBytes = new List<byte>(new UTF8Encoding().GetBytes(val));
            // Adds the terminator that DataAsString trims, so KeySize counts it: "hi" gives 3.
            dataBytes.Add(0);
            Data = dataBytes.ToArray();
            KeySize = (UInt16)Data.Length;
        }

        public void DataFromShort(Int16 val)
        {
            // The MemoryStream wraps this fixed two-byte array, so the writer fills Data in place.
            Data = new byte[2];
            using (MemoryStream dataStream = new MemoryStream(Data))
            {
                BinaryWriter writer = new BinaryWriter(dataStream);
                try
                {
                    // Written little-endian, so -2 is stored as 0xFE,0xFF. KeySize is set only
                    // after the write succeeds.
                    writer.Write(val);
                    KeySize = 2;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    writer.Close();
                }
            }
        }

        public void DataFromInt(Int32 val)
        {
            Data = new byte[4];
            using (MemoryStream dataStream = new MemoryStream(Data))
            {
                BinaryWriter writer = new BinaryWriter(dataStream);
                try
                {
                    // Little-endian, like DataAsInt reads it back. The four bytes fill the array
                    // exactly.
                    writer.Write(val);
                    KeySize = 4;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    writer.Close();
                }
            }
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            // The event is null when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #region Helper Methods
        /// <summary>
        /// Checks key, then size, then payload. Two null payloads count as equal when key and size
        /// match. Only the first keySize bytes are compared, so later bytes are ignored, and an
        /// array shorter than keySize throws IndexOutOfRangeException.
        /// </summary>
        public bool AreEntriesTheSame(UInt16 key, UInt16 keySize, byte[] data)
        {
            if (key != this.m_keyID)
            {
                return false;
            }
            else if (keySize != this.m_keySize)
            {
                return false;
            }
            else if ((data == null && this.m_data != null) ||
                     (data != null && this.m_data == null))
            {
                return false;
            }
            else if (data == null && this.m_data == null)
            {
                return true;
            }
            else
            {
                // With key 7, size 2, and stored bytes 1,2,9 against given bytes 1,2, the result
                // is true because byte 9 lies past the size.
                for (UInt16 i = 0; i < keySize; i++)
                {
                    if (data[i] != this.m_data[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #endregion
    }
}
