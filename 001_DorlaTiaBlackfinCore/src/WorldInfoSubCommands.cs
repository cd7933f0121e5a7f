namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// These are sequential codes 0 to 4.
    /// </summary>
    internal enum WorldInfoSubCommands 
        : byte
    {
        ALL = 0x00,
        SMALL = 0x01,
        EXTENDED = 0x02,
        MAP_REQUEST = 0x03,
        MAP_RESET = 0x04,
    }
}
