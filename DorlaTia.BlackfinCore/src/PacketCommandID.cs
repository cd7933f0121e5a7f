namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Command codes and numbered sub-commands of the flash table, list devices and filesystem
    /// command classes.
    /// </summary>
    internal enum PacketCommandID : byte
    {
        ListDevices = (byte)Commands.LIST_DEVICES,
        Filesystem = (byte)Commands.FILESYSTEM,
        FlashTable = (byte)Commands.FLASH_TABLE,
        Subcommand00 = 0x00,
        Subcommand01 = 0x01,
        Subcommand02 = 0x02,
        Subcommand03 = 0x03,
        Subcommand04 = 0x04,
        Subcommand05 = 0x05,
        Subcommand06 = 0x06,
        Subcommand07 = 0x07,
        Subcommand08 = 0x08,
    }
}
