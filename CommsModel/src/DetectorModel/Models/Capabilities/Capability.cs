using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace DetectorModel.Models.Capabilities
{
    /// <summary>
    /// Something a unit can do or be, told from what the unit reports about itself.
    /// </summary>
    internal abstract class Capability
    {
        /// <summary>
        /// Whether the unit has this capability.
        /// </summary>
        internal abstract bool IsSupportedBy(CommsObjectState unit);

        /// <summary>
        /// The capabilities a unit has.
        /// </summary>
        internal static CapabilityList DetectCapabilities(CommsObjectState unit)
        {
            CapabilityList capabilities = new CapabilityList();
            foreach (Capability capability in new Capability[] { new Tool(), new Bluetooth() })
            {
                if (capability.IsSupportedBy(unit))
                {
                    capabilities.Add(capability);
                }
            }

            return capabilities;
        }

        /// <summary>
        /// The unit is a tool (device type 2), not a counting unit.
        /// </summary>
        internal sealed class Tool : Capability
        {
            internal override bool IsSupportedBy(CommsObjectState unit)
            {
                return unit.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL;
            }
        }

        /// <summary>
        /// The unit has a Bluetooth part: in its settings table UART 1's speed (0x801) is 0 and its
        /// extension module (0x803) is 0x02, as the device model reads them.
        /// </summary>
        internal sealed class Bluetooth : Capability
        {
            internal override bool IsSupportedBy(CommsObjectState unit)
            {
                BlackfinFlashEntry uart1SpeedEntry = FlashEntryHelpers.FindFlashEntry(unit.FlashEntries, (ushort)Flash_Uart.UART1_SPEED);
                BlackfinFlashEntry uart1ExtensionEntry = FlashEntryHelpers.FindFlashEntry(unit.FlashEntries, (ushort)Flash_Uart.UART1_EXTENSION);
                return uart1SpeedEntry != null && uart1ExtensionEntry != null
                    && FlashEntryHelpers.getByte(uart1SpeedEntry) == 0 && FlashEntryHelpers.getByte(uart1ExtensionEntry) == 0x02;
            }
        }
    }
}
