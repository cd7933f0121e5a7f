/*
 * Maps each interface id to a list of device bytes; the constructor creates an empty list for
 * every id from 0 to INTERFACE_MAX.
 */
using System.Collections.Generic;

namespace DorlaTia.BlackfinCore
{
    public class TopologyData
    {
        public static byte INTERFACE_UART0 = 0;
        public static byte INTERFACE_UART1 = 1;
        public static byte INTERFACE_CAN0 = 2;
        public static byte INTERFACE_CAN1 = 3;
        public static byte INTERFACE_MAX = INTERFACE_CAN1;

        internal Dictionary<byte, List<byte>> m_data;

        public List<byte> GetDevices(byte interfaceId)
        {
            // Ids above INTERFACE_MAX at construction time have no entry, so the indexer throws
            // KeyNotFoundException for them.
            return m_data[interfaceId];
        }
        
        public TopologyData()
        {
            m_data = new Dictionary<byte, List<byte>>();
            for (byte k = 0; k <= INTERFACE_MAX; k++ )
            {
                m_data.Add(k, new List<byte>());
            }
        }
    }
}
