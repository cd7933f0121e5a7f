namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Sub-commands under which count log replies are matched. The log2 address queries are
    /// answered with the reply codes, one above the request byte.
    /// </summary>
    internal enum CountLogSubCommands : byte
    {
        GET_BY_INDEX = (byte)CountsSubCommand.LOG_GETBYINDEX,
        GET_INDEX_RANGE = (byte)CountsSubCommand.LOG_GETINDEXRANGE,
        RESET = (byte)CountsSubCommand.LOG_RESET,
        GET_BY_TIME = (byte)CountsSubCommand.LOG_GETBYTIME,
        LOG2_ADDRESS_QUERY = (byte)CountsSubCommand.LOG2_ADDRESS_REPLY,
        LOG2_ADDRESS_QUERY_BY_TIME_RANGE = (byte)CountsSubCommand.LOG2_TIME_RANGE_REPLY,
    }
}
