using System.ComponentModel;

namespace UniversalModel
{
    /// <summary>
    /// BT TX power constants
    /// </summary>
    public enum BluetoothTxPowerEnum { [Description("+8 dBm")]Plus8 = 8, [Description("+4 dBm")]Plus4 = 4, [Description("0 dBm")]Zero = 0, [Description("-4 dBm")]Minus4 = -4, [Description("-8 dBm")]Minus8 = -8, [Description("-12 dBm")]Minus12 = -12, [Description("-16 dBm")]Minus16 = -16, [Description("-20 dBm")]Minus20 = -20 }
}
