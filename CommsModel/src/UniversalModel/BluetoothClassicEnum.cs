using System.ComponentModel;

namespace UniversalModel
{
    /// <summary>
    /// Bluetooth mac scanning constants
    /// </summary>
    public enum BluetoothClassicEnum { [Description("Off")]None, [Description("Mac address scanning")]MacAddressScanning}
}
