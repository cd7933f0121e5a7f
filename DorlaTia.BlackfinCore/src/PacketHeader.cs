using System;
using System.Linq;

namespace DorlaTia.BlackfinCore
{
    /// <remarks>
    ///  <para>Use this class to create the appropriate headers for packets before you encode and send them</para>
    ///  
    ///  <para>Use this class to decode headers when you receive packets</para>
    ///  <para>
    ///  - cmd: the command you wish to send
    ///  - mstatus: the multi-status variable
    ///  - local: Set true if you want to only take effect locally
    ///  - from: your address if alone or the head address of a group for broadcast purposes
    ///  - to : the address you want to send to
    ///  </para>
    /// </remarks>
    internal sealed class PacketHeader
    {
        /// <summary>
        /// Layout of m_CommsID, high to low bits: priority 27-28, randomiser 23-26, command 17-22,
        /// multi-status 15-16, local 14, from 7-13, to 0-6. Bits 29-31 belong to no field.
        /// </summary>
        private const byte PRIORITY_MASK = 3; //0b11
        private const int PRIORITY_SHIFT = 27;
        private const byte RANDOM_MASK = 15; //0b1111
        private const int RANDOM_SHIFT = 23;
        private const byte COMMAND_MASK = 63; //0b11 1111
        private const int COMMAND_SHIFT = 17;
        private const byte MSTATUS_MASK = 3; //0b11
        private const int MSTATUS_SHIFT = 15;
        private const byte LOCAL_MASK = 1; //0b1
        private const int LOCAL_SHIFT = 14;
        private const byte FROM_MASK = 127; //0b111 1111
        private const int FROM_SHIFT = 7;
        private const byte TO_MASK = 127; //0b111 1111
        private const int TO_SHIFT = 0;

        public UInt32 m_CommsID = 0;

        private Random random = new Random();
        public PacketHeader()
        {
            ResetHeader();
        }

        /// <summary>
        /// Keeps commsid as given, so the randomiser comes from its bits rather than from a fresh
        /// random value.
        /// </summary>
        public PacketHeader(UInt32 commsid)
        {
            m_CommsID = commsid;
        }

        public void ResetHeader()
        {
            // Clear first, then draw the randomiser; in the reverse order the clear would wipe it.
            // Next(0, 15) yields 0 to 14.
            m_CommsID = 0;
            Randomiser = (byte)random.Next(0, 15);
        }

        /// <summary>
        /// Returns the packed 32-bit word that the properties below read and write.
        /// </summary>
        public uint GetHeader()
        {
            return m_CommsID;
        }


        public byte Priority
        {
            get
            {
                // Getters shift the field down and mask it, so the result always fits the field
                // width, here 0-3.
                return (byte)((m_CommsID >> PRIORITY_SHIFT) & (UInt32)PRIORITY_MASK);
            }
            set
            {
                // Each setter clears only its own bits with this constant, then ORs in the masked
                // value, leaving other fields untouched.
                UInt32 andval = 3892314111; // 0b1110 0111 1111 1111 1111 1111 1111 1111 (27 to 28)
                m_CommsID &= andval;
                // Masking keeps oversized values out of neighbouring fields: Priority = 6 stores 6
                // & 3 = 2.
                UInt32 orval = (UInt32)(value & PRIORITY_MASK) << PRIORITY_SHIFT;
                m_CommsID |= orval;
            }
        }
        
        public byte Randomiser
        {
            get
            {
                return (byte)((m_CommsID >> RANDOM_SHIFT) & (UInt32)RANDOM_MASK);
            }
            set
            {
                UInt32 andval = 4169138175; // 0b1111 1000 0111 1111 1111 1111 1111 1111 (23 to 26)
                m_CommsID &= andval;
                UInt32 orval = (UInt32)(value & RANDOM_MASK) << RANDOM_SHIFT;
                m_CommsID |= orval;
            }
        }

        public byte Command
        {
            get
            {
                return (byte)((m_CommsID >> COMMAND_SHIFT) & (UInt32)COMMAND_MASK);
            }
            set
            {
                UInt32 andval = 4286709759; // 0b1111 1111 1000 0001 1111 1111 1111 1111 (17 to 22)
                m_CommsID &= andval;
                // Example: Command = 5 ORs in 5 << 17 = 655360.
                UInt32 orval = (UInt32)(value & COMMAND_MASK) << COMMAND_SHIFT;
                m_CommsID |= orval;
            }
        }


        public byte MultiStatus
        {
            get
            {
                return (byte)((m_CommsID >> MSTATUS_SHIFT) & (UInt32)MSTATUS_MASK);
            }
            set
            {
                UInt32 andval = 4294868991; // 0b1111 1111 1111 1110 0111 1111 1111 1111 (15 to 16)
                m_CommsID &= andval;
                UInt32 orval = (UInt32)(value & MSTATUS_MASK) << MSTATUS_SHIFT;
                m_CommsID |= orval;
            }
        }

        public byte Local
        {
            get
            {
                return (byte)((m_CommsID >> LOCAL_SHIFT) & (UInt32)LOCAL_MASK);
            }
            set
            {
                UInt32 andval = 4294950911; // 0b1111 1111 1111 1111 1011 1111 1111 1111 (14)
                m_CommsID &= andval;
                UInt32 orval = (UInt32)(value & LOCAL_MASK) << LOCAL_SHIFT;
                m_CommsID |= orval;
            }
        }
        public byte From
        {
            get
            {
                return (byte)((m_CommsID >> FROM_SHIFT) & (UInt32)FROM_MASK);
            }
            set
            {
                UInt32 andval = 4294951039; // 0b1111 1111 1111 1111 1100 0000 0111 1111 (7 to 13)
                m_CommsID &= andval;
                UInt32 orval = (UInt32)(value & FROM_MASK) << FROM_SHIFT;
                m_CommsID |= orval;
            }
        }

        public byte To
        {
            get
            {
                return (byte)((m_CommsID >> TO_SHIFT) & (UInt32)TO_MASK);
            }
            set
            {
                UInt32 andval = 4294967168; // 0b1111 1111 1111 1111 1111 1111 1000 0000 (0 to 6)
                m_CommsID &= andval;
                // To = 200 stores 200 & 127 = 72.
                UInt32 orval = (UInt32)(value & TO_MASK) << TO_SHIFT;
                m_CommsID |= orval;
            }
        }
    }
}
