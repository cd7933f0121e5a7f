using System;
using System.Linq;
using System.Diagnostics;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Describes one configuration table entry by its numeric identifier, the type of its stored
    /// value and a display name.
    /// </summary>
    struct BlackfinIds
    {
        /// <summary>
        /// The unique identifier
        /// </summary>
        public UInt16 identify;
        /// <summary>
        /// The datatype of the field
        /// </summary>
        public Flash_Data_Types dataType;
        /// <summary>
        /// The identifier
        /// </summary>
        public string name;
    }

    /// <summary>
    /// Message types defined in the spec document
    /// </summary>
    enum Commands : byte
    {
        /// <summary>
        /// These values are the wire command bytes and must match the device exactly, so existing
        /// numbers must never be changed or reused.
        /// </summary>
        PING = 0x00,
        DISCOVERY_REQUEST = 0x01,
        REPORT_EXISTENCE = 0x02,
        PONG = 0x03,
        LIST_DEVICES = 0x04,
        DEBUG = 0x05,
        RESET_UNIT = 0x06,
        STREAM_REQUEST = 0x07,
        NESTED_COMMAND = 0x08, /*Encapsulate with one packet hiding in another one*/
        CAN_WRAPPER = NESTED_COMMAND,
        ENCAPSULATED = 0x09, /*Allows you to encapsulate one device message into another one*/
        DATETIME = 0x0A, /*Request / provides system time and date*/
        HEARTBEAT = 0x0B,
        FILESYSTEM = 0x0C,
        /// <summary>
        /// The values 0x0D to 0x0F are unassigned here.
        /// </summary>
        DIAGNOSTICS = 0x10,

        PROGRAM = 0x1A,
        FLASH_TABLE = 0x1B,
        COLDFIRE = 0x1C,
        PRODUCTION_DATA = 0x1D,
        //Array detection
        ARRAY_PREDOC = 0x21,
        ARRAY_DOC = 0x22,
        ARRAY_TRACKED = 0x23,
        COUNTS = 0x24,
        WORLD_INFO = 0x25,
        CONTOUR_TGT = 0x26,
        MAPPED_TGT = 0x27,
        RETRACKER_TGT = 0x28,
        PEOPLE_COUNTER = 0x30,
        VIDEO = 0x33,
        TEST_PKT = 0x3e, // For unit tests
        /// <summary>
        /// This is an upper bound for command codes and is not itself a command.
        /// </summary>
        MAXIMUM = 0x3f,
    }

    /// <summary>
    /// Sub commands for array functionality
    /// </summary>
    [Flags]
    enum ArraySubCommands : byte
    {
        /// <summary>
        /// Just dump the ground truth array data with no compression
        /// </summary>
        COMPRESSION_NONE = 0,
        /// <summary>
        /// Sends the full array first time, then just the difference
        /// </summary>
        COMPRESSION_LOSSLESS_DIFF = 1,
        /// <summary>
        /// Lossless RLE dump of the array data
        /// </summary>
        COMPRESSION_LOSSLESS,
        /// <summary>
        /// Lossy RLE, a bit of smarts applied to the dumps
        /// </summary>
        COMPRESSION_MEDIUM,
        /// <summary>
        /// Lossy RLE, but with more agressive tracking alteration / smarts
        /// </summary>
        COMPRESSION_HIGH,
        /// <summary>
        /// Lossy RLE with the really really strong tracking / smarts alteration to make the data smooth
        /// </summary>
        COMPRESSION_VERY_HIGH,
    }

    /// <summary>
    /// Sub commands for contour targets
    /// </summary>
    [Flags]
    enum ContourTgtSubCommands : byte
    {
        LIST = 0,
    }

    /// <summary>
    /// Sub commands for the date and time command
    /// </summary>
    [Flags]
    enum DateTimeSubCommands : byte
    {
        DATE_TIME_GET = 0,
        /// <summary>
        /// Equals 1, following GET, so set and get differ only in this byte.
        /// </summary>
        DATE_TIME_SET,
        GET = DATE_TIME_GET,
        SET = DATE_TIME_SET,
    }

    /// <summary>
    /// Debug command and it's subcommands
    /// </summary>
    [Flags]
    enum DebugSubCommands : byte
    {
        TEXT = 0,
        /// <summary>
        /// Sets and gets access to the users LED
        /// </summary>
        LEDCTRL,
        /// <summary>
        /// Implicit numbering makes LEDCTRL 1, BUILDVERSION 2, RELAY 3 and so on up to
        /// GAZELLE_BUILDVERSION at 7. Inserting a member would shift every later code.
        /// </summary>
        BUILDVERSION,
        /// <summary>
        /// Relay control
        /// </summary>
        RELAY,
        TIMEGET,
        TIMESET,
        PROTOCOL_VERSION,
        GAZELLE_BUILDVERSION,
    }

    /// <summary>
    /// Diagnostics commands and subcommands
    /// </summary>
    [Flags]
    enum DiagnosticTableSubCommands : byte
    {
        MEMDUMP_REQUEST = 0,
        MEMDUMP_DATA,
        /// <summary>
        /// Each group starts on a 0x10 boundary, and implicit values follow within the group. For
        /// example, LOG_GETMSGCOUNTS is 0x11 and TABLE_GETDEFS is 0x22.
        /// </summary>
        LOG_GETBYINDEX = 0x10,
        LOG_GETMSGCOUNTS,
        LOG_GETINDEXRANGE,
        LOG_GETMSGSTRING,
        LOG_RESET,
        TABLE_GETACTIVE = 0x20,
        TABLE_SETACTIVE,
        TABLE_GETDEFS,
        TABLE_STREAM,
        TIMINGS_GETDEFS = 0x30, /*This replaces the FKE_SHOW_DIAG_ST_TABLE flash operation*/
        TIMINGS_GETLIST, /*Get names and id's of timed fucntions*/
        GETERRORLEVEL = 0x40,
    }

    /// <summary>
    /// Values 0 to 3 are sequential, while the LOG2 codes are numbered explicitly from 0x10.
    /// </summary>
    [Flags]
    enum CountsSubCommand : byte
    {
        /// <summary>
        /// Gets a specific item from the log by index
        /// </summary>
        LOG_GETBYINDEX = 0,
        LOG_GETINDEXRANGE,
        LOG_RESET,
        LOG_GETBYTIME,
        /// <summary>
        /// Gets a specific item from the log, by index, for the count output interface
        /// </summary>
        LOG2_ADDRESS_QUERY = 0x10,
        LOG2_ADDRESS_REPLY = 0x11,
        LOG2_TIME_RANGE_QUERY = 0x12,
        LOG2_TIME_RANGE_REPLY = 0x13,
    }

    /// <summary>
    /// Flash sub commands, for communicating ith the flash table
    /// </summary>
    [Flags]
    enum FlashTableSubCommands : byte
    {
        ///<summary>
        /// Request for a full flash table entry
        ///</summary>
        GETTABLE = 0,
        /// <summary>
        /// Request for a full flash table entry
        /// </summary>
        GETENTRY,
        /// <summary>
        /// Send an entry to tbe set on the flash table
        /// </summary>
        SETENTRY,
        /// <summary>
        /// Writes the entire table to flash
        /// </summary>
        WRITETABLE,
        /// <summary>
        /// Resets flash table value back to factory defaults
        /// </summary>
        RESET,
        WRITEDEFAULTS,
        GETDEFAULTTABLE,
        GETDEFAULTENTRY,
        SETENTRY_DELAYED,
        WRITE_FLASH_TABLE = WRITETABLE,
    }

    /// <summary>
    /// File system manipulation in binary datagram form
    /// </summary>
    [Flags]
    enum FilesystemSubCommands : byte
    {
        FS_DIR_QUERY = 0x0,
        FS_DIR_REPLY,
        FS_FILE_QUERY,
        FS_FILE_REPLY,
        FS_DATA_REQUEST,
        FS_DATA,
        /// <summary>
        /// This is 6, counting up from FS_DIR_QUERY at 0.
        /// </summary>
        FS_DATA_FAIL,
        /// <summary>
        /// Directory entry reads by name; a long-name reply is matched to its request under the
        /// short-name code.
        /// </summary>
        READ_ENTRY_SHORT_NAME,
        READ_ENTRY_LONG_NAME,
    }


    /// <summary>
    /// Type codes occupy the high nibble, for example 0x1000 to 0x7000, so a type can be combined
    /// with an identifier in the low bits.
    /// </summary>
    [Flags]
    public enum Flash_Data_Types : ushort
    {
        NULL = 0,
        SHORT = 0x1000,
        LONG = 0x2000,
        FLOAT = 0x3000,
        STRING = 0x4000,
        TIME = 0x5000,
        CHAR = 0x6000,
        BYTE = 0x7000,
    }

    /// <summary>
    /// Coldfire sub commands
    /// </summary>
    [Flags]
    public enum ColdfireSubCommands : byte
    {
        GET_NET_CONFIG_FILE = 0x4,
        SET_NET_CONFIG_FILE = 0x5,
        GET_NET_CONFIG = GET_NET_CONFIG_FILE,
        SET_NET_CONFIG = SET_NET_CONFIG_FILE,
    }

    /// <summary>
    /// Flash sections, defined in terms of blocks of 256 bytes with a 1024 offset for each type of data (short, long, float)
    /// </summary>
    [Flags]
    public enum Flash_General : ushort
    {
        //---------------------General 8bit - c ------------
        GENERAL = 0x000,
        /// <summary>
        /// Identifiers are the base plus an index, for example GENERAL_ACC_CAL = 0x000 + 18 = 18.
        /// They must not collide with other blocks.
        /// </summary>
        GENERAL_NAME = GENERAL + 0,
        GENERAL_COMMS_ID = GENERAL + 1,
        GENERAL_DEVICE_ID = GENERAL + 2,
        GENERAL_SITE_NAME = GENERAL + 3,
        GENERAL_SITE_ID = GENERAL + 4,
        GENERAL_LOCALE_DESCRIPTION = GENERAL + 5,        
        GENERAL_SERIALNUM = GENERAL + 6,
        GENERAL_HWDISABLE = GENERAL + 7,
        GENERAL_COMMSTEST = GENERAL + 8,
        GENERAL_MAX_VOLTS = GENERAL + 9,
        GENERAL_ALLOWED_BACK_BOARD = GENERAL + 10,
        GENERAL_APP_VARIANT = GENERAL + 11,
        GENERAL_HEARTBEATSIGNAL = GENERAL + 12,
        GENERAL_PRODUCT_ID = GENERAL + 13,
        GENERAL_TIMEZONE = GENERAL + 14,
        GENERAL_USER_STRING= GENERAL + 15,
        GENERAL_ALGORITHM_LEVEL = GENERAL + 16,
        GENERAL_BOOT_SELECT = GENERAL + 17,
        GENERAL_ACC_CAL = GENERAL + 18
        /*available space up to 255*/
    }

    public enum Flash_BF518General : ushort
    {
        //---------------------CAN0 Blackfin 5xx Command 9 - D ---- 
        FKE_BF518_GENERAL = 0x4400,
        FKE_BF518_GENERAL_DEBUG = FKE_BF518_GENERAL + 0,
        FKE_BF518_GENERAL_SERVICES = FKE_BF518_GENERAL + 1,

        /// <summary>
        /// The range from +2 to +127 is unused here. The password entries start at base+128, which
        /// is 0x4480.
        /// </summary>
        FKE_BF518_GENERAL_ADMINPASSWORD = FKE_BF518_GENERAL + 128,
        FKE_BF518_GENERAL_USERPASSWORD = FKE_BF518_GENERAL + 129,
        FKE_BF518_GENERAL_HTTPSMODE = FKE_BF518_GENERAL + 130,
    }

    /// <summary>
    /// Flash sections, defined in terms of blocks of 256 bytes with a 1024 offset for each type of data (short, long, float)
    /// </summary>
    [Flags]
    public enum Flash_Can0 : ushort
    {
        //---------------------CAN0 9 - D ----------------
        CAN0 = 0xC00,
        /// <summary>
        /// The range runs from 0xC00 to 0xC03.
        /// </summary>
        CAN0_SPEED = CAN0 + 0,
        CAN0_TESTMODE = CAN0 + 1,
        CAN0_BIASFACTOR = CAN0 + 2,
        CAN0_PARAMS = CAN0 + 3

        /*available space up to 255*/
    }

    [Flags]
    public enum Flash_Can1 : ushort
    {
        //---------------------CAN0 Background Records Blackfin 6 - C ----------------
        CAN1 = 0x1000,
        CAN1_SPEED = CAN1 + 0,
        CAN1_TESTMODE = CAN1 + 1,
        CAN1_BIASFACTOR = CAN1 + 2,

        /*available space up to 255*/
    }

    public enum Flash_IP : ushort
    {
        //---------------------IP 8 - B ----------------
        FKE_IP = 0x3c00,
        FKE_IP_MACADDRESS = FKE_IP + 0,
        FKE_IP_IPADDRESS = FKE_IP + 1,
        FKE_IP_SUBNET = FKE_IP + 2,
        FKE_IP_GATEWAY = FKE_IP + 3,
        FKE_IP_DNS1 = FKE_IP + 4,
        FKE_IP_DNS2 = FKE_IP + 5,
        FKE_IP_DNS3 = FKE_IP + 6,
        FKE_IP_DHCP_ENABLED = FKE_IP + 7,
        FKE_IP_HOSTNAME = FKE_IP + 8,
        FKE_IP_MTU = FKE_IP + 9,
        FKE_IP_BAUDRATE = FKE_IP + 10,
        FKE_IP_NTP = FKE_IP + 11,
    }

    public enum Flash_ClientConnection : ushort
    {
        //---Client connection settings D
        FKE_CLIENTCON = 0x4000,
        FKE_CLIENTCON_ADDRESS = FKE_CLIENTCON + 0,
        FKE_CLIENTCON_PORT = FKE_CLIENTCON + 1,
        FKE_CLIENTCON_INTERVAL = FKE_CLIENTCON + 2,
        FKE_CLIENTCON_SCHEDULE = FKE_CLIENTCON + 3,
        FKE_CLIENTCON_TIMEOUT = FKE_CLIENTCON + 4,
        FKE_CLIENTCON_ENABLE = FKE_CLIENTCON + 5,
    }

    [Flags]
    public enum Flash_Q1 : ushort
    {
        //---------------------Back board comms Blackfin 4--------------
        //"Q1"",
        FKS_Q1 = 0x2400,
        FKE_Q1_PRIOR_TYPE = FKS_Q1 + 0,
        FKE_Q1_TILL_IDS = FKS_Q1 + 1,
        FKE_Q1_Y_OFFSET = FKS_Q1 + 2,
        FKE_Q1_LEFT_OFFSET = FKS_Q1 + 3,
        FKE_Q1_RIGHT_OFFSET = FKS_Q1 + 4,
        FKE_Q1_X_SPLIT = FKS_Q1 + 5,
        FKE_Q1_LEFT_IGNORE = FKS_Q1 + 6,
        FKE_Q1_RIGHT_IGNORE = FKS_Q1 + 7,
        FKE_Q1_TILL1QPOS = FKS_Q1 + 8,
        FKE_Q1_TILL2QPOS = FKS_Q1 + 9,
    }

    [Flags]
    public enum Flash_Countlines : ushort
    {
        FKS_COUNTLINE = 0x1C00,
        /// <summary>
        /// Start and end co-ordinates for the count lines
        /// </summary>
        FKE_LINEDEF0 = FKS_COUNTLINE + 0,
        FKE_LINEDEF1 = FKS_COUNTLINE + 1,
        FKE_LINEDEF2 = FKS_COUNTLINE + 2,
        FKE_LINEDEF3 = FKS_COUNTLINE + 3,
        FKE_LINEDEF4 = FKS_COUNTLINE + 4,
        FKE_LINEDEF5 = FKS_COUNTLINE + 5,
        FKE_LINEDEF6 = FKS_COUNTLINE + 6,
        FKE_LINEDEF7 = FKS_COUNTLINE + 7,

        /// <summary>
        /// Log file periodicity
        /// </summary>
        FKE_LOGPERIOD = FKS_COUNTLINE + 8,
        FKE_OPMODE = FKS_COUNTLINE + 9,

        /// <summary>
        /// Counter definitions occupy 0x1C10 to 0x1C1F, and their strings occupy 0x1D00 to 0x1D0F,
        /// which is 256 above.
        /// </summary>
        FKE_COUNTER_LINEDEF00 = FKS_COUNTLINE + 16,
        FKE_COUNTER_LINEDEF01 = FKS_COUNTLINE + 17,
        FKE_COUNTER_LINEDEF02 = FKS_COUNTLINE + 18,
        FKE_COUNTER_LINEDEF03 = FKS_COUNTLINE + 19,
        FKE_COUNTER_LINEDEF04 = FKS_COUNTLINE + 20,
        FKE_COUNTER_LINEDEF05 = FKS_COUNTLINE + 21,
        FKE_COUNTER_LINEDEF06 = FKS_COUNTLINE + 22,
        FKE_COUNTER_LINEDEF07 = FKS_COUNTLINE + 23,
        FKE_COUNTER_LINEDEF08 = FKS_COUNTLINE + 24,
        FKE_COUNTER_LINEDEF09 = FKS_COUNTLINE + 25,
        FKE_COUNTER_LINEDEF10 = FKS_COUNTLINE + 26,
        FKE_COUNTER_LINEDEF11 = FKS_COUNTLINE + 27,
        FKE_COUNTER_LINEDEF12 = FKS_COUNTLINE + 28,
        FKE_COUNTER_LINEDEF13 = FKS_COUNTLINE + 29,
        FKE_COUNTER_LINEDEF14 = FKS_COUNTLINE + 30,
        FKE_COUNTER_LINEDEF15 = FKS_COUNTLINE + 31,
        FKE_COUNTER_LINESTR00 = FKS_COUNTLINE + 256,
        FKE_COUNTER_LINESTR01 = FKS_COUNTLINE + 257,
        FKE_COUNTER_LINESTR02 = FKS_COUNTLINE + 258,
        FKE_COUNTER_LINESTR03 = FKS_COUNTLINE + 259,
        FKE_COUNTER_LINESTR04 = FKS_COUNTLINE + 260,
        FKE_COUNTER_LINESTR05 = FKS_COUNTLINE + 261,
        FKE_COUNTER_LINESTR06 = FKS_COUNTLINE + 262,
        FKE_COUNTER_LINESTR07 = FKS_COUNTLINE + 263,
        FKE_COUNTER_LINESTR08 = FKS_COUNTLINE + 264,
        FKE_COUNTER_LINESTR09 = FKS_COUNTLINE + 265,
        FKE_COUNTER_LINESTR10 = FKS_COUNTLINE + 266,
        FKE_COUNTER_LINESTR11 = FKS_COUNTLINE + 267,
        FKE_COUNTER_LINESTR12 = FKS_COUNTLINE + 268,
        FKE_COUNTER_LINESTR13 = FKS_COUNTLINE + 269,
        FKE_COUNTER_LINESTR14 = FKS_COUNTLINE + 270,
        FKE_COUNTER_LINESTR15 = FKS_COUNTLINE + 271,

        /// <summary>
        /// Rules run from base+528 (0x1E10) to base+559 (0x1E2F), after the status entry at 0x1E00.
        /// </summary>
        FKE_COUNTER_STATUS = FKS_COUNTLINE + 512, /*reg*/
        FKE_COUNTER_RULE00 = FKS_COUNTLINE + 528,
        FKE_COUNTER_RULE01 = FKS_COUNTLINE + 529,
        FKE_COUNTER_RULE02 = FKS_COUNTLINE + 530,
        FKE_COUNTER_RULE03 = FKS_COUNTLINE + 531,
        FKE_COUNTER_RULE04 = FKS_COUNTLINE + 532,
        FKE_COUNTER_RULE05 = FKS_COUNTLINE + 533,
        FKE_COUNTER_RULE06 = FKS_COUNTLINE + 534,
        FKE_COUNTER_RULE07 = FKS_COUNTLINE + 535,
        FKE_COUNTER_RULE08 = FKS_COUNTLINE + 536,
        FKE_COUNTER_RULE09 = FKS_COUNTLINE + 537,
        FKE_COUNTER_RULE10 = FKS_COUNTLINE + 538,
        FKE_COUNTER_RULE11 = FKS_COUNTLINE + 539,
        FKE_COUNTER_RULE12 = FKS_COUNTLINE + 540,
        FKE_COUNTER_RULE13 = FKS_COUNTLINE + 541,
        FKE_COUNTER_RULE14 = FKS_COUNTLINE + 542,
        FKE_COUNTER_RULE15 = FKS_COUNTLINE + 543,
        FKE_COUNTER_RULE16 = FKS_COUNTLINE + 544,
        FKE_COUNTER_RULE17 = FKS_COUNTLINE + 545,
        FKE_COUNTER_RULE18 = FKS_COUNTLINE + 546,
        FKE_COUNTER_RULE19 = FKS_COUNTLINE + 547,
        FKE_COUNTER_RULE20 = FKS_COUNTLINE + 548,
        FKE_COUNTER_RULE21 = FKS_COUNTLINE + 549,
        FKE_COUNTER_RULE22 = FKS_COUNTLINE + 550,
        FKE_COUNTER_RULE23 = FKS_COUNTLINE + 551,
        FKE_COUNTER_RULE24 = FKS_COUNTLINE + 552,
        FKE_COUNTER_RULE25 = FKS_COUNTLINE + 553,
        FKE_COUNTER_RULE26 = FKS_COUNTLINE + 554,
        FKE_COUNTER_RULE27 = FKS_COUNTLINE + 555,
        FKE_COUNTER_RULE28 = FKS_COUNTLINE + 556,
        FKE_COUNTER_RULE29 = FKS_COUNTLINE + 557,
        FKE_COUNTER_RULE30 = FKS_COUNTLINE + 558,
        FKE_COUNTER_RULE31 = FKS_COUNTLINE + 559,
    }

    public enum Flash_Coldfire : ushort
    {
        FKS_COLDFIRE = 0x3400,
        FKS_COLDFIRE_FLAGS = FKS_COLDFIRE + 0,
        FKS_COLDFIRE_WATCHDOG = FKS_COLDFIRE + 1,
    }

    [Flags]
    public enum Flash_Array : ushort
    {
        ARRAY = 0x400,
        ARRAY_OPMODE = ARRAY + 0,
        ARRAY_AOMENABLE = ARRAY + 1,
        ARRAY_LIVEDOCCTRL = ARRAY + 2,
        ARRAY_DOCSHIFT = ARRAY + 3,
        ARRAY_FAKEMODE = ARRAY + 4,
        ARRAY_DISABLEPROC = ARRAY + 5,
        ARRAY_STATICPBIAS = ARRAY + 6,
    }

    public enum Flash_CANIO : ushort
    {
        //---------------------CANIO functionality Blackfin 7 - 8 ----------------
        FKS_CANIO = 0x3800,
        /// <summary>
        /// This deliberately equals FKS_CANIO, so the block base and the ID entry share 0x3800.
        /// </summary>
        FKE_CANIO_ID = 0x3800,
        FKE_CANIO_CONFIG = FKS_CANIO + 1,
        FKE_CANIO_PWGATE = FKS_CANIO + 2,
        FKE_CANIO_DEBUG = FKS_CANIO + 3,
    }

    public enum Bluetooth_Settings : ushort
    {
        FKE_BLUETOOTH = 0x4800,
        FKE_BLUETOOTH_SCRIPTMODE = FKE_BLUETOOTH + 0,
        FKE_BLUETOOTH_SPPTIMEOUT = FKE_BLUETOOTH + 1,
        FKE_BLUETOOTH_BEACONCONFIG = FKE_BLUETOOTH + 2,
        FKE_BLUETOOTH_DEBUGLEVEL = FKE_BLUETOOTH + 3,
        FKE_BLUETOOTH_BEACON_CALIBRATION = FKE_BLUETOOTH + 4,
    }
	
}
