namespace EVRONO
{
    /// <summary>
    /// Device types, as CommsObjectState.DeviceType reports them, that the wizard tells apart.
    /// </summary>
    internal static class DeviceTypes
    {
        /// <summary>
        /// A box on the unit network that is not a counter (device type 0x02, the core's
        /// DEVICE_TYPE_TOOL); the network model leaves it out of the counting network as well.
        /// </summary>
        internal const uint RelayBox = 0x02;
    }

    /// <summary>
    /// Device types, as CommsObjectState.DeviceType reports them, that the diagnostic log leaves out.
    /// </summary>
    internal static class DeviceEnumeration
    {
        /// <summary>
        /// A box on the unit network that is not a counter (device type 0x02, the core's
        /// DEVICE_TYPE_TOOL): it keeps no diagnostic log.
        /// </summary>
        internal const uint ER = 0x02;
    }
}
