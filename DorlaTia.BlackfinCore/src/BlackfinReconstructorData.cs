/*
 * Holds one in-progress message for the reconstructor: its header, a fixed 20000-byte buffer with
 * a fill count, and a busy flag.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    internal class BlackfinReconstructorData
    {
        public PacketHeader m_header = new PacketHeader();
        public byte[] m_Data = new byte[20000];
        public int m_DataSize;
        public bool m_inUse;

        public void ResetData()
        {
            m_header.ResetHeader();
            Array.Clear(m_Data, 0, m_Data.Length);
            m_DataSize = 0;
            m_inUse = false;
        }
    }
}
