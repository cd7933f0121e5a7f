/*
 * Table-driven CRC-16 over the polynomial 0x1021, processed most significant bit first with a
 * starting value of zero. The static constructor fills a 256-entry table shared by all instances.
 * Each instance folds bytes into its own running value with PutByte, and Done returns that value
 * and resets it.
 */
namespace CRC
{
	internal class CRC16
    {
		private static ushort CRC16_POLY = 0x1021;
        private static ushort[] crcTable = new ushort[256];

		public CRC16()
		{
		}

		static CRC16()
		{
			InitTable();
		}

		public static void InitTable()
		{
			// Each entry is the remainder of dividing the index, placed in the high byte, by the
			// polynomial. For example, index 1 starts as 0x0100, reaches 0x8000 after seven
			// shifts, and the eighth step gives (0x10000 ^ 0x1021) truncated to 0x1021.
			for (int i = 0; i < 256; i++)
			{
				ushort remainder = 0;
				byte dividend = (byte)i;

				// -- XOR the data with the "dividend"
				remainder ^= (ushort)(dividend << 8);

				for (int iBit = 0; iBit < 8; iBit++)
				{
					// -- Perform modulo-2 division
					if ((remainder & 0x8000) != 0)
					{
						remainder = (ushort)((remainder << 1) ^ CRC16_POLY);
					}
					else
					{
						remainder <<= 1;
					}
				}

				// -- Store result
				crcTable[i] = remainder;
			}
		}

		private ushort m_crc = 0;

		public void PutByte(byte data)
		{
			// The table index is the running value's high byte XOR the new byte, and the low byte
			// is shifted up to meet the entry. From zero, PutByte(0x01) gives table[1] = 0x1021.
			m_crc = (ushort)((m_crc << 8) ^ crcTable[(data ^ (m_crc >> 8)) & 0xff]);
		}

		public ushort Done()
		{
			ushort crc = m_crc;
			// Resetting here lets the same instance start the next checksum without being
			// recreated.
			m_crc = 0;
			return crc;
		}
	}
}
