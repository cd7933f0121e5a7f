/*
 * Builds debug request packets for a Blackfin unit and decodes their replies into
 * DebugPacketEventArgsPackage objects. Each Write method starts from CreateStandardDebugPacket,
 * appends a subcommand byte and any payload, and closes with the footer. It then hands the packet,
 * command, subcommand, timeout and the caller's args to the IPacketTransmitter. ReadDebug is the
 * decoding entry point: it switches on the subcommand to one Read method, which parses the packet
 * fields in wire order into a fresh package and assigns it to the args' DebugInfo property. That
 * assignment calls the base class's DataReceived, and the NotifyUser override passes the result on
 * to ReplyHandlerEvent subscribers.
 */
using System;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
#region Commands
    internal sealed class DebugCommands
    {
#region Internal Definitions

        /// <summary>
        /// Holds every value any debug reply can carry; each Read method fills only the fields its
        /// reply contains and leaves the rest at their constructor defaults.
        /// </summary>
        internal class DebugPacketEventArgsPackage
        {
            /// <summary>
            /// Creates all five version objects up front so the Read methods can set their fields
            /// directly without null checks. SafeImage.Build is preset to the safe image
            /// application ID, so it holds that value even when a version reply is too short to
            /// carry safe image data.
            /// </summary>
            internal DebugPacketEventArgsPackage()
            {
                MainImage = new VirtualBlackfin.FirmwareVersion();
                SafeImage = new VirtualBlackfin.FirmwareVersion();
                SafeImage.Build = BlackfinDevice.SAFE_IMAGE_APPLICATION_ID;
                UBootVersion = new VirtualBlackfin.GazelleIPComponentVersion();
                IPFirmwareVersion = new VirtualBlackfin.GazelleIPComponentVersion();
                WebFilesVersion = new VirtualBlackfin.GazelleIPComponentVersion();
            }

            /// <summary>
            /// The device type is the main image build number, so it is only meaningful after
            /// ReadBuildVersion has filled MainImage; otherwise it reflects an unfilled
            /// FirmwareVersion.
            /// </summary>
            internal UInt16 DeviceType
            {
                get { return MainImage.Build; }
            }

            internal VirtualBlackfin.FirmwareVersion MainImage { get; set; }
            internal VirtualBlackfin.FirmwareVersion SafeImage { get; set; }

            /// <summary>
            /// Raw board identifier byte from the reply; BlackfinBoardTypes.GetBoardString combines
            /// it with DSPBoardType to produce Board.
            /// </summary>
            internal byte BoardByte { get; set; }
            internal string DebugText { get; set; }
            internal UInt16 HardwareAvailable { get; set; }
            internal byte DSPBoardType { get; set; }
            /// <summary>
            /// Display name of the board, derived rather than read from the packet;
            /// ReadBuildVersion and ReadGazelleBuildVersion each compute it and may override the
            /// table value.
            /// </summary>
            internal string Board { get; set; }
            internal UInt32 UnitTime { get; set; }
            internal UInt32 ProtocolVersion { get; set; }
            internal VirtualBlackfin.GazelleIPComponentVersion UBootVersion { get; set; }
            internal VirtualBlackfin.GazelleIPComponentVersion IPFirmwareVersion { get; set; }
            internal VirtualBlackfin.GazelleIPComponentVersion WebFilesVersion { get; set; }
        }

        /// <summary>
        /// Result carrier handed to the transmitter with a request; the matching Read method fills
        /// DebugInfo, and subscribers to ReplyHandlerEvent receive the outcome.
        /// </summary>
        internal class DebugPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(PacketEventArgs.Result result, DebugPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            DebugPacketEventArgsPackage m_debugInfo;
            internal DebugPacketEventArgsPackage DebugInfo
            {
                get { return m_debugInfo; }
                // Setting the property, even to null, calls DataReceived, so each parser assigns
                // it once as its final step; assigning earlier would signal before the package is
                // complete.
                set
                {
                    m_debugInfo = value;
                    this.DataReceived();
                }
            }

            /// <summary>
            /// Raises ReplyHandlerEvent with the result and this args object so the handler can
            /// read DebugInfo; with no subscribers the result goes nowhere.
            /// </summary>
            protected override void NotifyUser(PacketEventArgs.Result result)
            {
                if (this.ReplyHandlerEvent != null)
                {
                    this.ReplyHandlerEvent(result, this);
                }
            }
        }
#endregion
        /// <summary>
        /// Build number that marks a validation camera; ReadBuildVersion compares MainImage.Build
        /// against it to force the board name.
        /// </summary>
        internal const uint DEVICE_TYPE_VALIDATION_CAMERA = VirtualBlackfin.DEVICE_TYPE_VALCAM;

        readonly IPacketTransmitter m_packetTransmitter;
        internal DebugCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// Reads a zero-terminated string of debug prints. Each byte is cast straight to a char, so
        /// the text is taken one character per byte; for example the bytes 'O', 'K', 0 give "OK".
        /// Any exception while reading, such as running off the end of the packet, ends the loop
        /// and keeps the characters gathered so far. The package is only delivered when args is a
        /// DebugPacketEventArgs; ReadDebug has already returned if args is null.
        /// </summary>
        void ReadText(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            DebugPacketEventArgs DebugInfo = args as DebugPacketEventArgs;
            DebugPacketEventArgsPackage debugPacketMessage = new DebugPacketEventArgsPackage();

            string debugText = "";
            try
            {
                // Seeded with a non-zero character so the loop body runs at least once.
                char data = 'f';
                while (data != '\0')
                {
                    data = (char)packet.ReadByte();
                    if (data != '\0')
                    {
                        debugText = debugText + data.ToString();
                    }
                }
            }
            catch (Exception)
            {
                //  got it all?
            }

            debugPacketMessage.DebugText = debugText;
            if (null != DebugInfo)
            {
                DebugInfo.DebugInfo = debugPacketMessage;
            }
        }

        /// <summary>
        /// Decodes a version reply. It reads the main image build (short), major (byte), minor
        /// (short), revision (short) and the board byte, eight bytes in all. An optional seven-byte
        /// block follows with hardware flags, safe image major, minor and revision, and the DSP
        /// board type.
        /// </summary>
        void ReadBuildVersion(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DebugPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DebugPacketEventArgs debugInfo = args as DebugPacketEventArgs;
            DebugPacketEventArgsPackage debugPacketMessage = new DebugPacketEventArgsPackage();

            debugPacketMessage.MainImage.Build = packet.ReadShort();
            debugPacketMessage.MainImage.Major = packet.ReadByte();
            debugPacketMessage.MainImage.Minor = packet.ReadShort();
            debugPacketMessage.MainImage.Revision = packet.ReadShort();
            debugPacketMessage.BoardByte = packet.ReadByte();

            // The optional block is read only when at least seven bytes remain; otherwise
            // SafeImage keeps its defaults and DSPBoardType stays 0, and that 0 is what
            // GetBoardString receives.
            if ((packet.GetPacketSize() - packet.GetCurrentReadPosition()) >= 7) //only 6 bytes sent by base U type
            {
                debugPacketMessage.HardwareAvailable = packet.ReadShort();
                debugPacketMessage.SafeImage.Build = BlackfinDevice.SAFE_IMAGE_APPLICATION_ID;
                debugPacketMessage.SafeImage.Major = packet.ReadByte();
                debugPacketMessage.SafeImage.Minor = packet.ReadByte();
                debugPacketMessage.SafeImage.Revision = packet.ReadShort();
                debugPacketMessage.DSPBoardType = packet.ReadByte();
            }

            // The name from the board table is computed first and then overridden. A validation
            // camera build always reports ValCam regardless of the board bytes, and an IP DSP type
            // paired with the IO board byte is labelled unverified.
            debugPacketMessage.Board = BlackfinBoardTypes.GetBoardString(debugPacketMessage.DSPBoardType, debugPacketMessage.BoardByte);
            if (debugPacketMessage.DeviceType == DEVICE_TYPE_VALIDATION_CAMERA)
            {
                debugPacketMessage.Board = "ValCam";
            }
            else if (debugPacketMessage.DSPBoardType == BlackfinBoardTypes.IPBoardType && debugPacketMessage.BoardByte == BlackfinBoardTypes.IOBoardByte)
            {
                debugPacketMessage.Board = "IP (Unverified)";
            }

            debugInfo.DebugInfo = debugPacketMessage;
        }

        /// <summary>
        /// Decodes the versions reply: a board byte, then, when at least 18 bytes remain, nine
        /// shorts giving major, minor and revision for UBootVersion, IPFirmwareVersion and
        /// WebFilesVersion in that order; with fewer bytes those three keep their defaults.
        /// </summary>
        void ReadGazelleBuildVersion(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DebugPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DebugPacketEventArgs debugInfo = args as DebugPacketEventArgs;
            DebugPacketEventArgsPackage debugPacketMessage = new DebugPacketEventArgsPackage();

            debugPacketMessage.BoardByte = packet.ReadByte();
            if (packet.GetBytesRemaining() >= 18) //6 if board data only
            {
                debugPacketMessage.UBootVersion.Major = packet.ReadShort();
                debugPacketMessage.UBootVersion.Minor = packet.ReadShort();
                debugPacketMessage.UBootVersion.Revision = packet.ReadShort();

                debugPacketMessage.IPFirmwareVersion.Major = packet.ReadShort();
                debugPacketMessage.IPFirmwareVersion.Minor = packet.ReadShort();
                debugPacketMessage.IPFirmwareVersion.Revision = packet.ReadShort();

                debugPacketMessage.WebFilesVersion.Major = packet.ReadShort();
                debugPacketMessage.WebFilesVersion.Minor = packet.ReadShort();
                debugPacketMessage.WebFilesVersion.Revision = packet.ReadShort();
            }

            // The board name is always looked up with the IP board type, since this reply carries
            // no DSP board type byte.
            debugPacketMessage.Board = BlackfinBoardTypes.GetBoardString(BlackfinBoardTypes.IPBoardType, debugPacketMessage.BoardByte);

            debugInfo.DebugInfo = debugPacketMessage;
        }

        /// <summary>
        /// Reads the unit time as a single long into UnitTime; no other field of the package is
        /// set.
        /// </summary>
        void ReadTimeGet(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DebugPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DebugPacketEventArgs debugInfo = args as DebugPacketEventArgs;
            DebugPacketEventArgsPackage debugPacketMessage = new DebugPacketEventArgsPackage();

            debugPacketMessage.UnitTime = packet.ReadLong();

            debugInfo.DebugInfo = debugPacketMessage;
        }

        /// <summary>
        /// Reads the protocol version as a single short; the remaining package fields stay at their
        /// defaults.
        /// </summary>
        void ReadProtocolVersion(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DebugPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DebugPacketEventArgs debugInfo = args as DebugPacketEventArgs;
            DebugPacketEventArgsPackage debugPacketMessage = new DebugPacketEventArgsPackage();

            debugPacketMessage.ProtocolVersion = packet.ReadShort();

            debugInfo.DebugInfo = debugPacketMessage;
        }

        /// <summary>
        /// The LED control reply carries nothing to decode; assigning null to DebugInfo still calls
        /// DataReceived, which completes the request without a package.
        /// </summary>
        void ReadLEDCtrl(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DebugPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DebugPacketEventArgs debugInfo = args as DebugPacketEventArgs;
            debugInfo.DebugInfo = null;
        }

        /// <summary>
        /// Entry point for debug replies. With null args nothing is parsed, since no object is
        /// there to receive the result. The GET_PRINTS_426 subcommand and any unknown subcommand
        /// fall through without reading the packet or signalling args.
        /// </summary>
        internal void ReadDebug(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            //if we do not care about the response, exit
            if (null == args)
            {
                return;
            }

            switch (subCommand)
            {
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_PRINTS:
                this.ReadText(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSION:
                this.ReadBuildVersion(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_LED_CONTROL:
                this.ReadLEDCtrl(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_UNIT_TIME:
                this.ReadTimeGet(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_PROTOCOL_VERSION:
                this.ReadProtocolVersion(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSIONS:
                this.ReadGazelleBuildVersion(packet, args);
                break;
            case LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_PRINTS_426:
            default:
                break;
            }
        }

        /// <summary>
        /// Every debug request shares this header: the DEBUG_COMMAND code at normal priority,
        /// written with the DEBUG special ID. Callers append the subcommand and payload and must
        /// finish with WriteFooter before sending.
        /// </summary>
        Packet CreateStandardDebugPacket()
        {
            Packet packet = new Packet();
            PacketHeader header = m_packetTransmitter.CreateStandardHeader(LowLevelDefinitions.DEBUG_COMMAND, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, (byte)VirtualBlackfin.SPECIAL_IDS.DEBUG, true);
            return packet;
        }

        /// <summary>
        /// Requests the protocol version. The same subcommand byte goes into the packet and to
        /// SendPacket, and ReadDebug maps that subcommand to ReadProtocolVersion.
        /// </summary>
        internal void WriteGetProtocolVersionAsync(Int32 timeout, PacketEventArgs args)
        {
            Packet packet = CreateStandardDebugPacket();
            byte subCommand = LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_PROTOCOL_VERSION;

            packet.WriteByte(subCommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DEBUG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// Requests the version reply that ReadDebug hands to ReadBuildVersion.
        /// </summary>
        internal void WriteGetBuildVersionAsync(Int32 timeout, PacketEventArgs args)
        {
            Packet packet = CreateStandardDebugPacket();
            byte subCommand = LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSION;

            packet.WriteByte(subCommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DEBUG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// Requests the versions reply that ReadDebug hands to ReadGazelleBuildVersion.
        /// </summary>
        internal void WriteGetGazelleBuildVersionAsync(Int32 timeout, PacketEventArgs args)
        {
            Packet packet = CreateStandardDebugPacket();
            byte subCommand = LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSIONS;

            packet.WriteByte(subCommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DEBUG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// The LED control payload is the transmitter's RandomID as a short followed by two long
        /// values; the two LED requests differ only in those long values.
        /// </summary>
        internal void WriteTurnOffLEDsAsync(Int32 timeout, PacketEventArgs args)
        {
            Packet packet = CreateStandardDebugPacket();
            byte subCommand = LowLevelDefinitions.DEBUG_SUBCOMMAND_LED_CONTROL;

            packet.WriteByte(subCommand);
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteLong(80); // 0x0050 power LED = off
            packet.WriteLong(80); // 0x0050 power LED = off
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DEBUG_COMMAND, subCommand, timeout, args);
        }

        internal void WriteFlashLEDsAsync(Int32 timeout, PacketEventArgs args)
        {
            Packet packet = CreateStandardDebugPacket();
            byte subCommand = LowLevelDefinitions.DEBUG_SUBCOMMAND_LED_CONTROL;

            packet.WriteByte(subCommand);
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteLong(84049921); // 0x05028001 power LED = flash at max
            packet.WriteLong(84049921); // 0x05028001 power LED = flash at max
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DEBUG_COMMAND, subCommand, timeout, args);
        }
    }
#endregion
}
