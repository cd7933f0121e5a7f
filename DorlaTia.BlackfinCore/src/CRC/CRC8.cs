/*
 * Table-driven CRC-8 over the polynomial 0x8D, processed most significant bit first from zero. It
 * follows the same shape as the 16-bit class: a shared table built once, a per-instance running
 * byte, and Done to read and reset it.
 */
namespace CRC
{
	internal class CRC8
	{
		private static ushort CRC8_POLY = 0x8D;
		private static byte[] crcTable = new byte[256];

		static CRC8()
		{
			InitTable();
		}

		public static void InitTable()
		{
			// For example, index 1 is shifted up to 0x80 in seven steps, and the eighth step gives
			// (0x100 ^ 0x8D) truncated to 0x8D.
			for (int i = 0; i < 256; i++)
			{
				byte remainder = 0;
				byte dividend = (byte)i;

				// -- XOR the data with the "dividend"
				remainder ^= dividend;

				// -- Perform modulo-2 division
				for (int iBit = 0; iBit < 8; iBit++)
				{
					if ((remainder & 0x80) == 0x80)
					{
						remainder = (byte)((remainder << 1) ^ CRC8_POLY);
					}
					else
					{
						remainder = (byte)(remainder << 1);
					}
				}

				// -- Store result
				crcTable[i] = remainder;
			}
		}

		private byte m_crc = 0;

		public void PutByte(byte data)
		{
			// Shifting a byte left by 8 leaves no bits after the byte cast. The new value is
			// therefore just the table entry at data XOR the running value.
			m_crc = (byte)((m_crc << 8) ^ crcTable[(data ^ m_crc) & 0xff]);
		}

		public byte Done()
		{
			byte crc = m_crc;
			m_crc = 0;
			return crc;
		}
	}
}
