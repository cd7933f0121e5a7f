namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Kinds of node on the unit network, as kept in VirtualBlackfin.DeviceType; a unit stays
    /// BLACKFIN until its kind is known.
    /// </summary>
    internal static class BlackfinDeviceMaster
    {
        internal enum DeviceType : uint
        {
            BLACKFIN = VirtualBlackfin.DEVICE_TYPE_UNKNOWN,
            TOOL = VirtualBlackfin.DEVICE_TYPE_TOOL,
        }
    }
}
