// Device stand-in: WORLD_INFO command group - the unit's place in the world (master, position, coverage, slaves) and path maps.
using System;
using System.Linq;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        public const byte PathMapWidth = 16;

        public short MaxCoverage { get; set; }
        public short TypicalCoverage { get; set; }

        /// <summary>Path map (where people walked) and init map (where tracks started), width x width.</summary>
        public byte[] PathMap { get; set; }
        public byte[] InitMap { get; set; }

        private void InitWorld()
        {
            MaxCoverage = 400;
            TypicalCoverage = 300;
            PathMap = new byte[PathMapWidth * PathMapWidth];
            InitMap = new byte[PathMapWidth * PathMapWidth];
            for (int row = 0; row < PathMapWidth; row++)
            {
                for (int col = 0; col < PathMapWidth; col++)
                {
                    // A walkway down the middle of the view; tracks start at its two ends.
                    int fromCentre = Math.Abs(col * 2 - (PathMapWidth - 1));
                    PathMap[row * PathMapWidth + col] = (byte)Math.Max(0, 200 - fromCentre * 25 + Index * 3);
                    InitMap[row * PathMapWidth + col] = (byte)((row == 0 || row == PathMapWidth - 1) && fromCentre < 6 ? 40 : 0);
                }
            }
        }

        private PayloadWriter Placement(PayloadWriter payload)
        {
            payload.U8(IsMaster ? 1 : 0).U16(SettingAsShort(0x1801)).U16(SettingAsShort(0x1802)).U16(MaxCoverage).U16(TypicalCoverage);
            if (IsMaster)
            {
                payload.Bytes(network.Units.Where(u => u != this).Select(u => u.Address));
            }
            return payload.U8(0);
        }

        /// <summary>
        /// 0 all, 2 extended (build first), 3 map [type 1 path / 2 init, unit address] (the master
        /// answers for its nodes), 4 reset the path maps of every unit on the link.
        /// </summary>
        private void HandleWorldInfo(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            switch (sub)
            {
                case 0:
                    Reply(link, f, Cmd.WORLD_INFO, Placement(new PayloadWriter().U8(0)));
                    break;
                case 2:
                    Reply(link, f, Cmd.WORLD_INFO, Placement(new PayloadWriter().U8(2).U16(Build)));
                    break;
                case 3:
                    byte type = r.U8();
                    byte id = r.U8();
                    StandInUnit unit = id == Address ? this : network.Unit(id);
                    byte[] map = unit == null ? new byte[0] : type == 2 ? unit.InitMap : unit.PathMap;
                    byte width = (byte)(unit == null ? 0 : PathMapWidth);
                    Reply(link, f, Cmd.WORLD_INFO, new PayloadWriter().U8(3).U8(type).U8(id)
                        .U16(unit != null ? unit.SettingAsShort(0x1801) : 0).U16(unit != null ? unit.SettingAsShort(0x1802) : 0)
                        .U8(width).U8(map.Length > 0 ? map.Max() : 0).Bytes(map));
                    break;
                case 4:
                    foreach (StandInUnit each in network.Units)
                    {
                        Array.Clear(each.PathMap, 0, each.PathMap.Length);
                        Array.Clear(each.InitMap, 0, each.InitMap.Length);
                    }
                    Reply(link, f, Cmd.WORLD_INFO, new PayloadWriter().U8(4));
                    break;
            }
        }
    }
}
