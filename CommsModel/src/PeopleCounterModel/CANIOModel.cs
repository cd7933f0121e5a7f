using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorlaTia.BlackfinCore;
using System.Linq;
using UniversalModel;

namespace PeopleCounterModel
{
    /// <summary>
    /// Represents the configuration of a can io module.
    /// </summary>
    class CANIOModel
    {
        //Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        internal CANIOModel()
        {
            this.Channels = new List<CANIOChannelModel>();
            this.CANIOID = 0;
        }

        /// <summary>
        /// Resets the model back to factory defaults.
        /// </summary>
        internal void Reset()
        {
            this.CANIOID = 0;
            this.Channels.Clear();
        }

        internal bool HasCANIOChannelBeenDisabled(int channelID)
        {
            foreach (CANIOChannelModel canIOChannel in Channels)
            {
                // Returns true when a channel with this ID exists and is in the DISABLE state.
                if ((canIOChannel.ChannelID == channelID) && (canIOChannel.State == CANIOChannelModel.ChannelState.DISABLE))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the list of flashs settings and populates the fields as provided.
        /// </summary>
        /// <param name="entries">A list of flash settings.</param>
        /// <param name="buildVersion"></param>
        internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion)
        {
            if (entries == null)
            {
                throw new ArgumentNullException("entries", "entries can not be null");
            }

            //Test if the build version supports IO devices.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // Cross-joins every entry with every required key and counts the matches, so the
                // check fails when a required key is missing but also when a required key appears
                // more than once, since duplicates inflate the count past three.
                if (entries.SelectMany((BlackfinFlashEntry entry) =>
                {
                    return REQUIRED_FLASH_SETTING_IDS;
                }, (BlackfinFlashEntry entry, ushort required) =>
                {
                    return new { entry, required };
                }).Where((c) =>
                {
                    return c.entry.KeyID == c.required;
                }).Select((c) =>
                {
                    return c.entry;
                }).Count() != REQUIRED_FLASH_SETTING_IDS.Count)
                {
                    throw new System.InvalidOperationException("CANIOModel.ParseFlashSettings error matching required flash settings");
                }


                //Populate the CAN ID.
                this.CANIOID = FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_ID));

                //Get the list of channel configurations.
                List<Byte> bytes = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_CONFIG));

                //Get the set of pulse width gate settings.
                BlackfinFlashEntry pulseWidthGateEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_PWGATE);
                List<ushort> uShortElements = null;
                Dictionary<UInt16, Tuple<UInt16, UInt16>> channelToMinMaxPW = null;
                if (pulseWidthGateEntry != null && pulseWidthGateEntry.Data != null)
                {
                    uShortElements = FlashEntryHelpers.getUShortList(pulseWidthGateEntry);
                    channelToMinMaxPW = new Dictionary<ushort, Tuple<ushort, ushort>>();
                    // The gate entry is a flat list of triples (zero-based channel index, min,
                    // max). For example [0, 10, 500, 2, 20, 300] gates channels 1 and 3. A list
                    // whose length is not a multiple of three throws on the index past the end,
                    // and a repeated channel index throws from Dictionary.Add.
                    for (int i = 0; i < uShortElements.Count; i += 3)
                    {
                        channelToMinMaxPW.Add(uShortElements[i], new Tuple<UInt16, UInt16>(uShortElements[i + 1], uShortElements[i + 2]));
                    }
                }

                //Create and populate the channel configs.
                UInt16 channelID = 1;                
                // Channel IDs are one-based and come only from each byte's position in the config
                // entry, so the first byte is channel 1. Channels are appended to the existing
                // list, which is not cleared here.
                foreach (Byte b in bytes)
                {
                    //Read values.
                    CANIOChannelModel m = new CANIOChannelModel();
                    m.ChannelID = channelID;

                    // Input is tested before output, so a byte with both bits set reads as INPUT.
                    // A byte with neither bit set reads as DISABLE.
                    if ((b & CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED)
                        m.State = CANIOChannelModel.ChannelState.INPUT;
                    else if ((b & CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED)
                        m.State = CANIOChannelModel.ChannelState.OUTPUT;
                    else
                        m.State = CANIOChannelModel.ChannelState.DISABLE;

                    if ((b & CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED)
                        m.EnablePullUp = true;
                    else
                        m.EnablePullUp = false;

                    // A set polarity bit means NORMALLY_OPEN, even though that enum value is 0.
                    if ((b & CANIOChannelModel.CHANNEL_FLAG_POLARITY) == CANIOChannelModel.CHANNEL_FLAG_POLARITY)
                        m.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN;
                    else
                        m.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;

                    //Min Max PuseWidth Gates.
                    if (channelToMinMaxPW != null && channelToMinMaxPW.ContainsKey((UInt16)(channelID - 1)))
                    {
                        // Gates are looked up by channelID - 1 because the stored triples use
                        // zero-based indices. A channel with no triple keeps null gates.
                        m.MinPulseWidthGate = channelToMinMaxPW[(UInt16)(channelID - 1)].Item1;
                        m.MaxPulseWidthGate = channelToMinMaxPW[(UInt16)(channelID - 1)].Item2;
                    }

                    this.Channels.Add(m);
                    channelID++;
                }
            }
        }

        /// <summary>
        /// Creates a set of flash entries based on the current configuration of the model.
        /// </summary>
        /// <param name="buildVersion"></param>
        /// <returns></returns>
        internal List<BlackfinFlashEntry> CreateFlashEntries(string buildVersion)
        {
            List<BlackfinFlashEntry> flashSettings = new List<BlackfinFlashEntry>();
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                //Cam IO CAN ID.
                BlackfinFlashEntry canIOIDSetting = FlashEntryCreation.CreateByteFlashEntry((ushort)Flash_CANIO.FKE_CANIO_ID, this.CANIOID);

                //Channel Configuration
                BlackfinFlashEntry channelConfigSetting = null;
                BlackfinFlashEntry pulseWidthGates = null;

                // The config entry is always written as ten bytes, and unused slots stay 0, which
                // reads back as disabled channels. More than ten channels overflows this array.
                byte[] bytes = new byte[10];

                //Load the gates if any.
                List<UInt16> uGates = new List<ushort>();

                int offset = 0;
                foreach (CANIOChannelModel m in this.Channels)
                {
                    byte b = 0;
                    // DISABLE sets neither state bit, which matches how ParseFlashSettings maps a
                    // byte with neither bit.
                    if (m.State == CANIOChannelModel.ChannelState.INPUT)
                        b |= CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED;
                    else if (m.State == CANIOChannelModel.ChannelState.OUTPUT)
                        b |= CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED;

                    if (m.EnablePullUp == true)
                        b |= CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED;

                    if (m.Polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN)
                        b |= CANIOChannelModel.CHANNEL_FLAG_POLARITY;

                    //Gates if configured.
                    if (m.MaxPulseWidthGate != null)
                    {
                        if(m.MinPulseWidthGate != null)
                        {
                            // ChannelID is one-based, but the stored index is zero-based, matching
                            // the lookup in ParseFlashSettings.
                            uGates.Add((ushort)(m.ChannelID - 1));
                            uGates.Add(m.MinPulseWidthGate.Value);
                            uGates.Add(m.MaxPulseWidthGate.Value);
                        }
                    }

                    bytes[offset] = b;
                    offset++;
                }

                if(uGates.Count > 0)
                {
                    pulseWidthGates = FlashEntryCreation.CreateUShortArrayFlashEntry((ushort)Flash_CANIO.FKE_CANIO_PWGATE, uGates.ToArray());
                }else
                {
                    // With no gates, an entry with key size 0 and a one-byte buffer is still
                    // written, so key 14338 is always present for the required-keys check on the
                    // next read.
                    pulseWidthGates = new BlackfinFlashEntry();
                    pulseWidthGates.KeyID = (ushort)Flash_CANIO.FKE_CANIO_PWGATE;
                    pulseWidthGates.KeySize = 0;
                    pulseWidthGates.Data = new byte[1];
                }

                channelConfigSetting = FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_CANIO.FKE_CANIO_CONFIG, bytes);

                // All three required keys are emitted together. Writing only some of them would
                // make ParseFlashSettings throw on read-back.
                flashSettings.Add(canIOIDSetting);
                flashSettings.Add(channelConfigSetting);
                flashSettings.Add(pulseWidthGates);
            }            
            
            return flashSettings;
        }

        /// <summary>
        /// Gets the flash settings required by this model for the specified build version.
        /// </summary>
        /// <param name="buildVersion"></param>
        /// <returns></returns>
        internal static ReadOnlyCollection<UInt16> GetRequiredFlashSettings(string buildVersion)
        {
            // Builds at or below the minimum CAN IO version need no keys, so an empty list is
            // returned rather than null.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                return new ReadOnlyCollection<ushort>(REQUIRED_FLASH_SETTING_IDS);
            }
            return new ReadOnlyCollection<ushort>(new List<ushort>());
        }

        //Members
        /// <summary>
        /// The list of channel configurations.
        /// </summary>
        internal List<CANIOChannelModel> Channels { get; private set; }

        /// <summary>
        /// Get set the CAN ID for this device.
        /// </summary>
        internal Byte CANIOID { get; set; }

        //Class constants
        private static readonly List<UInt16> REQUIRED_FLASH_SETTING_IDS;

        //Constructor
        /// <summary>
        /// Static Constructor
        /// </summary>
        static CANIOModel()
        {
            // The order of the IDs does not matter to the match check in ParseFlashSettings, but
            // the count does.
            REQUIRED_FLASH_SETTING_IDS = new List<ushort>();
            REQUIRED_FLASH_SETTING_IDS.Add((UInt16)Flash_CANIO.FKE_CANIO_CONFIG);
            REQUIRED_FLASH_SETTING_IDS.Add((UInt16)Flash_CANIO.FKE_CANIO_ID);
            REQUIRED_FLASH_SETTING_IDS.Add((UInt16)Flash_CANIO.FKE_CANIO_PWGATE);
        }
    }

    /// <summary>
    /// Represents a configuration for a single CAN IO Channel.
    /// </summary>
    class CANIOChannelModel
    {
        //Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        internal CANIOChannelModel() { }

        #region Class constants
        //Class constants
        //Bit shifted flags for BYTE
        /// <summary>
        /// Flags value to indicate input is enabled.
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_INPUT_ENABLED = 0x01;

        /// <summary>
        /// Flags to indicate output is enabled.
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_OUTPUT_ENABLED = 0x02;

        /// <summary>
        /// Flag to indicate pull up is enabled.
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_PULLUP_ENABLED = 0x04;

        /// <summary>
        /// Flag to indciate polarity..
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_POLARITY = 0x08;

        /// <summary>
        /// Different channel states.
        /// </summary>
        internal enum ChannelState : int
        {
            INPUT = 0, //Default
            OUTPUT = 1,
            DISABLE = 2,
        };


        /// <summary>
        /// Polarity of a CANIO Input.
        /// </summary>
        internal enum CANIOPolarity : int
        {
            /// <summary>
            /// Normally open, input is triggered by HIGH->LOW voltage.
            /// </summary>
            NORMALLY_OPEN = 0,
            /// <summary>
            /// normally closed, input is triggered by LOW->HIGH voltage.
            /// </summary>
            NORMALLY_CLOSED = 1,
        };

        #endregion Class Constants

        //Properties

        /// <summary>
        /// Gets or sets the state of this channel.
        /// </summary>
        internal ChannelState State { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if we should pullup the channel.
        /// </summary>
        internal bool EnablePullUp { get; set; }

        /// <summary>
        /// Gets or sets the 1 based index of the channel.
        /// </summary>
        internal int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the polarity of this channel.
        /// </summary>
        internal CANIOPolarity Polarity { get; set; }

        /// <summary>
        /// Null means no minimum gate was read or set for this channel.
        /// </summary>
        internal UInt16? MinPulseWidthGate { get; set; }

        internal UInt16? MaxPulseWidthGate { get; set; }

        
    }
}
