using System.ComponentModel;

namespace UniversalModel
{
    /// <summary>
    /// Bluetooth low energy constants
    /// </summary>
    public enum BluetoothLowEnergyEnum { [Description("Disabled")]None, [Description("iBeacon")]iBeacon }
}
