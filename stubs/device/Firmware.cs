// Device stand-in: PROGRAM command group - firmware update (init, erase, block load, status, commit, read back, abort).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        public const ushort ProgramOk = 1, ProgramError = 8;

        private Staging staging;

        /// <summary>The firmware image the unit holds, and the flash address it starts at.</summary>
        public byte[] FirmwareImage { get; set; }
        public uint FirmwareStartAddress { get; set; }

        /// <summary>Comment sent with the image last committed.</summary>
        public string FirmwareComment { get; set; }

        /// <summary>State reported by status, commit and abort.</summary>
        public ushort ProgramState { get; set; }

        /// <summary>True while an update has been started and not committed or aborted.</summary>
        public bool Programming { get { return staging != null; } }

        private sealed class Staging
        {
            public byte Build, Major;
            public ushort Minor, Revision, BlockSize;
            public uint Start;
            public string Comment;
            public byte[] Data;
            public bool[] Loaded;
        }

        private void InitFirmware()
        {
            FirmwareStartAddress = 0x00020000;
            FirmwareImage = Enumerable.Range(0, 0x10000).Select(i => (byte)(i * 31 + (i >> 8))).ToArray();
            FirmwareComment = "factory image";
            ProgramState = ProgramOk;
        }

        /// <summary>
        /// 0 init, 1 block [index u16, length u16, data], 2 abort, 3 commit, 4 status,
        /// 5 get [address u32, length u16], 6 erase [addresses u32...].
        /// </summary>
        private void HandleProgram(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            var reply = new PayloadWriter().U8(sub);
            switch (sub)
            {
                case 0:
                    var image = new Staging { Build = r.U8(), Major = r.U8(), Minor = r.U16(), Revision = r.U16(), Start = r.U32() };
                    uint size = r.U32();
                    image.BlockSize = r.U16();
                    r.U32(); // time stamp
                    r.U16(); // checksum
                    image.Comment = new string(r.Bytes(0x33).TakeWhile(b => b != 0).Select(b => (char)b).ToArray());
                    bool ok = size > 0 && size <= 0x1000000 && image.BlockSize > 0;
                    if (ok)
                    {
                        image.Data = Enumerable.Repeat((byte)0xFF, (int)size).ToArray();
                        image.Loaded = new bool[(size + image.BlockSize - 1) / image.BlockSize];
                        staging = image;
                        ProgramState = ProgramOk;
                    }
                    reply.U8(ok ? 1 : 0);
                    break;
                case 1:
                    ushort index = r.U16();
                    ushort length = r.U16();
                    byte[] data = r.Bytes(length);
                    bool fits = staging != null && index < staging.Loaded.Length && length <= staging.BlockSize
                        && (long)index * staging.BlockSize + length <= staging.Data.Length;
                    if (fits)
                    {
                        Array.Copy(data, 0, staging.Data, index * staging.BlockSize, length);
                        staging.Loaded[index] = true;
                    }
                    else
                    {
                        ProgramState = ProgramError;
                    }
                    reply.U8(fits ? 0 : 1).U16(index).U16(length);
                    break;
                case 2:
                    staging = null;
                    ProgramState = ProgramOk;
                    reply.U16(ProgramState);
                    break;
                case 3:
                    if (staging != null && staging.Loaded.All(loaded => loaded))
                    {
                        FirmwareImage = staging.Data;
                        FirmwareStartAddress = staging.Start;
                        FirmwareComment = staging.Comment;
                        Build = staging.Build;
                        Major = staging.Major;
                        Minor = staging.Minor;
                        Revision = staging.Revision;
                        staging = null;
                        ProgramState = ProgramOk;
                        AddDiagnostic(0x010003, FlashLong(FirmwareImage.Length));
                    }
                    else
                    {
                        ProgramState = ProgramError;
                    }
                    reply.U16(ProgramState);
                    break;
                case 4:
                    reply.U16(ProgramState);
                    break;
                case 5:
                    uint address = r.U32();
                    ushort count = r.U16();
                    byte[] source = staging != null ? staging.Data : FirmwareImage;
                    uint start = staging != null ? staging.Start : FirmwareStartAddress;
                    reply.U32(address);
                    if (address >= start && address - start < source.Length)
                    {
                        reply.Bytes(source.Skip((int)(address - start)).Take(count));
                    }
                    break;
                case 6:
                    var erased = new List<uint>();
                    while (r.Remaining >= 4)
                    {
                        uint block = r.U32();
                        if (staging != null && block >= staging.Start && block < staging.Start + staging.Data.Length
                            && (block - staging.Start) % staging.BlockSize == 0)
                        {
                            int offset = (int)(block - staging.Start);
                            for (int i = offset; i < Math.Min(offset + staging.BlockSize, staging.Data.Length); i++)
                            {
                                staging.Data[i] = 0xFF;
                            }
                            staging.Loaded[offset / staging.BlockSize] = false;
                            erased.Add(block);
                        }
                    }
                    foreach (uint block in erased)
                    {
                        reply.U32(block);
                    }
                    break;
                default:
                    return;
            }
            Reply(link, f, Cmd.PROGRAM, reply);
        }
    }
}
