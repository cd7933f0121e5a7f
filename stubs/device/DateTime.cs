// Device stand-in: DATETIME command group - the unit's clock (seconds since 2000-01-01 UTC) and its uptime.
using System;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        public static readonly DateTime Epoch2000 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private double clockOffsetSeconds;

        /// <summary>When the unit last booted.</summary>
        public DateTime BootTime { get; set; }

        /// <summary>The unit's clock, seconds since 2000-01-01 UTC; it runs on from the last set.</summary>
        public uint UnitTime
        {
            get { return (uint)((DateTime.UtcNow - Epoch2000).TotalSeconds + clockOffsetSeconds); }
            set { clockOffsetSeconds = value - (DateTime.UtcNow - Epoch2000).TotalSeconds; }
        }

        public ulong UptimeSeconds { get { return (ulong)(DateTime.UtcNow - BootTime).TotalSeconds; } }

        private void InitClock()
        {
            // Units that have been up a while, with clocks a few seconds off the PC's.
            BootTime = DateTime.UtcNow.AddHours(-(26 + Index));
            clockOffsetSeconds = -7 - Index;
        }

        /// <summary>[0, 0 u32] get -> [0, time u32]; [1, time u32] set -> [1].</summary>
        private void HandleDateTime(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            uint time = r.U32();
            if (sub == 0)
            {
                Reply(link, f, Cmd.DATETIME, new PayloadWriter().U8(0).U32(UnitTime));
            }
            else if (sub == 1)
            {
                UnitTime = time;
                Reply(link, f, Cmd.DATETIME, new PayloadWriter().U8(1));
            }
        }
    }
}
