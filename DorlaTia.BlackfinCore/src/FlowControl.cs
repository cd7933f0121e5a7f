namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Flow control packets: the existence reports (RE) that carry topology data.
    /// </summary>
    internal static class FlowControl
    {
        internal const byte FLOW_RE = (byte)Commands.REPORT_EXISTENCE;

        /// <summary>
        /// The first payload byte of an RE packet.
        /// </summary>
        internal enum RECommand : byte
        {
            REResendData = 0x03,
        }
    }
}
