/*
 * Builds filesystem requests to a device and parses its replies into result objects carried on
 * event-args. A caller picks a Write*Async method. That method starts a packet through
 * CreateStandardFilesystemPacket, appends a subcommand and its fields, closes the packet with
 * WriteFooter, and hands it to the shared IPacketTransmitter together with the reply subcommand to
 * wait for. ReadFilesystem takes an incoming reply and routes it by subcommand to a Read*Reply
 * method. That method decodes the payload in a fixed field order and stores the result on the
 * matching event-args subclass. Those property setters call DataReceived, and each NotifyUser
 * override raises ReplyHandlerEvent with the result.
 */
using System;
using System.Collections.Generic;

namespace DorlaTia.BlackfinCore
{
    internal sealed class FilesystemCommands
    {
        /// <summary>
        /// Directory codes sent as one byte in requests and read back as the first byte of most
        /// replies; the reply byte is cast without a range check, so an unlisted byte yields an
        /// unnamed enum value rather than an error.
        /// </summary>
        internal enum DirectoryIDs : byte
        {
            BluetoothLogRAM = 0,
            BluetoothLogSDCard = 0x80,
            ScheduledVDT = 0x81,
            ScheduledVDF = 0x82,
            DVRVDT = 0x83,
            DVRVDF = 0x84
        };

        /// <summary>
        /// Shared sender used both to build headers and to send packets; it is stored as given,
        /// with no null check here.
        /// </summary>
        private readonly IPacketTransmitter packetTransmitter;

        internal FilesystemCommands(IPacketTransmitter packetTransmitter)
        {
            this.packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// Throws only for a null packet. If args are null or of another type, the Read*Reply
        /// methods still consume the payload but store nothing, because their "as" casts yield
        /// null.
        /// </summary>
        internal void ReadFilesystem(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }

            switch (subCommand)
            {
                case (byte)PacketCommandID.Subcommand01:
                    ReadDirQueryReply(packet, args);
                    break;
                // 02 and 04 are the request subcommands this class sends for file query and file
                // data, so packets carrying them are ignored, as are 00 and any unknown value.
                case (byte)PacketCommandID.Subcommand02:
                    // Do Nothing
                    break;
                case (byte)PacketCommandID.Subcommand03:
                    ReadFileQueryReply(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand04:
                    // Do Nothing
                    break;
                case (byte)PacketCommandID.Subcommand05:
                    ReadFileDataReply(packet, args);
                    break;
                // 06 is the refusal of a data request; it reaches the same args as a 05 reply
                // because of the IsPacket override at the end of this file.
                case (byte)PacketCommandID.Subcommand06:
                    ReadFileDataFailedReply(packet, args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Directory reply layout: directory byte, file count, then file identifiers to the end of
        /// the payload. For a payload of 0x81, count 2, ids 5 and 9, the result has DirectoryID
        /// ScheduledVDT, NumberOfFiles 2 and FileIdentifiers [5, 9].
        /// </summary>
        private void ReadDirQueryReply(Packet packet, PacketEventArgs args)
        {
            DirectoryContents dirContents = new DirectoryContents();

            dirContents.DirectoryID = (DirectoryIDs)packet.ReadByte();
            dirContents.NumberOfFiles = packet.ReadShort();

            // read the rest of the packet payload until there are no more bytes left
            while (packet.GetBytesRemaining() > 0)
            {
                // How many identifiers are read depends only on the bytes left in the payload;
                // NumberOfFiles is stored as received and does not bound this loop.
                dirContents.FileIdentifiers.Add(packet.ReadShort());
            }

            // With args of another type the decoded contents are discarded and DataReceived is not
            // called from here.
            FilesystemDirectoryPacketEventArgs dirArgs = args as FilesystemDirectoryPacketEventArgs;
            if (dirArgs != null)
            {
                dirArgs.DirContents = dirContents;
            }
        }

        /// <summary>
        /// File query reply layout: directory byte, file id, start address and size; the last two
        /// are read with ReadLong into uint fields.
        /// </summary>
        private void ReadFileQueryReply(Packet packet, PacketEventArgs args)
        {
            FileDescription fileDesc = new FileDescription();

            fileDesc.DirID = (DirectoryIDs)packet.ReadByte();
            fileDesc.FileID = packet.ReadShort();
            fileDesc.StartAddress = packet.ReadLong();
            fileDesc.Size = packet.ReadLong();

            FilesystemFileQueryPacketEventArgs fileArgs = args as FilesystemFileQueryPacketEventArgs;
            if (fileArgs != null)
            {
                fileArgs.FileDesc = fileDesc;
            }
        }

        /// <summary>
        /// Data reply layout: directory byte, file id and start address, then raw bytes to the end
        /// of the payload; an empty tail leaves DataBytes as an empty list.
        /// </summary>
        private void ReadFileDataReply(Packet packet, PacketEventArgs args)
        {
            FileDataSection fileData = new FileDataSection();

            fileData.DirID = (DirectoryIDs)packet.ReadByte();
            fileData.FileID = packet.ReadShort();
            fileData.StartAddress = packet.ReadLong();

            // read the rest of the packet payload until there are no more bytes left
            while (packet.GetBytesRemaining() > 0)
            {
                fileData.DataBytes.Add(packet.ReadByte());
            }

            FilesystemFileDataPacketEventArgs fileArgs = args as FilesystemFileDataPacketEventArgs;
            if (fileArgs != null)
            {
                fileArgs.FileData = fileData;
            }
        }

        /// <summary>
        /// Refusal layout differs from the data reply: it has no directory byte, and the file id is
        /// read with ReadUint24 into a uint, followed by the start address and BytesAvailable.
        /// </summary>
        private void ReadFileDataFailedReply(Packet packet, PacketEventArgs args)
        {
            FileDataSectionFailed fileDataFailed = new FileDataSectionFailed();

            fileDataFailed.FileID = packet.ReadUint24();
            fileDataFailed.StartAddress = packet.ReadLong();
            fileDataFailed.BytesAvailable = packet.ReadLong();

            // Stored on the same args type as a data reply, so a caller of
            // WriteFilesystemFileDataRequestAsync receives either FileData or FileDataFailed on
            // one object.
            FilesystemFileDataPacketEventArgs fileArgs = args as FilesystemFileDataPacketEventArgs;
            if (fileArgs != null)
            {
                fileArgs.FileDataFailed = fileDataFailed;
            }
        }

        /// <summary>
        /// Result of a directory reply; FileIdentifiers starts as an empty list so the parser can
        /// append without a null check.
        /// </summary>
        internal class DirectoryContents
        {
            public DirectoryContents()
            {
                this.FileIdentifiers = new List<ushort>();
            }

            public DirectoryIDs DirectoryID { get; set; }
            public ushort NumberOfFiles { get; set; }
            public List<ushort> FileIdentifiers { get; set; }

        }

        /// <summary>
        /// Result of a file query reply, filled field by field by ReadFileQueryReply.
        /// </summary>
        internal class FileDescription
        {
            public DirectoryIDs DirID { get; set; }
            public ushort FileID { get; set; }
            public uint StartAddress { get; set; }
            public uint Size { get; set; }
        }

        /// <summary>
        /// Result of one data reply; DataBytes starts empty and grows by one element per remaining
        /// payload byte.
        /// </summary>
        internal class FileDataSection
        {
            public FileDataSection()
            {
                this.DataBytes = new List<byte>();
            }

            public DirectoryIDs DirID { get; set; }
            public ushort FileID { get; set; }
            public uint StartAddress { get; set; }
            public List<byte> DataBytes { get; set; }

        }
        
        /// <summary>
        /// Result of a refused data request, filled by ReadFileDataFailedReply.
        /// </summary>
        internal class FileDataSectionFailed
        {
            public uint FileID { get; set; }
            public uint StartAddress { get; set; }
            public uint BytesAvailable { get; set; }
        }

        /// <summary>
        /// Request layout: subcommand 00, directory byte, minFileID, then maxFiles; all fields must
        /// be written before WriteFooter closes the packet.
        /// </summary>
        internal void WriteFilesystemDirQueryAsync(DirectoryIDs dir, ushort minFileID, ushort maxFiles, int timeout, FilesystemDirectoryPacketEventArgs args)
        {
            Packet packet = CreateStandardFilesystemPacket();

            byte subCommand = (byte)PacketCommandID.Subcommand00;
            packet.WriteByte(subCommand);
            packet.WriteByte((byte)dir);
            packet.WriteShort(minFileID);
            packet.WriteShort(maxFiles);

            packet.WriteFooter();

            // Passes 01, the subcommand ReadFilesystem parses as a directory reply, rather than
            // the 00 written into the packet; each request here pairs subcommand n with reply n+1.
            packetTransmitter.SendPacket(packet, (byte)PacketCommandID.Filesystem, (byte)PacketCommandID.Subcommand01, timeout, args);
        }

        /// <summary>
        /// Request layout: subcommand 02, directory byte and file id; the reply is matched as 03
        /// and parsed by ReadFileQueryReply.
        /// </summary>
        internal void WriteFilesystemFileQueryAsync(DirectoryIDs dirID, ushort fileID, int timeout, FilesystemFileQueryPacketEventArgs args)
        {
            Packet packet = CreateStandardFilesystemPacket();

            byte subCommand = (byte)PacketCommandID.Subcommand02;
            packet.WriteByte(subCommand);
            packet.WriteByte((byte)dirID);
            packet.WriteShort(fileID);

            packet.WriteFooter();

            packetTransmitter.SendPacket(packet, (byte)PacketCommandID.Filesystem, (byte)PacketCommandID.Subcommand03, timeout, args);
        }

        /// <summary>
        /// Request layout: subcommand 04, directory byte, file id, start address and bytesToRead.
        /// The reply is matched as 05, and a 06 refusal also matches through IsPacket.
        /// </summary>
        internal void WriteFilesystemFileDataRequestAsync(DirectoryIDs dirID, ushort fileID, uint startAddress, uint bytesToRead, int timeout, FilesystemFileDataPacketEventArgs args)
        {
            Packet packet = CreateStandardFilesystemPacket();

            byte subCommand = (byte)PacketCommandID.Subcommand04;
            packet.WriteByte(subCommand);
            packet.WriteByte((byte)dirID);
            packet.WriteShort(fileID);
            packet.WriteLong(startAddress);
            packet.WriteLong(bytesToRead);

            packet.WriteFooter();

            packetTransmitter.SendPacket(packet, (byte)PacketCommandID.Filesystem, (byte)PacketCommandID.Subcommand05, timeout, args);
        }

        /// <summary>
        /// Every filesystem request starts here with a NORMAL priority header for the Filesystem
        /// command; callers then append the subcommand and its fields before WriteFooter.
        /// </summary>
        private Packet CreateStandardFilesystemPacket()
        {
            Packet packet = new Packet();

            byte cmd = (byte)PacketCommandID.Filesystem; // Filesystem

            PacketHeader header = packetTransmitter.CreateStandardHeader(cmd, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);

            return packet;
        }

        /// <summary>
        /// Args for a directory request; assigning DirContents calls DataReceived, and NotifyUser
        /// passes the result and these args to ReplyHandlerEvent when it has subscribers.
        /// </summary>
        internal class FilesystemDirectoryPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, FilesystemDirectoryPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private DirectoryContents dirContents;

            internal DirectoryContents DirContents
            {
                get { return dirContents; }
                set { dirContents = value; DataReceived(); }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        /// <summary>
        /// Args for a file query request; assigning FileDesc calls DataReceived, and NotifyUser
        /// forwards the result to subscribers, if any.
        /// </summary>
        internal class FilesystemFileQueryPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, FilesystemFileQueryPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private FileDescription fileDesc;

            internal FileDescription FileDesc
            {
                get { return fileDesc; }
                set { fileDesc = value; DataReceived(); }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        /// <summary>
        /// Args for a data request, filled by either a data reply or a refusal. Both setters go
        /// through the private DataSectionCollected setter, so each assignment calls DataReceived
        /// once. DataSectionCollected tells a handler which field holds the answer: true after
        /// FileData, false after FileDataFailed.
        /// </summary>
        internal class FilesystemFileDataPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, FilesystemFileDataPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private FileDataSection fileDataSection;
            private FileDataSectionFailed fileDataSectionFailed;
            private bool dataSectionCollected;


            internal FileDataSection FileData
            {
                get
                {
                    return fileDataSection;
                }
                set
                {
                    fileDataSection = value;
                    DataSectionCollected = true;
                }
            }

            internal FileDataSectionFailed FileDataFailed
            {
                get
                {
                    return fileDataSectionFailed;
                }
                set
                {
                    fileDataSectionFailed = value;
                    DataSectionCollected = false;
                }
            }

            internal bool DataSectionCollected
            {
                get
                {
                    return dataSectionCollected;
                }
                private set
                {
                    dataSectionCollected = value;
                    DataReceived();
                }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }

            /// <summary>The refusal (06) answers the same request as the data reply (05).</summary>
            internal override bool IsPacket(Packet pkt, byte command, byte subCommand)
            {
                // For example, a 06 packet is checked by the base as a 05, while 05 and every
                // other subcommand pass through unchanged.
                return base.IsPacket(pkt, command, subCommand == (byte)PacketCommandID.Subcommand06 ? (byte)PacketCommandID.Subcommand05 : subCommand);
            }
        }
    }
}
