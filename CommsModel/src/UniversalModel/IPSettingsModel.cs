/*
 * Holds the IP configuration of one device (MAC, version, password, DHCP flag, addresses, DNS
 * servers and client connection entries) and moves it to and from the unit that master refers to.
 * Reading and saving branch on master.UnitGen: the Cheetah path exchanges a single ColdfireData
 * settings object, the Gazelle path a set of numbered flash entries, and any other generation
 * throws. Both parse paths call Reset first, so a field that is missing or unparsable on the
 * device ends up with a default rather than a value left from an earlier read. The static
 * validators return a pass flag with a message, and the save path runs some of them and throws
 * before any comms if one fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace UniversalModel
{
    internal class IPSettingsModel
    {
        #region Helper Classes

        /// <summary>
        /// One client connection target. The Gazelle parser fills either ClientIPAddress or
        /// ClientHostname, and the Gazelle save writes the hostname only when ClientIPAddress is
        /// null, so a non-null address takes priority.
        /// </summary>
        internal class ClientConfigSettings
        {
            public System.Net.IPAddress ClientIPAddress { get; set; }
            public string ClientHostname { get; set; }
            public UInt16 ClientPort { get; set; }
            public uint ClientTimeout { get; set; }
            public bool ClientEnabled { get; set; }
        }

        #endregion

        /// <summary>
        /// master is the device state that the comms tasks run against and that the get callbacks
        /// read from. Every property except the list stays null or false until Reset runs at the
        /// start of a successful read.
        /// </summary>
        internal IPSettingsModel(CommsModel.CommsObjectState master, CommsModel.CommsManager commsManager)
        {
            this.master = master;
            this.commsManager = commsManager;
            this.ClientConfigSettingsList = new List<ClientConfigSettings>();
        }

        #region Properties

        public string MACAddress { get; private set; }
        public string Version { get; private set; }
        public string Password { get; set; }
        public bool DHCPEnabled { get; set; }
        public System.Net.IPAddress IPAddress { get; set; }
        public System.Net.IPAddress SubnetMask { get; set; }
        public System.Net.IPAddress Gateway { get; set; }
        public System.Net.IPAddress DNS1 { get; set; }
        public System.Net.IPAddress DNS2 { get; set; }
        public System.Net.IPAddress DNS3 { get; set; }
        /// <summary>
        /// A Gazelle read always produces three entries and a Cheetah read produces one. The
        /// Cheetah save reads only index 0, and the Gazelle save handles at most three.
        /// </summary>
        public List<ClientConfigSettings> ClientConfigSettingsList { get; set; }

        #endregion

        #region Validation

        /// <summary>
        /// Accepts 1 to 10 ASCII letters or digits, so an empty string, spaces and punctuation
        /// fail. The lazy quantifier changes nothing because of the anchors. A null password makes
        /// Regex.IsMatch throw ArgumentNullException instead of returning false. Item2 is null on
        /// success.
        /// </summary>
        internal static Tuple<bool, string> ValidatePassword(string password)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(password, @"^([a-zA-Z0-9]{1,10}?)$"))
            {
                return new Tuple<bool, string>(false, "Password not in correct format");
            }

            return new Tuple<bool, string>(true, null);
        }

        internal static Tuple<bool, string> ValidateSubnetMask(System.Net.IPAddress subnetMask)
        {
            if (subnetMask != null)
            {
                byte[] bytes = subnetMask.GetAddressBytes();

                bool foundOneBit = false;

                for (int i = 3; i >= 0; i--)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        // j = 0 is the least significant bit and i counts down, so the bits are
                        // visited from the lowest bit of the address toward the highest.
                        bool bit = ((bytes[i] >> j) & 1) == 1;

                        //once we have found a one bit
                        if (foundOneBit)
                        {
                            //any following zero bit is invalid
                            if (bit == false)
                            {
                                return new Tuple<bool, string>(false, "The subnet mask is invalid");
                            }
                        }

                        // Once this is true it can only be set true again, because a zero bit
                        // after a one returns at once.
                        foundOneBit = bit;
                    }
                }
            }

            return new Tuple<bool, string>(true, null);
        }

        /// <summary>
        /// The regex check runs before TryParse because TryParse alone also accepts shortened forms
        /// such as a single number. Null text makes the regex call throw ArgumentNullException.
        /// </summary>
        internal static Tuple<bool, string> ValidateSubnetMask(string subnetMask)
        {
            System.Net.IPAddress address = null;

            if (!ValidateTheIPAddress(subnetMask) || !System.Net.IPAddress.TryParse(subnetMask, out address))
            {
                return new Tuple<bool, string>(false, "Subnet Mask must be set and valid if DHCP is disabled");
            }

            return ValidateSubnetMask(address);
        }

        /// <summary>
        /// When DHCP is enabled this always passes, whatever the addresses are. When DHCP is off,
        /// both addresses must be non-null and the mask must be contiguous. The address itself is
        /// not checked beyond being an IPAddress.
        /// </summary>
        internal static Tuple<bool, string> ValidateAddress(bool dhcpEnabled, System.Net.IPAddress address, System.Net.IPAddress subnetMask)
        {
            if (!dhcpEnabled)
            {
                if (address == null || subnetMask == null)
                {
                    return new Tuple<bool, string>(false, "IP Address and Subnet Mask must be set and valid if DHCP is disabled");
                }

                Tuple<bool, string> result = ValidateSubnetMask(subnetMask);

                if (!result.Item1)
                {
                    return new Tuple<bool, string>(false, "IP Address and Subnet Mask must be set and valid if DHCP is disabled");
                }
            }

            return new Tuple<bool, string>(true, null);
        }

        /// <summary>
        /// Validation requires special cases for Ip Address and Subnet Mask as the block is shared.
        /// For example, it is valid to submit the Subnet but not the Address.
        /// </summary>
        /// <param name="dhcpEnabled"></param>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        internal static Tuple<bool, string> ValidateAddress(bool dhcpEnabled, string address, string subnetMask)
        {            
            // When DHCP is on, short-circuiting skips both parses, so both objects stay null. The
            // object overload then passes on the DHCP flag alone, which means null or empty
            // strings are accepted in that case.
            System.Net.IPAddress addressObj = null;
            System.Net.IPAddress subnetObj = null;

            //If DHCP is disabled, the following is required:
            //Valid address
            //Valid Subnet
            if (!dhcpEnabled && (!ValidateTheIPAddress(address) || !System.Net.IPAddress.TryParse(address, out addressObj)))
            {
                return new Tuple<bool, string>(false, "IP Address must be set and valid if DHCP is disabled");
            }

            if (!dhcpEnabled && (!ValidateTheIPAddress(subnetMask) || !System.Net.IPAddress.TryParse(subnetMask, out subnetObj)))
            {
                return new Tuple<bool, string>(false, "Subnet Mask must be set and valid if DHCP is disabled");
            }

            return ValidateAddress(dhcpEnabled, addressObj, subnetObj);
        }

        /// <summary>
        /// The gateway is optional: null, empty or whitespace passes, and anything else must be a
        /// full dotted quad. The DHCP flag is not consulted. Success returns string.Empty rather
        /// than null, unlike the other validators.
        /// </summary>
        internal static Tuple<bool, string> ValidateGateway(string gateway)
        {
            System.Net.IPAddress gatewayObj = null;

            if (string.IsNullOrWhiteSpace(gateway))
            {
                return new Tuple<bool, string>(true, string.Empty);
            }
            else if (!ValidateTheIPAddress(gateway) || !System.Net.IPAddress.TryParse(gateway, out gatewayObj))
            {
                return new Tuple<bool, string>(false, "If gateway is used it must valid when the DHCP is disabled");
            }

            return new Tuple<bool, string>(true, string.Empty);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The result arrives through completedCallback, which may be null. Properties are
        /// refreshed only on PASS; on any other result the previous values remain. An unsupported
        /// generation throws synchronously, before any task is queued.
        /// </summary>
        internal void GetIPSettingsFromDeviceAsync(Action<CommsModel.CommsTaskResult> completedCallback)
        {
            if (this.master.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Cheetah)
            {
                var taskQueue = new CommsModel.PerTaskCommsTaskQueue<CommsModel.NonSequentialCommsTaskQueueRunner, CommsModel.NonSequentialCommsTaskQueueRunnerFactory>();

                taskQueue.AddTask(new CommsModel.GetColdfireSettings());

                commsManager.ExecuteCommsTaskQueueWithPayload(
                        taskQueue,
                        new List<CommsModel.CommsObjectState>() { this.master },
                        (result, deviceErrors, payloads) =>
                        {
                            if (result == CommsModel.CommsTaskResult.PASS)
                            {
                                // Parses the settings held on master rather than the payloads
                                // passed to the callback, which are ignored.
                                this.ParseColdfireData(this.master.ColdfireSettings);
                            }

                            if (completedCallback != null)
                            {
                                completedCallback(result);
                            }
                        });
            }
            else if (this.master.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Gazelle)
            {
                var taskQueue = new CommsModel.PerTaskCommsTaskQueue<CommsModel.NonSequentialCommsTaskQueueRunner, CommsModel.NonSequentialCommsTaskQueueRunnerFactory>();

                //This will retrieve all of the configuration flash entires and make them available on the
                //client object state.
                //We then use these to pull out what we need
                taskQueue.AddTask(new CommsModel.GetAllFlashCommsTask());

                commsManager.ExecuteCommsTaskQueue(taskQueue,
                        new List<CommsModel.CommsObjectState>() { this.master },
                        (result, errors) =>
                        {
                            if (result == CommsModel.CommsTaskResult.PASS)
                            {
                                // Parses master.FlashEntries, which the existing comment above
                                // says the flash task makes available on the object state.
                                this.ParseGazelleIPFlashEntries(this.master.FlashEntries);
                            }

                            if (completedCallback != null)
                            {
                                completedCallback(result);
                            }
                        });
            }
            else
            {
                throw new InvalidOperationException("Unit type not supported");
            }
        }

        /// <summary>
        /// Validation throws synchronously, before any comms start. Gateway, DNS and client entries
        /// are not checked. A null Password makes ValidatePassword throw ArgumentNullException. A
        /// null SubnetMask passes ValidateSubnetMask but fails ValidateAddress when DHCP is off.
        /// </summary>
        internal void SaveIPSettingsToDeviceAsync(Action<CommsModel.CommsTaskResult> completedCallback)
        {
            //run a basic validation before saving the data
            if (!ValidatePassword(this.Password).Item1 ||
                !ValidateSubnetMask(this.SubnetMask).Item1 ||                
                !ValidateAddress(this.DHCPEnabled, this.IPAddress, this.SubnetMask).Item1)
            {
                throw new InvalidOperationException("Cannot save settings which do not pass all validation tests");
            }

            if (this.master.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Cheetah)
            {
                var taskQueue = new CommsModel.PerTaskCommsTaskQueue<CommsModel.NonSequentialCommsTaskQueueRunner, CommsModel.NonSequentialCommsTaskQueueRunnerFactory>();

                // CreateColdfireData reads ClientConfigSettingsList[0], so the list must hold at
                // least one entry, as it does after a successful Cheetah read.
                var data = this.CreateColdfireData();

                taskQueue.AddTask(new CommsModel.SetColdfireSettingsCommsTask(data));

                commsManager.ExecuteCommsTaskQueueWithPayload(
                        taskQueue,
                        new List<CommsModel.CommsObjectState>() { this.master },
                        (result, deviceErrors, payloads) =>
                        {
                            if (completedCallback != null)
                            {
                                completedCallback(result);
                            }
                        });
            }
            else if (this.master.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Gazelle)
            {
                // The whole IP block is rebuilt on every save, so every field is written again,
                // not only the ones that changed.
                var taskQueue = CommsModel.CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(this.CreateGazelleIPFlashEntries());

                commsManager.ExecuteCommsTaskQueue(taskQueue,
                        new List<CommsModel.CommsObjectState>() { this.master },
                        (result, errors) =>
                        {
                            if (completedCallback != null)
                            {
                                completedCallback(result);
                            }
                        });
            }
            else
            {
                throw new InvalidOperationException("Unit type not supported");
            }
        }

        /// <summary>
        /// Every field is looked up by its flash key. Address text that does not parse keeps the
        /// Reset value: the default IP and mask, or null for the gateway and DNS.
        /// </summary>
        internal void ParseGazelleIPFlashEntries(IEnumerable<DorlaTia.BlackfinCore.BlackfinFlashEntry> flashEntries)
        {
            //We need to ensure that we start the data with defaults
            //Default IP at 192.168.0.10, subnet 255.255.255.0, DHCP disabled
            this.Reset();

            //MAC Data
            var macData = PeopleCounterModel.FlashEntryHelpers.getByteList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_MACADDRESS));
            // BitConverter.ToString gives hyphen-separated upper-case hex pairs; for example,
            // bytes 0x0A, 0xFF become "0A-FF".
            this.MACAddress = BitConverter.ToString(macData.ToArray());

            //version. Not supported by gazelle so set to empty
            this.Version = string.Empty;

            //Password
            var password = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_BF518General.FKE_BF518_GENERAL_ADMINPASSWORD));
            this.Password = password;

            //DHCP
            var dhcp = PeopleCounterModel.FlashEntryHelpers.getByte(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DHCP_ENABLED)) == 1 ? true : false;
            // Only a stored byte of exactly 1 means enabled; 0, 2 or any other value reads as
            // disabled.
            this.DHCPEnabled = dhcp;

            //IP Address
            string addressSetting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_IPADDRESS));
            // Null or unparsable text keeps the address set by Reset.
            this.IPAddress = this.ParseIPAddress(addressSetting, this.IPAddress);

            //Subnet Mask
            string subnetMaskSetting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_SUBNET));
            this.SubnetMask = ParseIPAddress(subnetMaskSetting, this.SubnetMask);

            //Gateway
            string gatewaySetting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_GATEWAY));
            this.Gateway = this.ParseIPAddress(gatewaySetting, this.Gateway);

            //DNS 1
            string dns1Setting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS1));
            this.DNS1 = this.ParseIPAddress(dns1Setting, this.DNS1);

            //DNS 2
            string dns2Setting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS2));
            this.DNS2 = this.ParseIPAddress(dns2Setting, this.DNS2);

            //DNS 3
            string dns3Setting = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS3));
            this.DNS3 = this.ParseIPAddress(dns3Setting, this.DNS3);

            //Now parse the client settings. This is one value which has been duplicated into three distinct flash entries
            //We need to make this into three distinct blocks
            var combinedArray = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_ADDRESS)).Split(new char[] {','});
            // The loop below indexes the ports and timeouts at 0 to 2, so each entry must hold at
            // least three values or the indexing throws. Splitting the address text "a,b" gives
            // only two pieces, so the third client receives a null address.
            var combinedPortsArray = PeopleCounterModel.FlashEntryHelpers.getUShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_PORT));
            // The timeout entry is looked up by a numeric key instead of an enum member.
            // CreateGazelleIPFlashEntries writes the same key, so the two must change together.
            var combinedTimeouts = PeopleCounterModel.FlashEntryHelpers.getUShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 16386));
            Byte enableMask = PeopleCounterModel.FlashEntryHelpers.getByte(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_ENABLE));

            for (int i = 0; i < 3; ++i)
            {
                var clientConfigEntry = new ClientConfigSettings();

                //Because this is a ClientIP/ClientHostName, we need to parse it differently
                string address = combinedArray.ElementAtOrDefault(i);

                System.Net.IPAddress ipAdrress;

                if (address != null && System.Net.IPAddress.TryParse(address, out ipAdrress))
                {
                    clientConfigEntry.ClientIPAddress = ipAdrress;
                    clientConfigEntry.ClientHostname = string.Empty;
                }
                else
                {
                    clientConfigEntry.ClientHostname = address;
                    clientConfigEntry.ClientIPAddress = null;
                }

                //port number
                clientConfigEntry.ClientPort = combinedPortsArray[i];

                //timeout
                clientConfigEntry.ClientTimeout = combinedTimeouts[i];

                //enabled
                switch (i)
                {
                    case 0:
                        // Bit i of the mask enables client i; for example, 0x05 enables clients 0
                        // and 2 and disables client 1.
                        clientConfigEntry.ClientEnabled = ((enableMask & 0x01) == 0x01);
                        break;
                    case 1:
                        clientConfigEntry.ClientEnabled = ((enableMask & 0x02) == 0x02);
                        break;
                    case 2:
                        clientConfigEntry.ClientEnabled = ((enableMask & 0x04) == 0x04);
                        break;
                    default:
                        break;
                }

                //Add to our list
                this.ClientConfigSettingsList.Add(clientConfigEntry);
            }
        }

        #endregion

        /// <summary>
        /// Shared device state: the get callbacks read its ColdfireSettings or FlashEntries, and
        /// CreateColdfireData passes its ColdfireSettings to the new data object.
        /// </summary>
        private CommsModel.CommsObjectState master;
        private CommsModel.CommsManager commsManager;

        #region Private Methods

        /// <summary>
        /// Each octet alternative covers 0-9, 10-99, 100-199, 200-249 and 250-255, so "256" and the
        /// leading-zero "01" fail. Three dotted octets plus a final one are required. Null input
        /// throws ArgumentNullException.
        /// </summary>
        private static bool ValidateTheIPAddress(string ipaddress)
        {
            var match = System.Text.RegularExpressions.Regex.Match(ipaddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");

            if (match.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing the list matters because both parse paths append to it; without the clear,
        /// repeated reads would pile up entries. The gateway and DNS servers have no default. The
        /// password gets a fixed default value.
        /// </summary>
        private void Reset()
        {
            this.MACAddress = string.Empty;
            this.Version = string.Empty;
            this.Password = "installer";
            this.DHCPEnabled = false;
            this.IPAddress = System.Net.IPAddress.Parse("192.168.0.10");
            this.SubnetMask = System.Net.IPAddress.Parse("255.255.255.0");
            this.Gateway = null;
            this.DNS1 = null;
            this.DNS2 = null;
            this.DNS3 = null;
            this.ClientConfigSettingsList.Clear();
        }

        private void ParseColdfireData(DorlaTia.BlackfinCore.ColdfireData data)
        {
            //We need to ensure that we start the data with defaults
            //Default IP at 192.168.0.10, subnet 255.255.255.0, DHCP disabled
            this.Reset();

            //We only need to parse the first client configuration because that is all the Blackfin has
            this.MACAddress = data.MacAddress;
            this.Version = data.Version;
            this.Password = data.Password;
            // A null DHCP value keeps the Reset default of false. Port, timeout and enable below
            // follow the same pattern against a new entry's zero or false values.
            this.DHCPEnabled = data.DHCP != null ? (bool)data.DHCP : this.DHCPEnabled;
            this.IPAddress = this.ParseIPAddress(data.IPAddress, this.IPAddress);
            this.SubnetMask = this.ParseIPAddress(data.SubnetMask, this.SubnetMask);
            this.Gateway = this.ParseIPAddress(data.Gateway, this.Gateway);
            this.DNS1 = this.ParseIPAddress(data.DNS1, this.DNS1);
            this.DNS2 = this.ParseIPAddress(data.DNS2, this.DNS2);
            this.DNS3 = this.ParseIPAddress(data.DNS3, this.DNS3);

            var clientConfigEntry = new ClientConfigSettings();

            // The fallback is the new entry's null, so a missing or unparsable client IP leaves
            // ClientIPAddress null. The hostname is copied as is, so on this path both values can
            // be set.
            clientConfigEntry.ClientIPAddress = this.ParseIPAddress(data.CIPAddress, clientConfigEntry.ClientIPAddress);
            clientConfigEntry.ClientHostname = data.CHostname;
            clientConfigEntry.ClientPort = data.CPort != null ? (UInt16)data.CPort : clientConfigEntry.ClientPort;
            clientConfigEntry.ClientTimeout = data.CTimeout != null ? (UInt32)data.CTimeout : clientConfigEntry.ClientTimeout;
            clientConfigEntry.ClientEnabled = data.CEnable != null ? (bool)data.CEnable : clientConfigEntry.ClientEnabled;

            this.ClientConfigSettingsList.Add(clientConfigEntry);
        }

        /// <summary>
        /// Returns the fallback when the text is null or rejected by TryParse, as with "" or "abc".
        /// TryParse writes null into its out parameter on failure, which is why the fallback is
        /// assigned again. The stricter dotted-quad regex is not applied here, so any form TryParse
        /// accepts is taken.
        /// </summary>
        private System.Net.IPAddress ParseIPAddress(string address, System.Net.IPAddress fallback)
        {
            System.Net.IPAddress ipAddress = fallback;

            if (address != null && !System.Net.IPAddress.TryParse(address, out ipAddress))
            {
                ipAddress = fallback;
            }

            return ipAddress;
        }

        /// <summary>
        /// master.ColdfireSettings is passed to the constructor, and the initializer overrides only
        /// the fields listed. Null addresses become empty strings. Only the first client entry is
        /// sent.
        /// </summary>
        private DorlaTia.BlackfinCore.ColdfireData CreateColdfireData()
        {
            var data = new DorlaTia.BlackfinCore.ColdfireData(this.master.ColdfireSettings)
            {
                Password = this.Password,
                DHCP = this.DHCPEnabled,
                IPAddress = this.IPAddress != null ? this.IPAddress.ToString() : string.Empty,
                SubnetMask = this.SubnetMask != null ? this.SubnetMask.ToString() : string.Empty,
                Gateway = this.Gateway != null ? this.Gateway.ToString() : string.Empty,
                DNS1 = this.DNS1 != null ? this.DNS1.ToString() : string.Empty,
                DNS2 = this.DNS2 != null ? this.DNS2.ToString() : string.Empty,
                DNS3 = this.DNS3 != null ? this.DNS3.ToString() : string.Empty,
                CIPAddress = this.ClientConfigSettingsList[0].ClientIPAddress != null ? this.ClientConfigSettingsList[0].ClientIPAddress.ToString() : string.Empty,
                CHostname = this.ClientConfigSettingsList[0].ClientHostname,
                CPort = this.ClientConfigSettingsList[0].ClientPort,
                CTimeout = this.ClientConfigSettingsList[0].ClientTimeout,
                CEnable = this.ClientConfigSettingsList[0].ClientEnabled
            };

            return data;
        }

        /// <summary>
        /// The entries are built in a fixed order: password, DHCP, addresses and DNS, then the
        /// combined client address string, ports, timeouts and enable mask.
        /// </summary>
        private IEnumerable<DorlaTia.BlackfinCore.BlackfinFlashEntry> CreateGazelleIPFlashEntries()
        {
            var entries = new List<DorlaTia.BlackfinCore.BlackfinFlashEntry>();

            //Password
            var passwordEntry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_BF518General.FKE_BF518_GENERAL_ADMINPASSWORD, this.Password);
            entries.Add(passwordEntry);

            //DHCP
            var dhcpEntry = PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DHCP_ENABLED, this.DHCPEnabled ? (byte)1 : (byte)0);
            entries.Add(dhcpEntry);

            //when passing NULL value for any value on this screen whilst dhcp is enabled, the NULL value is saved to the device, of course
            //this will cause the device to stop responding. So when passed a NULL, save empty strings instead.
            //IP Address
            var ipaddressEntry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_IPADDRESS, this.IPAddress != null ? this.IPAddress.ToString() : string.Empty);
            entries.Add(ipaddressEntry);

            //Subnet
            var subnetEntry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_SUBNET, this.SubnetMask != null ? this.SubnetMask.ToString() : string.Empty);
            entries.Add(subnetEntry);

            //Gateway
            var gatewayEntry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_GATEWAY, this.Gateway != null ? this.Gateway.ToString() : string.Empty);
            entries.Add(gatewayEntry);

            //DNS1
            var dns1Entry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS1, this.DNS1 != null ? this.DNS1.ToString() : string.Empty);
            entries.Add(dns1Entry);

            //DNS2
            var dns2Entry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS2, this.DNS2 != null ? this.DNS2.ToString() : string.Empty);
            entries.Add(dns2Entry);

            //DNS3
            var dns3Entry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_IP.FKE_IP_DNS3, this.DNS3 != null ? this.DNS3.ToString() : string.Empty);
            entries.Add(dns3Entry);

            // Bit n is set when client n is enabled. With fewer than three entries, the remaining
            // slots stay null or 0 with their bits clear. A fourth entry would index past the
            // three-element arrays and throw IndexOutOfRangeException.
            Byte enableMask = 0x00;

            string[] ipAddressOrHostAddressArray = new string[3];
            UInt16[] portArray = new UInt16[3];
            UInt16[] timeoutArray = new UInt16[3];

            int index = 0;

            foreach (var clientConfig in this.ClientConfigSettingsList)
            {
                //This is going to be either an IP Address or a Hostname
                //which ever it is, we need to convert it to a string
                if (clientConfig.ClientIPAddress == null)
                {
                    ipAddressOrHostAddressArray[index] = clientConfig.ClientHostname;
                }
                else
                {
                    ipAddressOrHostAddressArray[index] = clientConfig.ClientIPAddress.ToString();
                }

                portArray[index] = clientConfig.ClientPort;
                // The uint-to-ushort cast truncates in the default unchecked context; for example,
                // 70000 becomes 4464.
                timeoutArray[index] = (UInt16)clientConfig.ClientTimeout;

                switch (index)
                {
                    case 0:
                        if (clientConfig.ClientEnabled)
                        {
                            enableMask |= 0x01;
                        }
                        break;
                    case 1:
                        if (clientConfig.ClientEnabled)
                        {
                            enableMask |= 0x02;
                        }
                        break;
                    case 2:
                        if (clientConfig.ClientEnabled)
                        {
                            enableMask |= 0x04;
                        }
                        break;
                    default:
                        break;
                }

                ++index;
            }

            var combinedString = ipAddressOrHostAddressArray[0] + "," + ipAddressOrHostAddressArray[1] + "," + ipAddressOrHostAddressArray[2];
            var combinedStringEntry = PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_ADDRESS, combinedString);
            entries.Add(combinedStringEntry);

            var portEntry = PeopleCounterModel.FlashEntryCreation.CreateUShortArrayFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_PORT, portArray);
            entries.Add(portEntry);

            var timeoutEntry = PeopleCounterModel.FlashEntryCreation.CreateUShortArrayFlashEntry(16386, timeoutArray);
            entries.Add(timeoutEntry);

            var enableEntry = PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry((ushort)DorlaTia.BlackfinCore.Flash_ClientConnection.FKE_CLIENTCON_ENABLE, enableMask);
            entries.Add(enableEntry);

            return entries;
        }

        #endregion
    }
}
