// Device stand-in: RESET_UNIT command group - unit reboot and IP board reset after the requested delay.
using System;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        /// <summary>How many times the IP board was reset.</summary>
        public int IpBoardResets { get; set; }

        /// <summary>[0, delay s] resets the unit, [6, delay s] the IP board; acknowledged at once ([1] / [7]).</summary>
        private void HandleReset(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            byte delay = r.U8();
            if (sub != 0 && sub != 6)
            {
                return;
            }
            Reply(link, f, Cmd.RESET_UNIT, new PayloadWriter().U8(sub + 1));
            if (sub == 0)
            {
                After(delay * 1000, Reboot);
            }
            else
            {
                After(delay * 1000, () => IpBoardResets++);
            }
        }

        /// <summary>
        /// A reboot reloads the settings written to flash (unwritten changes are lost), stops
        /// streaming, restarts the uptime and announces the unit again.
        /// </summary>
        public void Reboot()
        {
            lock (Sync)
            {
                RebootCount++;
                BootTime = DateTime.UtcNow;
                Settings = Copy(StoredSettings);
                short address = SettingAsShort(1);
                if (address >= 1 && address <= 125)
                {
                    Address = (byte)address;
                }
                ActiveTableEntries.Clear();
                LedPower = 0x01;
                LedStatus = 0x01;
                staging = null;
                DiagnosticFirst = DiagnosticNext;
                AddDiagnostic(0x010002, new byte[] { RebootCount });
                Announce(Cmd.REPORT_EXISTENCE, new PayloadWriter().U8(0).U16(RandomId));
            }
        }
    }
}
