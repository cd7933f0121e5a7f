// Device stand-in: FILESYSTEM command group - directory contents, file information and file data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        /// <summary>Directories: Bluetooth log in RAM and on SD, scheduled and DVR video tables (VDT) and data (VDF).</summary>
        public const byte DirBluetoothRam = 0x00, DirBluetoothSd = 0x80, DirScheduledVdt = 0x81, DirScheduledVdf = 0x82, DirDvrVdt = 0x83, DirDvrVdf = 0x84;

        /// <summary>Further files by (directory, file id); the logs and recordings are files too.</summary>
        public Dictionary<Tuple<byte, ushort>, byte[]> Files { get; private set; }

        private void InitFiles()
        {
            Files = new Dictionary<Tuple<byte, ushort>, byte[]>();
        }

        /// <summary>The file's bytes, or null when there is no such file.</summary>
        public byte[] FileData(byte dir, ushort id)
        {
            byte[] data;
            if (Files.TryGetValue(Tuple.Create(dir, id), out data))
            {
                return data;
            }
            if ((dir == DirBluetoothRam || dir == DirBluetoothSd) && id == 0)
            {
                return BluetoothLogFile(dir == DirBluetoothRam ? 0 : 1);
            }
            StandInVideoSession session = VideoSessions.FirstOrDefault(s => s.Id == id);
            if (session != null && dir == DirScheduledVdt)
            {
                return SessionIndexTable(session);
            }
            if (session != null && dir == DirScheduledVdf)
            {
                return SessionData(session);
            }
            return null;
        }

        public List<ushort> DirectoryFiles(byte dir)
        {
            var ids = Files.Keys.Where(k => k.Item1 == dir).Select(k => k.Item2).ToList();
            if (dir == DirBluetoothRam || dir == DirBluetoothSd)
            {
                ids.Add(0);
            }
            if (dir == DirScheduledVdt || dir == DirScheduledVdf)
            {
                ids.AddRange(VideoSessions.Select(s => (ushort)s.Id));
            }
            return ids.Distinct().OrderBy(id => id).ToList();
        }

        /// <summary>
        /// 0 [dir, first id u16, max u16] -> [1, dir, count u16, ids...]; 2 [dir, id] -> [3, dir,
        /// id, start u32, size u32]; 4 [dir, id, address u32, length u32] -> [5, dir, id,
        /// address, data] or, past the end, [6, id u24, address, bytes available u32].
        /// </summary>
        private void HandleFilesystem(Link link, Frame f, PayloadReader r)
        {
            CatchUpRecordings();
            byte sub = r.U8();
            byte dir = r.U8();
            if (sub == 0)
            {
                ushort firstId = r.U16();
                ushort max = r.U16();
                List<ushort> ids = DirectoryFiles(dir);
                var reply = new PayloadWriter().U8(1).U8(dir).U16(ids.Count);
                foreach (ushort id in ids.Where(id => id >= firstId).Take(max))
                {
                    reply.U16(id);
                }
                Reply(link, f, Cmd.FILESYSTEM, reply);
            }
            else if (sub == 2)
            {
                ushort id = r.U16();
                byte[] data = FileData(dir, id);
                Reply(link, f, Cmd.FILESYSTEM, new PayloadWriter().U8(3).U8(dir).U16(id).U32(0).U32(data != null ? (uint)data.Length : 0));
            }
            else if (sub == 4)
            {
                ushort id = r.U16();
                uint address = r.U32();
                uint length = r.U32();
                byte[] data = FileData(dir, id);
                if (data != null && address <= data.Length)
                {
                    var reply = new PayloadWriter().U8(5).U8(dir).U16(id).U32(address);
                    reply.Bytes(data.Skip((int)address).Take((int)Math.Min(length, 16384)));
                    Reply(link, f, Cmd.FILESYSTEM, reply);
                }
                else
                {
                    Reply(link, f, Cmd.FILESYSTEM, new PayloadWriter().U8(6).U24BE(id).U32(address).U32(data != null ? (uint)data.Length : 0));
                }
            }
        }
    }
}
