/*
 * Joins multi-part packets back into one packet. Reconstruct reads each incoming header, picks a
 * buffer slot by matching command, from, local, priority and to, and appends the body through
 * AddPacket. On an end packet it checks a trailing CRC-8 byte; if it matches, GetCompletePacket
 * builds a single packet and frees the slot. The started and finished flags are shared by all
 * slots. A start packet enables appending for every slot. A middle or end packet that arrives
 * while not started, or with no slot found, calls Reset, which stops appending everywhere until
 * the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CRC;
using System.IO;

namespace DorlaTia.BlackfinCore
{
    internal class BlackfinReconstructor
    {
        /// <summary>
        /// Slots are reused rather than removed; a slot is free when m_inUse is false.
        /// </summary>
        private List<BlackfinReconstructorData> m_reconstructorData = new List<BlackfinReconstructorData>();
        private CRC8 crc = new CRC8();

        /// <summary>
        /// Shared by all slots: appending happens only while started and not finished.
        /// </summary>
        private Boolean m_Started;
        private Boolean m_Finished;

        public BlackfinReconstructor()
        {

        }
        ~BlackfinReconstructor()
        {
            m_reconstructorData.Clear();
        }

        /// <summary>
        /// First looks for a slot whose header matches on every field except randomiser and
        /// multi-status, so all parts of one message land in the same slot. Failing that, it resets
        /// and returns the first slot not in use. Null means no slot matches and every slot is
        /// busy.
        /// </summary>
        private BlackfinReconstructorData FindReconstructorDataOrEmptyRecon(PacketHeader header)
        {
            foreach(BlackfinReconstructorData data in m_reconstructorData)
            {
                PacketHeader dataheader = data.m_header;
                if((dataheader.Command == header.Command)
                    && (dataheader.From == header.From)
                    && (dataheader.Local == header.Local)
                    && (dataheader.Priority == header.Priority)
                    && (dataheader.To == header.To))
                {
                    return data;
                }
            }
            foreach(BlackfinReconstructorData data in m_reconstructorData)
            {
                if (data.m_inUse == false)
                {
                    data.ResetData();
                    return data;
                }
            }
            return null;
        }

        internal Packet Reconstruct(Packet packet)
        {
            PacketHeader header = packet.GetHeaderIncoming();
            BlackfinReconstructorData recon = FindReconstructorDataOrEmptyRecon(header);

            //each start packet flag shows us a new multi-packet message,
            //this multi-message reconstructor looks for the header information and when it locates the start, it continues to 
            //add packets to the data until an end packet shows up
            //bundling them into a single packet.
            switch ((MultiPacketStatus)header.MultiStatus)
            {
                case MultiPacketStatus.START_OF_MANY:

                    if (recon != null)
                    {
                        // A start packet discards anything already collected for this header and
                        // begins again.
                        recon.ResetData();
                    }
                    else
                    {
                        recon = new BlackfinReconstructorData();
                        m_reconstructorData.Add(recon);
                    }
                    recon.m_inUse = true;
                    m_Started = true;
                    m_Finished = false;
                    recon.m_header = header;
                    // The stored header is marked single so the rebuilt packet reads as one whole
                    // message.
                    recon.m_header.MultiStatus = (byte)MultiPacketStatus.SINGLE;
                    AddPacket(recon, packet);
                    break;

                case MultiPacketStatus.ONE_OF_MANY:
                    // A middle part with no prior start, or with no slot, drops progress via
                    // Reset, but the slot keeps its data.
                    if ((m_Started == true) && (recon != null))
                    {
                        AddPacket(recon, packet);
                    }
                    else { Reset(); }

                    //our return packet is null, as we haven't finished reconstructing it yet
                    break;

                case MultiPacketStatus.END_OF_MANY:

                    if ((m_Started == true) && (recon != null))
                    {
                        AddPacket(recon, packet);
                        if (recon.m_DataSize <= 0)
                        {
                            break;
                        }
                        // The last collected byte is the checksum, and CRC-8 is fed every byte
                        // before it. Example: with 10 collected bytes, bytes 0 to 8 go through the
                        // CRC and the result is compared with byte 9.
                        byte extraByte = recon.m_Data[recon.m_DataSize - 1];
                        for (int i = 0; i < (recon.m_DataSize - 1); ++i)
                        {
                            crc.PutByte(recon.m_Data[i]);
                        }
                        // On a mismatch the method falls through and returns null, and the slot
                        // stays in use with its data.
                        if (crc.Done() == extraByte)
                        {
                            return GetCompletePacket(recon);
                        }
                    }
                    else { Reset(); }
                    break;
            }
            return null;
        }
        private void AddPacket(BlackfinReconstructorData recon, Packet packet)
        {
            PacketHeader header = packet.GetHeaderIncoming();
            if ((m_Started == true) && (m_Finished == false))
            {
                // Reading continues from where GetHeaderIncoming left the pointer, just past the
                // four-byte header, so only the body is copied.
                long size = packet.GetPacketSize() - 5 /*remove header and crc size, as the crc is calculated on the final bit*/;

                // Example: the buffer holds 20000 bytes, 19990 are already filled and a 20-byte
                // body arrives. That exceeds the 10 free bytes, so the slot is cleared and
                // reconstruction stops until the next start.
                if (size > (long)recon.m_Data.Length - recon.m_DataSize)
                {
                    //message is larger than the reconstruction buffer, drop it
                    recon.ResetData();
                    Reset();
                    return;
                }

                // If the packet ends early, copying stops and the bytes already read stay in the
                // slot.
                try
                {
                    for (long i = 0; i < size; i++)
                    {
                        recon.m_Data[recon.m_DataSize++] = packet.ReadByte();
                    }
                }
                catch (EndOfStreamException)
                {

                }
            }
        }

        #region helpers
        /// <summary>
        /// Reset the reconstructor
        /// </summary>
        public void Reset()
        {
            m_Started = false;
            m_Finished = true;
        }

        /// <summary>
        /// Extracts the actual data packet from the reconstructor, should be called after Reconstruct returns a packet
        /// </summary>
        /// <returns>Packet</returns>
        private Packet GetCompletePacket (BlackfinReconstructorData recon)
        {
            // The header is written without a start-of-frame marker, followed by every collected
            // byte including the trailing checksum byte. Resetting the slot afterwards frees it
            // for reuse.
            Packet output = new Packet();

            output.WriteHeader(recon.m_header, Packet.DEFAULT_RESPONSE_VALUE, false);

            for (int i = 0; i < recon.m_DataSize; i++)
            {
                output.WriteRawByte(recon.m_Data[i]);
            }

            output.ResetReadPtr();

            recon.ResetData();
            return output;
        }
        #endregion
    }
}
