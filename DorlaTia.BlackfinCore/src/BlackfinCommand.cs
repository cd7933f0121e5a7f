namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Command codes of the date-time, Coldfire and count log command classes.
    /// </summary>
    internal enum BlackfinCommand : byte
    {
        DATE_TIME_COMMAND = (byte)Commands.DATETIME,
        COLDFIRE_COMMAND = (byte)Commands.COLDFIRE,
        COUNT_LOG_COMMAND = (byte)Commands.COUNTS,
    }
}
