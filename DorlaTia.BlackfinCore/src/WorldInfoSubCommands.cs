/*
 * Holds byte subcommand constants in a static class rather than an enum, so each one can be passed
 * where a byte is expected without a cast.
 */
namespace DorlaTia.BlackfinCore
{
    internal static class WorldInfoSubCommands
    {
        internal const byte ALL = 0x00;
        internal const byte SMALL = 0x01;
        internal const byte EXTENDED = 0x02;
        internal const byte MAP_REQUEST = 0x03;
        internal const byte MAP_RESET = 0x04;

        /// <summary>
        /// The WORLDINFO_ names are aliases that take the value of a short name, for example
        /// WORLDINFO_GET_MAP is MAP_REQUEST, 0x03. SMALL has no alias.
        /// </summary>
        internal const byte WORLDINFO_GETALL = ALL;
        internal const byte WORLDINFO_GETALLEXTENDED = EXTENDED;
        internal const byte WORLDINFO_GET_MAP = MAP_REQUEST;
        internal const byte WORLDINFO_RESETNETWORK = MAP_RESET;

        /// <summary>
        /// The highest header priority, used for the map and reset requests.
        /// </summary>
        internal const byte WORLDINFO_MAXPRIORITY = 0x03;
    }
}
