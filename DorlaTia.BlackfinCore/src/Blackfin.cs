namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Command codes and header arguments shared by the reset, stream, people counter and
    /// topology command classes.
    /// </summary>
    internal static class Blackfin
    {
        internal const byte BLACKFIN_CMD_RESETUNIT = (byte)Commands.RESET_UNIT;
        internal const byte BLACKFIN_CMD_STREAMCMD = (byte)Commands.STREAM_REQUEST;
        internal const byte BLACKFIN_CMD_HEARTBEATCMD = (byte)Commands.HEARTBEAT;
        internal const byte BLACKFIN_CMD_PEOPLECOUNTERCMD = (byte)Commands.PEOPLE_COUNTER;

        /// <summary>
        /// The priority given to CreateStandardHeader.
        /// </summary>
        internal const byte BLACKFIN_CMDALL_SET = (byte)PacketPriorities.NORMAL;

        /// <summary>
        /// The product byte given to Packet.WriteHeader.
        /// </summary>
        internal const byte BLACKFIN_DEVICE_STANDARD = Packet.DEFAULT_RESPONSE_VALUE;

        /// <summary>
        /// A request that expects a response goes out as a whole frame, so the header is written
        /// after the start-of-frame bytes.
        /// </summary>
        internal const bool BLACKFIN_LCISDK_REQUEST_RESPONSE = true;

        /// <summary>
        /// The REPORT_EXISTENCE sub-command that carries topology data.
        /// </summary>
        internal const byte BLACKFIN_SUBC_TOPOLOGY = (byte)FlowControl.RECommand.REResendData;
    }
}
