/*
 * Converts a people counter's Bluetooth settings between flash entries and a BluetoothSettings
 * object. ParseFlashEntries first checks that the mode, beacon and SPP timeout keys are present.
 * It then splits the mode word into a classic octet and a low-energy octet, and rebuilds the
 * beacon UUID from eight 16-bit words followed by major, minor, tx power, ad interval and ad
 * timeout. CreateFlashEntries packs the settings back into the same three entries using the same
 * layout, so parsing what it produces gives back the same settings.
 */
namespace UniversalModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using DorlaTia.BlackfinCore;
    using PeopleCounterModel;

    /// <summary>
    /// model holding the bluetooth settings of a people counter
    /// </summary>
    internal class BluetoothModel
    {
        // classic settings = 1st octet
        private const ushort ClassicMask = 0x00FF;

        // lowenergy settings = 2nd octet
        private const ushort LowPowerMask = 0xFF00;

        // ibeacon values
        private const int UUIDStartIndex = 0;
        /// <summary>
        /// Word positions within the beacon configuration entry: words 0-7 hold the UUID and words
        /// 8-12 hold the remaining beacon values, 13 words in all.
        /// </summary>
        private const int UUIDEndIndex = 7;
        private const int BeaconMajorIndex = 8;
        private const int BeaconMinorIndex = 9;
        private const int BeaconTransmitPowerIndex = 10;
        private const int BeaconAdInterval = 11;
        private const int BeaconAdTimeout = 12;

        /// <summary>
        /// Filled once by the static constructor with the three keys ParseFlashEntries needs, and
        /// shared by every instance.
        /// </summary>
        private static readonly List<ushort> RequiredFlashSettingIDs;
        
        /// <summary>
        /// model settings
        /// </summary>
        private readonly BluetoothSettings settings = new BluetoothSettings();

        /// <summary>
        /// Initializes static members of the <see cref="BluetoothModel"/> class. 
        /// </summary>
        static BluetoothModel()
        {
            RequiredFlashSettingIDs = new List<ushort>();

            // bluetooth mode
            RequiredFlashSettingIDs.Add((ushort)Bluetooth_Settings.FKE_BLUETOOTH_SCRIPTMODE);

            // bluetooth beacon
            RequiredFlashSettingIDs.Add((ushort)Bluetooth_Settings.FKE_BLUETOOTH_BEACONCONFIG);

            // bluetooth sppTimeout
            RequiredFlashSettingIDs.Add((ushort)Bluetooth_Settings.FKE_BLUETOOTH_SPPTIMEOUT);
        }

        /// <summary>
        /// Gets the settings
        /// </summary>
        internal BluetoothSettings Settings
        {
            // Returns the one settings instance the model owns, so callers edit it in place and
            // ResetModel clears those same values.
            get { return this.settings; }
        }
        
        /// <summary>
        /// reset the model
        /// </summary>
        internal void ResetModel()
        {
            this.settings.ResetSettings();
        }

        /// <summary>
        /// Parse flash for settings
        /// </summary>
        /// <param name="flashEntries">
        /// The flash entries. 
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// if the flash entries are invalid 
        /// </exception>
        internal void ParseFlashEntries(IEnumerable<BlackfinFlashEntry> flashEntries)
        {
            if (flashEntries == null)
            {
                throw new ArgumentException("flash entries can not be null");
            }

            // Pairs each entry with each required key and counts the entries whose KeyID matches
            // one of them; the count must equal the number of required keys (3).
            if (flashEntries.SelectMany(entry => RequiredFlashSettingIDs, (entry, required) => new { entry, required })
                       .Where(c => c.entry.KeyID == c.required)
                       .Select(c => c.entry).Count() != RequiredFlashSettingIDs.Count)
            {
                throw new InvalidOperationException("BluetoothModel.ParseFlashSettings error matching required flash settings");
            }

            var flash = FlashEntryHelpers.getUShort(FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Bluetooth_Settings.FKE_BLUETOOTH_SCRIPTMODE));

            // mode has 2 octets
            byte classicOctet = (byte)(flash & ClassicMask);
            // The classic mode is the low octet and the low-energy mode is the high octet, e.g.
            // 0x0201 gives classic 0x01 and low energy 0x02.
            byte lowPowerOctet = (byte)((flash & LowPowerMask) >> 8);

            this.settings.ClassicMode = (BluetoothClassicEnum)classicOctet;
            this.settings.LowEnergyMode = (BluetoothLowEnergyEnum)lowPowerOctet;

            var flashSPP = FlashEntryHelpers.getULong(FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Bluetooth_Settings.FKE_BLUETOOTH_SPPTIMEOUT));
            this.settings.SPPTimeout = flashSPP;

            var flashBeacon = FlashEntryHelpers.getUShortList(FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Bluetooth_Settings.FKE_BLUETOOTH_BEACONCONFIG));
            // The beacon entry must hold at least 13 words, otherwise the indexing below throws
            // IndexOutOfRangeException.
            var flashBeaconArray = flashBeacon.ToArray();            

            List<Byte> bytes = new List<Byte>();
            // Each UUID word is stored high byte first, so bytes ends up with the 16 UUID bytes in
            // the order they appear in the UUID text.
            for (int i = 0; i <= 7; i++)
            {
                Byte[] conv = BitConverter.GetBytes(flashBeaconArray[i]);
                bytes.Add(conv[1]);
                bytes.Add(conv[0]);
            }

            // swap around due to order of bytes min firmware is little-endian
            Byte[] guidReverseArray = new Byte[16];
            // The Guid byte constructor reads its first 4, next 2 and next 2 bytes little-endian,
            // so those groups are reversed here; bytes 8-15 pass through unchanged.
            guidReverseArray[0] = bytes[3];
            guidReverseArray[1] = bytes[2];
            guidReverseArray[2] = bytes[1];
            guidReverseArray[3] = bytes[0];

            guidReverseArray[4] = bytes[5];
            guidReverseArray[5] = bytes[4];

            guidReverseArray[6] = bytes[7];
            guidReverseArray[7] = bytes[6];

            guidReverseArray[8] = bytes[8];
            guidReverseArray[9] = bytes[9];
            guidReverseArray[BeaconTransmitPowerIndex] = bytes[BeaconTransmitPowerIndex];
            guidReverseArray[BeaconAdInterval] = bytes[BeaconAdInterval];
            guidReverseArray[BeaconAdTimeout] = bytes[BeaconAdTimeout];

            guidReverseArray[13] = bytes[13];
            guidReverseArray[14] = bytes[14];
            guidReverseArray[15] = bytes[15];

            this.settings.UUID = new Guid(guidReverseArray);

            // the firmware does not use little-endian for these datums
            this.settings.Major = flashBeaconArray[8];
            this.settings.Minor = flashBeaconArray[9];            
            // The word is reinterpreted as signed before the enum cast, so 0xFFF8 becomes -8.
            this.settings.TxPower = (BluetoothTxPowerEnum)(short)(flashBeaconArray[10]);         
            this.settings.AdInterval = flashBeaconArray[11];
            this.settings.AdTimeout = flashBeaconArray[12];
        }

        /// <summary>
        /// Create flash entries for the settings
        /// </summary>
        /// <returns>list of flash entries</returns>
        internal IEnumerable<BlackfinFlashEntry> CreateFlashEntries()
        {
            var entries = new List<BlackfinFlashEntry>();

            BlackfinFlashEntry flashMode = null;
            ushort flashData = (ushort)this.settings.ClassicMode;
            // Puts the low-energy mode in the high octet, the inverse of the split in
            // ParseFlashEntries.
            flashData |= (ushort)((ushort)this.settings.LowEnergyMode << 8);
            flashMode = FlashEntryCreation.CreateUShortFlashEntry((ushort)Bluetooth_Settings.FKE_BLUETOOTH_SCRIPTMODE, flashData);

            BlackfinFlashEntry flashSPP = FlashEntryCreation.CreateLongFlashEntry((ushort)Bluetooth_Settings.FKE_BLUETOOTH_SPPTIMEOUT, (int)this.settings.SPPTimeout);
            BlackfinFlashEntry flashBeacon = null;

            List<ushort> tmpData = new List<ushort>();
            // ToByteArray gives the first three UUID fields little-endian; the swap below puts
            // them in text order, e.g. 01234567-89ab-... gives 01 23 45 67 89 ab.
            var guidBytes = this.settings.UUID.ToByteArray();

            // swap around due to order of bytes min firmware is little-endian
            byte[] guidReverseArray = new byte[guidBytes.Length];
            guidReverseArray[0] = guidBytes[3];
            guidReverseArray[1] = guidBytes[2];
            guidReverseArray[2] = guidBytes[1];
            guidReverseArray[3] = guidBytes[0];

            guidReverseArray[4] = guidBytes[5];
            guidReverseArray[5] = guidBytes[4];

            guidReverseArray[6] = guidBytes[7];
            guidReverseArray[7] = guidBytes[6];

            guidReverseArray[8] = guidBytes[8];
            guidReverseArray[9] = guidBytes[9];
            guidReverseArray[BeaconTransmitPowerIndex] = guidBytes[BeaconTransmitPowerIndex];
            guidReverseArray[BeaconAdInterval] = guidBytes[BeaconAdInterval];
            guidReverseArray[BeaconAdTimeout] = guidBytes[BeaconAdTimeout];

            guidReverseArray[13] = guidBytes[13];
            guidReverseArray[14] = guidBytes[14];
            guidReverseArray[15] = guidBytes[15];

            // create words from the big-endian ordered octets
            for (int i = 0, j = 0; i < 8; i++, j += 2)
            {
                // The pair is given low byte first to BitConverter, so guidReverseArray[j] becomes
                // the high byte, matching the parse side; with the example above word 0 is 0x0123.
                Byte[] c = new Byte[] { guidReverseArray[j + 1], guidReverseArray[j] };

                // Using BitConverter on both the reading and writing side keeps the round trip
                // consistent whatever the host byte order.
                tmpData.Add(BitConverter.ToUInt16(c, 0));             
            }

            // These five words must follow the eight UUID words in this order, because
            // ParseFlashEntries reads them back from indices 8 to 12.
            tmpData.Add(this.settings.Major);
            tmpData.Add(this.settings.Minor);
            tmpData.Add((ushort)this.settings.TxPower);
            tmpData.Add(this.settings.AdInterval);
            tmpData.Add(this.settings.AdTimeout);

            flashBeacon = FlashEntryCreation.CreateUShortArrayFlashEntry((ushort)Bluetooth_Settings.FKE_BLUETOOTH_BEACONCONFIG, tmpData.ToArray());            

            // ParseFlashEntries finds each entry by its key, so the order of this list does not
            // affect parsing.
            entries.Add(flashMode);
            entries.Add(flashSPP);
            entries.Add(flashBeacon);

            return entries;
        }
    }
}
