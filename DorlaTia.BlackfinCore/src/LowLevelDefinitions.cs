/*
 * Gives the debug and diagnostics command classes byte constants taken from the shared Commands,
 * DebugSubCommands and DiagnosticTableSubCommands enums. Each code is defined once in its enum,
 * and these names follow it. Being const, the values are copied into any code compiled against
 * them.
 */
namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Command and sub-command bytes of the debug and diagnostics command classes.
    /// </summary>
    internal static class LowLevelDefinitions
    {
        /// <summary>
        /// The byte casts are constant expressions checked at compile time, so a source value
        /// outside 0 to 255 fails to build rather than wrapping.
        /// </summary>
        internal const byte DEBUG_COMMAND = (byte)Commands.DEBUG;
        internal const byte DEBUG_SUBCOMMAND_GET_PRINTS = (byte)DebugSubCommands.TEXT;
        internal const byte DEBUG_SUBCOMMAND_LED_CONTROL = (byte)DebugSubCommands.LEDCTRL;
        internal const byte DEBUG_SUBCOMMAND_GET_VERSION = (byte)DebugSubCommands.BUILDVERSION;
        internal const byte DEBUG_SUBCOMMAND_GET_UNIT_TIME = (byte)DebugSubCommands.TIMEGET;
        internal const byte DEBUG_SUBCOMMAND_GET_PROTOCOL_VERSION = (byte)DebugSubCommands.PROTOCOL_VERSION;
        internal const byte DEBUG_SUBCOMMAND_GET_VERSIONS = (byte)DebugSubCommands.GAZELLE_BUILDVERSION;

        /// <summary>
        /// The later text print code, which is not read.
        /// </summary>
        internal const byte DEBUG_SUBCOMMAND_GET_PRINTS_426 = (byte)DebugSubCommands.GAZELLE_BUILDVERSION + 1;

        internal const byte DIAGNOSTICS_COMMAND = (byte)Commands.DIAGNOSTICS;
        /// <summary>
        /// Each name here maps to a differently named enum member, so a search for a code's uses
        /// should start from the enum member on the right, not from this name.
        /// </summary>
        internal const byte DIAGNOSTICS_GET_ENTRIES_COMMAND = (byte)DiagnosticTableSubCommands.LOG_GETBYINDEX;
        internal const byte DIAGNOSTICS_GET_MSG_COUNTS = (byte)DiagnosticTableSubCommands.LOG_GETMSGCOUNTS;
        internal const byte DIAGNOSTICS_GET_INDEX_RANGE_COMMAND = (byte)DiagnosticTableSubCommands.LOG_GETINDEXRANGE;
        internal const byte DIAGNOSTICS_GET_MSG_STRINGS_COMMAND = (byte)DiagnosticTableSubCommands.LOG_GETMSGSTRING;
        internal const byte DIAGNOSTICS_CLEAR_LOG = (byte)DiagnosticTableSubCommands.LOG_RESET;
        internal const byte DIAGNOSTICS_SET_ACTIVE_LOG_ENTRIES = (byte)DiagnosticTableSubCommands.TABLE_SETACTIVE;
        internal const byte DIAGNOSTICS_TABLE_STREAM_COMMAND = (byte)DiagnosticTableSubCommands.TABLE_STREAM;
        internal const byte DIAGNOSTICS_GET_DEBUG_IMAGE_ERROR_LEVEL = (byte)DiagnosticTableSubCommands.GETERRORLEVEL;
    }
}
