/*
 * Holds the Bluetooth modes, SPP timeout and beacon values that BluetoothModel decodes from flash
 * entries and encodes back into them; ResetSettings returns all nine properties to zero or None.
 */
namespace UniversalModel
{
    using System;

    /// <summary>
    /// BT settings
    /// </summary>
    internal class BluetoothSettings
    {
        /// <summary>
        /// Occupies the low octet of the mode flash word, with LowEnergyMode in the high octet.
        /// </summary>
        internal BluetoothClassicEnum ClassicMode
        {
            get; set;
        }

        internal BluetoothLowEnergyEnum LowEnergyMode
        {
            get; set;
        }

        internal UInt32 SPPTimeout
        {
            get; set;
        }

        internal Guid UUID
        {
            get; set;
        }

        internal UInt16 Major
        {
            get; set;
        }

        internal UInt16 Minor
        {
            get; set;
        }

        /// <summary>
        /// Read from flash through a short cast, so the word 0xFFFC gives a TxPower of -4.
        /// </summary>
        internal BluetoothTxPowerEnum TxPower
        { 
            get; set; 
        }

        internal UInt16 AdInterval
        {
            get; set;
        }

        internal UInt16 AdTimeout
        {
            get; set;
        }

        /// <summary>
        /// Reset to zeros
        /// </summary>
        internal void ResetSettings()
        {
            this.ClassicMode = BluetoothClassicEnum.None;
            this.LowEnergyMode = BluetoothLowEnergyEnum.None;
            this.SPPTimeout = 0;
            // Produces an all-zero UUID.
            this.UUID = new Guid(Guid.Empty.ToByteArray());
            this.Major = 0;
            this.Minor = 0;
            this.TxPower = BluetoothTxPowerEnum.Zero;
            this.AdInterval = 0;
            this.AdTimeout = 0;
        }
    }
}
