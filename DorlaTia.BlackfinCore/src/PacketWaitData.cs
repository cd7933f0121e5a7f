/*
 * Pairs a command byte with a subcommand byte and compares instances by both values.
 */
namespace DorlaTia.BlackfinCore
{
    class PacketWaitData
    {
        public readonly byte command;
        public readonly byte subcommand;

        public PacketWaitData(byte command, byte subcommand)
        {
            this.command = command;
            this.subcommand = subcommand;
        }

        public override bool Equals(object obj) 
        {
            var other = obj as PacketWaitData;
            return other != null 
                && command == other.command
                && subcommand == other.subcommand;
        }

        public override int GetHashCode()
        {
            // E.g. (1, 2) hashes to 257; distinct pairs such as (0, 255) and (1, 0) both hash to
            // 255, but Equals still tells them apart.
            return command * 255 + subcommand;
        }

    }
}
