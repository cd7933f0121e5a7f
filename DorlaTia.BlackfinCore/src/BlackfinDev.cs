/*
 * Models video data sent by a device and parses it out of raw byte packets. VideoSessionFrame
 * reads a packet's header, then ParseDataStream reads a timestamp and whichever optional blocks
 * the flag byte announces, in a fixed order: counts, targets, an image, and an extension block
 * that ExtData decodes under its own flags. VideoFrame keeps the image body as received, and its
 * nested JpegStream puts a generated header before it and a footer after it so a JPEG decoder can
 * read it. VideoSession and VideoSchedule only hold values and compare them field by field.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using DorlaTia.Base;

namespace DorlaTia.BlackfinCore
{
    #region BlackfinConnections
    /// <summary>
    /// Describes one recorded session; two instances are equal when every field matches.
    /// </summary>
    internal class VideoSession
    {
        public byte ID { get; private set; }
        public uint StartTime { get; private set; }
        public uint EndTime { get; private set; }
        public uint Frames { get; private set; }
        public uint Bytes { get; private set; }
        public TimeSpan timeZoneOffset { get; private set; }


        internal VideoSession(byte id, uint startTime, uint endTime, uint nFrames, uint nBytes, TimeSpan offset)
        {
            ID = id;
            StartTime = startTime;
            EndTime = endTime;
            Frames = nFrames;
            Bytes = nBytes;
            timeZoneOffset = offset;
        }

        /// <summary>
        /// Equal only to another VideoSession with the same ID, times, frame and byte counts and
        /// offset; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is VideoSession)
            {
                VideoSession session = obj as VideoSession;
                return (Bytes == session.Bytes) && (EndTime == session.EndTime) && (Frames == session.Frames)
                    && (ID == session.ID) && (StartTime == session.StartTime) && (timeZoneOffset == session.timeZoneOffset);
            }
            return false;
        }

        /// <summary>
        /// XOR of the same six fields Equals compares, so equal sessions always hash alike;
        /// different ones can still collide, e.g. swapping the StartTime and EndTime values gives
        /// the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Bytes.GetHashCode() ^ EndTime.GetHashCode() ^ Frames.GetHashCode() ^ ID.GetHashCode() ^ StartTime.GetHashCode() ^
                timeZoneOffset.GetHashCode();
        }
    }

    /// <summary>
    /// Holds one schedule entry; like VideoSession it compares and hashes by all of its fields.
    /// </summary>
    internal class VideoSchedule
    {
        public byte Type { get; private set; }
        public uint StartTime { get; private set; }
        public uint EndCondition { get; private set; }
        /// <summary>
        /// Offset in minutes, whereas VideoSession holds its offset as a TimeSpan.
        /// </summary>
        public short TimezoneOffsetMins { get; private set; }

        internal VideoSchedule(byte type, uint startTime, uint endCondition, short tzOffset)
        {
            Type = type;
            StartTime = startTime;
            EndCondition = endCondition;
            TimezoneOffsetMins = tzOffset;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is VideoSchedule)
            {
                VideoSchedule sch = obj as VideoSchedule;
                return (EndCondition == sch.EndCondition) && (StartTime == sch.StartTime) && (TimezoneOffsetMins == sch.TimezoneOffsetMins) &&
                    (Type == sch.Type);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return EndCondition.GetHashCode() ^ StartTime.GetHashCode() ^ TimezoneOffsetMins.GetHashCode() ^ Type.GetHashCode();
        }
    }

    #endregion // BlackfinConnections

    #region Blackfin Video

    /// <summary>
    /// One tracked target position from a frame, created by VideoSessionFrame while it parses the
    /// target block.
    /// </summary>
    public class VideoTarget
    {
        public byte Status { get; private set; }
        public ushort ID { get; private set; }
        public short X { get; private set; }
        public short Y { get; private set; }

        internal VideoTarget(byte status, ushort id, short x, short y)
        {
            Status = status;
            ID = id;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Image carried in a session frame; the bytes are stored as received and only wrapped into a
    /// decodable form on request.
    /// </summary>
    internal class VideoFrame
    {
        /// <summary>
        /// Read-only, seekable stream that presents header, body and footer as one continuous byte
        /// sequence without copying them into a single array.
        /// </summary>
        internal class JpegStream : Stream
        {
            public byte[] header, body, footer;
            long pointer;

            /// <summary>
            /// Turns the quality byte into the value passed to the header builder: below 50 it is
            /// 1600/q, from 50 up it is 16*(100-q)/25, each rounded by adding 0.5 before the cast,
            /// then clamped to 0..127. Examples: 25 gives 64.5, so 64; 75 gives 16; 100 gives 0; 10
            /// gives 160, clamped to 127; 0 takes the first branch and gives 127; 200 gives -63,
            /// clamped to 0.
            /// </summary>
            public JpegStream(ushort width, ushort height, byte quality, byte[] data)
            {
                float q = quality;
                short qVal;

                if (q < 1)
                {
                    qVal = 127;
                }
                else if (q < 50)
                {
                    qVal = (short)((1600 / q) + 0.5f);
                }
                else
                {
                    qVal = (short)(16 * (100 - q) / 25 + 0.5f);
                }
                if (qVal > 127)
                {
                    qVal = 127;
                }
                if (qVal < 0)
                {
                    qVal = 0;
                }

                header = JPGHeader.CreateJPGHeader(width, height, qVal, 0);
                footer = JPGHeader.CreateJPGFooter();
                body = data;
            }

            /// <summary>
            /// Readable only while all three arrays are non-null.
            /// </summary>
            public override bool CanRead
            {
                get { return ((header != null) && (body != null) && (footer != null)); }
            }

            public override bool CanSeek
            {
                get { return true; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void Flush()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Sum of the three parts; a 600-byte header, 1000-byte body and 2-byte footer give
            /// 1602.
            /// </summary>
            public override long Length
            {
                get { return header.Length + body.Length + footer.Length; }
            }

            /// <summary>
            /// Position and Seek share pointer, which Read advances one byte at a time.
            /// </summary>
            public override long Position
            {
                get
                {
                    return pointer;
                }
                set
                {
                    pointer = value;
                    if (pointer > Length)
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
            }

            /// <summary>
            /// Copies one byte at a time, picking the source by where pointer falls: indexes below
            /// header.Length read the header, the next body.Length read the body, and the rest read
            /// the footer offset by both. Once pointer reaches Length it returns the number copied
            /// so far, so a read at the end returns 0. Example: header 10, body 5, pointer 13 reads
            /// body[3].
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (pointer >= Length)
                    {
                        return i;
                    }
                    if (pointer < header.Length)
                    {
                        buffer[offset + i] = header[pointer];
                    }
                    else if (pointer >= header.Length && pointer < (header.Length + body.Length))
                    {
                        buffer[offset + i] = body[pointer - header.Length];
                    }
                    else if (pointer >= body.Length + header.Length)
                    {
                        long bufIndex = pointer - header.Length - body.Length;
                        buffer[offset + i] = footer[bufIndex];
                    }
                    pointer++;
                }
                // Reached only when every requested byte was copied.
                return count;
            }

            /// <summary>
            /// With End the offset is subtracted from Length, so offset 2 on a 100-byte stream puts
            /// pointer at 98.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        pointer = offset;
                        break;
                    case SeekOrigin.Current:
                        pointer += offset;
                        break;
                    case SeekOrigin.End:
                        pointer = (Length - offset);
                        break;
                }
                return pointer;
            }

            public override void SetLength(long value)
            {
                throw new NotImplementedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only this format is defined, so GetBitmap and GetJpegStream throw for any other value
        /// cast into the enum.
        /// </summary>
        public enum FrameFormat : byte
        {
            HEADLESS_JPEG = 1
        };

        public FrameFormat Format { get; private set; }
        public ushort Width { get; private set; }
        public ushort Height { get; private set; }
        public byte Quality { get; private set; }
        /// <summary>
        /// Returns the stored array itself rather than a copy.
        /// </summary>
        public byte[] RawData { get { return m_data; } }

        private byte[] m_data;

        public VideoFrame(FrameFormat format, ushort width, ushort height, byte quality, byte[] data)
        {
            Format = format;
            Width = width;
            Height = height;
            Quality = quality;
            m_data = data;
        }

        /// <summary>
        /// Returns null when there is no data; otherwise decodes the wrapped JPEG and returns its
        /// first frame.
        /// </summary>
        public BitmapSource GetBitmap()
        {
            if (RawData == null)
            {
                return null;
            }
            if (Format == FrameFormat.HEADLESS_JPEG)
            {
                JpegBitmapDecoder jBmp = new JpegBitmapDecoder(GetJpegStream(), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                return jBmp.Frames[0];
            }
            else
            {
                throw new NotSupportedException("Converting video frames of this format (" + Format + ") to a bitmap is not supported");
            }
        }

        /// <summary>
        /// Wraps the body bytes alone, without the generated JPEG header or footer.
        /// </summary>
        public Stream GetRawStream()
        {
            return new MemoryStream(m_data);
        }

        /// <summary>
        /// Builds a new stream on each call, so each caller gets its own read position.
        /// </summary>
        internal JpegStream GetJpegStream()
        {
            if (Format == FrameFormat.HEADLESS_JPEG)
            {
                return new JpegStream(Width, Height, Quality, RawData);
            }
            else
            {
                throw new NotSupportedException("Converting video frames of this format (" + Format + ") to a JPEG stream is not supported");
            }
        }
    }

    /// <summary>
    /// One parsed frame packet from a video session. Both constructors read the flag byte and then
    /// call ParseDataStream; they differ in whether the session ID and index come from the packet
    /// or from the caller.
    /// </summary>
    internal class VideoSessionFrame
    {
        /// <summary>
        /// Optional extension block; its own flag byte decides which sub-blocks follow, and they
        /// are read in the order of the checks in the constructor.
        /// </summary>
        internal class ExtData
        {
            /// <summary>
            /// Unit description read in one of two wire layouts, chosen by the video argument.
            /// </summary>
            internal class UnitInfo
            {
                public byte ID { get; private set; }
                public byte MasterFlag { get; private set; }
                public short X { get; private set; }
                public short Y { get; private set; }
                public ushort MaxCoverage { get; private set; }
                public ushort TypicalCoverage { get; private set; }
                public VirtualBlackfin.FirmwareVersion MainImage { get; private set; }
                public byte BaseBoardType { get; private set; }
                public ushort HardwareAvailable { get; private set; }

                public VirtualBlackfin.FirmwareVersion SafeImage { get; private set; }
                public byte DSPBoardType { get; private set; }
                public BlackfinFlashTable FlashTable { get; private set; }

                /// <summary>
                /// With video set, the layout starts directly at the main firmware version and has
                /// no ID, master flag, position, coverage or DSP board type fields, which keep
                /// their defaults. Both layouts read the main Minor as 16 bits but the safe Minor
                /// as 8 bits, and both end with a 16-bit length followed by that many flash table
                /// bytes.
                /// </summary>
                public UnitInfo(Stream s, bool video = false)
                {
                    if (video)
                    {
                        //4.2 structure
                        MainImage = new VirtualBlackfin.FirmwareVersion();
                        MainImage.Build = StreamIO.ReadUInt16(s);
                        MainImage.Major = StreamIO.ReadByte(s);
                        MainImage.Minor = StreamIO.ReadUInt16(s);
                        MainImage.Revision = StreamIO.ReadUInt16(s);
                        BaseBoardType = StreamIO.ReadByte(s);
                        HardwareAvailable = StreamIO.ReadUInt16(s);
                        //Blackfin doesn't report the build for the safe image
                        SafeImage = new VirtualBlackfin.FirmwareVersion();
                        SafeImage.Build = BlackfinDevice.SAFE_IMAGE_APPLICATION_ID; //4.1.0.41 was the last version that didn't send the build number
                        SafeImage.Major = StreamIO.ReadByte(s);
                        SafeImage.Minor = StreamIO.ReadByte(s);
                        SafeImage.Revision = StreamIO.ReadUInt16(s);
                        uint flashLength = StreamIO.ReadUInt16(s);
                        byte[] flashData = StreamIO.ReadBytes(s, flashLength);
                        FlashTable = new BlackfinFlashTable(flashData);
                    }
                    else
                    {
                        ID = StreamIO.ReadByte(s);
                        MasterFlag = StreamIO.ReadByte(s);
                        X = StreamIO.ReadInt16(s);
                        Y = StreamIO.ReadInt16(s);
                        MaxCoverage = StreamIO.ReadUInt16(s);
                        TypicalCoverage = StreamIO.ReadUInt16(s);
                        MainImage = new VirtualBlackfin.FirmwareVersion();
                        MainImage.Build = StreamIO.ReadUInt16(s);
                        MainImage.Major = StreamIO.ReadByte(s);
                        MainImage.Minor = StreamIO.ReadUInt16(s);
                        MainImage.Revision = StreamIO.ReadUInt16(s);
                        BaseBoardType = StreamIO.ReadByte(s);
                        HardwareAvailable = StreamIO.ReadUInt16(s);
                        //Blackfin doesn't report the build for the safe image
                        SafeImage = new VirtualBlackfin.FirmwareVersion();
                        SafeImage.Build = BlackfinDevice.SAFE_IMAGE_APPLICATION_ID; //4.1.0.41 was the last version that didn't send the build number
                        SafeImage.Major = StreamIO.ReadByte(s);
                        SafeImage.Minor = StreamIO.ReadByte(s);
                        SafeImage.Revision = StreamIO.ReadUInt16(s);
                        DSPBoardType = StreamIO.ReadByte(s);
                        uint flashLength = StreamIO.ReadUInt16(s);
                        byte[] flashData = StreamIO.ReadBytes(s, flashLength);
                        FlashTable = new BlackfinFlashTable(flashData);
                    }
                }
            }

            /// <summary>
            /// Five bytes on the wire: an ID byte, then a 32-bit level.
            /// </summary>
            internal class ErrorLogEntry
            {
                public byte ID { get; private set; }
                public uint ErrorLevel { get; private set; }
                public ErrorLogEntry(Stream s)
                {
                    ID = StreamIO.ReadByte(s);
                    ErrorLevel = StreamIO.ReadUInt32(s);
                }
            }

            [Flags]
            public enum Flag : byte
            {
                HAS_PATHMAP = 0x01,
                HAS_INITMAP = 0x02,
                HAS_UNITINFO = 0x04,
                HAS_ERRORLOGS = 0x08,
                HAS_TZOFFSET = 0x10,
                HAS_CALIBRATION = 0x20,
                HAS_NEW_VIDEO_STRUCT = 0x40
            };

            public Flag Flags { get; private set; }
            public short TimezoneOffset { get; private set; }
            public List<short> Parameters { get; private set; }
            public UnitInfo UnitInformation { get; private set; }
            public List<ErrorLogEntry> ErrorLogs { get; private set; }
            public PathMapData PathMap { get; private set; }

            public ExtData(Stream s)
            {
                Flags = (Flag)StreamIO.ReadByte(s);
                // Path map and init map share one layout: a size byte, X, Y and a single width
                // byte used for both dimensions, so the map holds width squared bytes, e.g. width
                // 16 gives 256. When both flags are set, only the path map is read.
                if ((Flags & Flag.HAS_PATHMAP) == Flag.HAS_PATHMAP || (Flags & Flag.HAS_INITMAP) == Flag.HAS_INITMAP)
                {
                    byte size = StreamIO.ReadByte(s);
                    PathMap = new PathMapData(size);
                    PathMap.X = StreamIO.ReadInt16(s);
                    PathMap.Y = StreamIO.ReadInt16(s);
                    PathMap.Width = StreamIO.ReadByte(s);
                    PathMap.Height = PathMap.Width;
                    if ((Flags & Flag.HAS_PATHMAP) == Flag.HAS_PATHMAP)
                    {
                        PathMap.PathFmax = StreamIO.ReadByte(s);
                        PathMap.PathMap = StreamIO.ReadBytes(s, (uint)(PathMap.Width * PathMap.Height));
                    }
                    else
                    {
                        PathMap.InitNFmax = StreamIO.ReadByte(s);
                        PathMap.InitNMap = StreamIO.ReadBytes(s, (uint)(PathMap.Width * PathMap.Height));
                    }
                }
                if ((Flags & Flag.HAS_UNITINFO) == Flag.HAS_UNITINFO)
                {
                    UnitInformation = new UnitInfo(s);
                }
                // Reads a single entry, although the result is held in a list.
                if ((Flags & Flag.HAS_ERRORLOGS) == Flag.HAS_ERRORLOGS)
                {
                    ErrorLogs = new List<ErrorLogEntry>();
                    ErrorLogs.Add(new ErrorLogEntry(s));
                }
                if ((Flags & Flag.HAS_TZOFFSET) == Flag.HAS_TZOFFSET)
                {
                    TimezoneOffset = StreamIO.ReadInt16(s);
                }
                // A count byte, then that many 16-bit values, so at most 255 parameters.
                if ((Flags & Flag.HAS_CALIBRATION) == Flag.HAS_CALIBRATION)
                {
                    byte numCals = StreamIO.ReadByte(s);
                    Parameters = new List<short>(numCals);
                    for (byte i = 0; i < numCals; i++)
                    {
                        Parameters.Add(StreamIO.ReadInt16(s));
                    }
                }
                // The newer video structure is read after all other blocks and replaces
                // UnitInformation and Parameters if older flags also set them; Parameters then
                // holds the first two values of the video calibration flash entry, or stays empty
                // when the table has no such entry.
                if ((Flags & Flag.HAS_NEW_VIDEO_STRUCT) == Flag.HAS_NEW_VIDEO_STRUCT)
                {
                    UnitInformation = new UnitInfo(s, true);
                    Parameters = new List<short>();
                    List<short> calibrationValues = null;
                    var calibrationEntry = UnitInformation.FlashTable.FindFlashEntry((ushort)Flash_Video.FKE_VIDEO_CALIBRATION);
                    if (calibrationEntry != null)
                    {
                        calibrationValues = calibrationEntry.DataAsShortList();
                        Parameters.Add(calibrationValues[0]);
                        Parameters.Add(calibrationValues[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Top-level frame flags; each set bit adds one block after the timestamp.
        /// </summary>
        [Flags]
        public enum Flag : byte
        {
            HAS_COUNTS = 0x01,
            HAS_TARGETS = 0x02,
            HAS_IMAGE = 0x04,
            HAS_EXT_DATA = 0x08
        };

        public Flag Flags { get; private set; }
        public byte SessionID { get; private set; }
        public uint Index { get; private set; }
        public uint Time { get; private set; }
        public VideoFrame Frame { get; private set; }
        public List<int> Counts { get; private set; }
        public List<VideoTarget> Targets { get; private set; }
        public ExtData ExtendedData { get; private set; }

        /// <summary>
        /// Kept in the layout the second constructor accepts: the flag byte first, then the body
        /// without the session ID and index.
        /// </summary>
        public byte[] RawData { get; private set; }

        /// <summary>
        /// The packet starts with a flag byte, a session ID byte and a 24-bit index, five header
        /// bytes in all. RawData drops the four bytes after the flag: for a 20-byte packet it is 16
        /// bytes, with byte 0 the flag and bytes 1..15 copied from packet bytes 5..19.
        /// </summary>
        internal VideoSessionFrame(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            RawData = new byte[data.Length - 4];
            Buffer.BlockCopy(data, 5, RawData, 1, data.Length - 5);
            RawData[0] = data[0];
            
            Flags = (Flag)StreamIO.ReadByte(ms);
            SessionID = StreamIO.ReadByte(ms);
            Index = StreamIO.ReadUInt24(ms);
            ParseDataStream(ms);
        }

        /// <summary>
        /// For data already in the RawData layout; the session ID and index are passed in because
        /// those bytes are no longer in the data.
        /// </summary>
        internal VideoSessionFrame(byte[] data, byte sessionID, uint index)
        {
            RawData = data;
            
            SessionID = sessionID;
            Index = index;

            MemoryStream ms = new MemoryStream(data);
            Flags = (Flag)StreamIO.ReadByte(ms);
            ParseDataStream(ms);
           
        }

        /// <summary>
        /// The 32-bit time always comes first; the blocks after it must be read in this order
        /// because each begins where the previous one ended.
        /// </summary>
        private void ParseDataStream(Stream stream)
        {
            Time = StreamIO.ReadUInt32(stream);

            if ((Flags & Flag.HAS_COUNTS) == Flag.HAS_COUNTS)
            {
                byte numCounts = StreamIO.ReadByte(stream);
                Counts = new List<int>(numCounts);
                // Each count takes four bytes, read unsigned and cast to int.
                for (byte i = 0; i < numCounts; i++)
                {
                    AddCount((int)StreamIO.ReadUInt32(stream));
                }
            }
            if ((Flags & Flag.HAS_TARGETS) == Flag.HAS_TARGETS)
            {
                // The count is read as a signed 16-bit value and cast back to unsigned, so it can
                // still reach 65535 targets.
                ushort numTargets = (ushort)StreamIO.ReadInt16(stream);
                Targets = new List<VideoTarget>(numTargets);
                for (int i = 0; i < numTargets; i++)
                {
                    // C# evaluates arguments left to right, so each target's seven bytes are read
                    // as status, ID, X, then Y.
                    AddTarget(StreamIO.ReadByte(stream), (ushort)StreamIO.ReadInt16(stream), StreamIO.ReadInt16(stream), StreamIO.ReadInt16(stream));
                }
            }
            if ((Flags & Flag.HAS_IMAGE) == Flag.HAS_IMAGE)
            {
                // The length field also counts the width, height and quality that follow (2 + 2 +
                // 1 bytes), hence minus 5: a field of 1005 leaves 1000 image bytes.
                ushort dataLen = (ushort)(StreamIO.ReadUInt16(stream) - 5);
                // Arguments are read left to right: width, height, quality, then the image body.
                Frame = new VideoFrame(VideoFrame.FrameFormat.HEADLESS_JPEG, StreamIO.ReadUInt16(stream), StreamIO.ReadUInt16(stream), StreamIO.ReadByte(stream), StreamIO.ReadBytes(stream, dataLen));
            }
            // The extension block comes last, so it is read from whatever follows the image.
            if ((Flags & Flag.HAS_EXT_DATA) == Flag.HAS_EXT_DATA)
            {
                ExtendedData = new ExtData(stream);
            }
        }

        private void AddCount(int count)
        {
            Counts.Add(count);
        }

        private void AddTarget(byte status, ushort id, short x, short y)
        {
            Targets.Add(new VideoTarget(status, id, x, y));
        }
    }

    #endregion // Blackfin Video
}
