namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Priority values of the packet header's two priority bits.
    /// </summary>
    internal enum PacketPriorities : byte
    {
        NORMAL = 1,
    }
}
