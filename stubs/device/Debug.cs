// Device stand-in: DEBUG command group - build, protocol and IP-board versions, board type, LEDs, debug text, unit time.
namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        /// <summary>Main image version: Build (application id, 42 = people counter), Major, Minor, Revision.</summary>
        public ushort Build { get; set; }
        public byte Major { get; set; }
        public ushort Minor { get; set; }
        public ushort Revision { get; set; }

        /// <summary>Board byte (5 = IP master, 3 = CAN node) and DSP board type (4 = IP/CAN).</summary>
        public byte BoardByte { get; set; }
        public byte DspBoardType { get; set; }
        public ushort HardwareAvailable { get; set; }

        /// <summary>Safe image version (its build is not reported).</summary>
        public byte SafeMajor { get; set; }
        public byte SafeMinor { get; set; }
        public ushort SafeRevision { get; set; }

        public ushort ProtocolVersion { get; set; }

        /// <summary>IP board component versions: u-boot, firmware, web files (major, minor, revision each).</summary>
        public ushort[] IpBoardVersions { get; set; }

        /// <summary>LED control words last set (power LED, status LED).</summary>
        public uint LedPower { get; set; }
        public uint LedStatus { get; set; }

        public const uint LedFlashing = 0x05028001;
        public const uint LedOff = 0x50;

        public bool LedsFlashing { get { return LedPower == LedFlashing; } }

        public string BuildVersion { get { return Build + "." + Major + "." + Minor + "." + Revision; } }

        private void InitVersions()
        {
            Build = 42;
            Major = 4;
            Minor = 1;
            Revision = 600;
            BoardByte = (byte)(IsMaster ? 5 : 3);
            DspBoardType = 4;
            HardwareAvailable = 0x0003;
            SafeMajor = 4;
            SafeMinor = 1;
            SafeRevision = 300;
            ProtocolVersion = 3;
            IpBoardVersions = new ushort[] { 1, 2, 0, 1, 5, 12, 1, 0, 3 };
            LedPower = 0x01;
            LedStatus = 0x01;
        }

        /// <summary>
        /// [0] text, [1 random id, power u32, status u32] LEDs, [2] build version, [4] unit time,
        /// [6] protocol version, [7] IP board versions.
        /// </summary>
        private void HandleDebug(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            var reply = new PayloadWriter().U8(sub);
            switch (sub)
            {
                case 0:
                    reply.Text("stand-in unit " + Address + " running " + BuildVersion).U8(0);
                    break;
                case 1:
                    r.U16();
                    LedPower = r.U32();
                    LedStatus = r.U32();
                    break;
                case 2:
                    reply.U16(Build).U8(Major).U16(Minor).U16(Revision).U8(BoardByte)
                         .U16(HardwareAvailable).U8(SafeMajor).U8(SafeMinor).U16(SafeRevision).U8(DspBoardType);
                    break;
                case 4:
                    reply.U32(UnitTime);
                    break;
                case 6:
                    reply.U16(ProtocolVersion);
                    break;
                case 7:
                    reply.U8(BoardByte);
                    foreach (ushort part in IpBoardVersions)
                    {
                        reply.U16(part);
                    }
                    break;
                default:
                    return;
            }
            Reply(link, f, Cmd.DEBUG, reply);
        }
    }
}
