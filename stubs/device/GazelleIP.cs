// Device stand-in: a Gazelle IP master - DSP board type 5, with its network settings held in the settings table.
using System.Collections.Generic;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        /// <summary>
        /// Makes this unit a Gazelle IP master (call before the program connects): DSP board type
        /// 5, and the IP settings in the settings table - MAC, address, mask, gateway, three DNS
        /// servers (strings), DHCP flag, three client connections (hosts joined by commas, ports,
        /// timeouts, enable mask) and the admin password.
        /// </summary>
        public void MakeGazelleIPMaster()
        {
            lock (Sync)
            {
                DspBoardType = 5;
                var network = new Dictionary<ushort, byte[]>
                {
                    { 0x3C00, new byte[] { 0x00, 0x50, 0x2C, 0x20, 0x00, Address } }, // IP.MACAddress
                    { 0x3C01, FlashString("192.168.0.10") },                            // IP.IPAddress
                    { 0x3C02, FlashString("255.255.255.0") },                           // IP.SubnetMask
                    { 0x3C03, FlashString("") },                                        // IP.Gateway
                    { 0x3C04, FlashString("") },                                        // IP.DNS1
                    { 0x3C05, FlashString("") },                                        // IP.DNS2
                    { 0x3C06, FlashString("") },                                        // IP.DNS3
                    { 0x3C07, new byte[] { 0 } },                                       // IP.DHCPEnabled
                    { 0x4000, FlashString(",,") },                                      // ClientConnection.Address (three)
                    { 0x4001, FlashShorts(0, 0, 0) },                                   // ClientConnection.Port
                    { 0x4002, FlashShorts(900, 900, 900) },                             // ClientConnection.Interval
                    { 0x4005, new byte[] { 0 } },                                       // ClientConnection.Enable (mask)
                    { 0x4480, FlashString("installer") },                               // General.AdminPassword
                };
                foreach (KeyValuePair<ushort, byte[]> setting in network)
                {
                    Defaults[setting.Key] = setting.Value;
                    Settings[setting.Key] = (byte[])setting.Value.Clone();
                    StoredSettings[setting.Key] = (byte[])setting.Value.Clone();
                }
            }
        }
    }
}
