namespace PeopleCounterModel
{
    /// <summary>
    /// Settings table keys of the relays, CAN I/O and FET inputs (DorlaTia.BlackfinCore's Flash_Relay and Flash_CANIO).
    /// </summary>
    internal enum FlashSettingsID : ushort
    {
        /// <summary>
        /// Older builds: four keys per onboard relay from 0x2C00. The count line words of relay 0
        /// are in LINE_ACTIVE_RELAY and those of relay 1 in LINE_PULSE_WIDTHS.
        /// </summary>
        RELAY0_ACTIVE_HIGH = 0x2C00,
        LINE_ACTIVE_RELAY = 0x2C01,
        RELAY0_HEARTBEAT_PERIOD = 0x2C02,
        RELAY0_HEARTBEAT_PW = 0x2C03,
        RELAY1_ACTIVE_HIGH = 0x2C04,
        LINE_PULSE_WIDTHS = 0x2C05,
        RELAY1_HEARTBEAT_PERIOD = 0x2C06,
        RELAY1_HEARTBEAT_PW = 0x2C07,

        /// <summary>
        /// Newer builds: one key per relay, the onboard relays then the CAN I/O expansion relays,
        /// two on each of modules 0, 1, 3, 7 and 15, one after another.
        /// </summary>
        RELAY0_SETTINGS = 0x2C10,
        RELAY1_SETTINGS = 0x2C11,
        CANIO_MOD0_R0_SETTINGS = 0x2C12,
        CANIO_MOD0_R1_SETTINGS = 0x2C13,
        CANIO_MOD1_R0_SETTINGS = 0x2C14,
        CANIO_MOD1_R1_SETTINGS = 0x2C15,
        CANIO_MOD3_R0_SETTINGS = 0x2C16,
        CANIO_MOD3_R1_SETTINGS = 0x2C17,
        CANIO_MOD7_R0_SETTINGS = 0x2C18,
        CANIO_MOD7_R1_SETTINGS = 0x2C19,
        CANIO_MOD15_R0_SETTINGS = 0x2C1A,
        CANIO_MOD15_R1_SETTINGS = 0x2C1B,
        INPUTFET0 = 0x2C1C,
        INPUTFET1 = 0x2C1D,

        /// <summary>
        /// The CAN I/O module's id (0 when none is found) and its channel configuration, one byte
        /// per channel in the order of the expansion relays.
        /// </summary>
        CANIO_FOUND = 0x3800,
        CANIO_VALID_CHANNELS = 0x3801,
    }
}
