/*
 * Encodes PROGRAM requests and decodes their replies for one device. Each Write method starts a
 * packet with CreateProgramPacket, which adds the transmitter's header and then the subcommand
 * byte. It appends its fields, closes the packet with WriteFooter and passes it to the transmitter
 * along with a ProgramPacketEventArgs. When a reply arrives, ReadProgram parses the payload by
 * subcommand into that same args object and calls GotResponsePacket. NotifyUser reports the
 * outcome through ReplyHandlerEvent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
	internal sealed class ProgramCommands
	{
		#region Member Variables
		/// <summary>
		/// Supplies the header addressing and performs the sends for every Write method.
		/// </summary>
		private readonly IPacketTransmitter packetTransmitter;
		#endregion
		#region Constructors
		internal ProgramCommands(IPacketTransmitter packetTransmitter)
		{
			this.packetTransmitter = packetTransmitter;
		}
		#endregion
		#region Nested type: ProgramPacketEventArgs
		/// <summary>
		/// Which properties are filled depends on the subcommand of the reply; the others keep
		/// their defaults.
		/// </summary>
		internal class ProgramPacketEventArgs : PacketEventArgs
		{
			#region Properties

			/// <summary>
			/// INIT counts a status byte of 0x01 as success, while BLOCK_LOAD counts 0x00 as
			/// success.
			/// </summary>
			public bool Successful { get; set; }
			public ushort State { get; set; }
			public ushort BlockNum { get; set; }
			public ushort BlockSize { get; set; }
			public byte[] BlockData { get; set; }
			public UInt32 StartAddress { get; set; }
			public List<UInt32> ErasedBlocks { get; set; }
			#endregion
			#region Methods

			/// <summary>
			/// ReadProgram calls this only after it has filled the fields for a recognised
			/// subcommand.
			/// </summary>
			internal void GotResponsePacket()
			{
				this.DataReceived();
			}

			protected override void NotifyUser(PacketEventArgs.Result result)
			{
				// With no subscriber, the result is dropped silently.
				if (this.ReplyHandlerEvent != null)
				{
					this.ReplyHandlerEvent(result, this);
				}
			}
			#endregion
			#region Delegates
			internal delegate void ReplyHandler(PacketEventArgs.Result result, ProgramPacketEventArgs args);
			#endregion
			#region Events
			internal event ReplyHandler ReplyHandlerEvent;
			#endregion
		}	
		#endregion
		#region Methods
		
		internal void ReadProgram(Packet packet, byte subCommand, PacketEventArgs args)
		{
			// A null packet throws, but null args returns quietly, since a reply may have no
			// pending request to fill.
			if (packet == null)
			{
				throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
			}
			if (args == null)
			{
				return;
			}
			if (!(args is ProgramPacketEventArgs))
			{
				throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
			}

			ProgramPacketEventArgs programPacketEventArgs = args as ProgramPacketEventArgs;

			if (subCommand == (byte)ProgramSubCommands.PROGRAM_INIT)
			{
				programPacketEventArgs.Successful = packet.ReadByte() == 0x01;
			}
			else if (subCommand == (byte)ProgramSubCommands.PROGRAM_ABORT ||
					 subCommand == (byte)ProgramSubCommands.PROGRAM_COMMIT ||
					 subCommand == (byte)ProgramSubCommands.PROGRAM_STATUS)
			{
				// ABORT, COMMIT and STATUS replies share one layout: a single 16-bit state.
				programPacketEventArgs.State = packet.ReadShort();
			}
			else if (subCommand == (byte)ProgramSubCommands.PROGRAM_BLOCK_LOAD)
			{
				programPacketEventArgs.Successful = packet.ReadByte() == 0x00;
				programPacketEventArgs.BlockNum = packet.ReadShort();
				programPacketEventArgs.BlockSize = packet.ReadShort();
			}
			else if (subCommand == (byte)ProgramSubCommands.PROGRAM_GET)
			{
				programPacketEventArgs.StartAddress = packet.ReadLong();
				long dataLength = packet.GetBytesRemaining();
				// An odd remainder is trimmed to even. For example, 7 bytes left copies 6 and
				// leaves the last one unread.
				if (dataLength % 2L != 0L)
				{
					dataLength -= 1L;
				}
				programPacketEventArgs.BlockData = new byte[dataLength];
				for (uint i = 0U; i < dataLength; i += 1U)
				{
					programPacketEventArgs.BlockData[(int)i] = packet.ReadByte();
				}
			}
			else
			{
				// Unrecognised subcommands return here without notifying the args.
				if (subCommand != (byte)ProgramSubCommands.PROGRAM_ERASE)
				{
					return;
				}
				programPacketEventArgs.ErasedBlocks = new List<uint>();
				// Reads whole 32-bit values only. For example, 10 remaining bytes yield two
				// entries and leave 2 bytes unread.
				while (packet.GetBytesRemaining() >= 4L)
				{
					programPacketEventArgs.ErasedBlocks.Add(packet.ReadLong());
				}
			}
			programPacketEventArgs.GotResponsePacket();
		}

		internal Packet CreateProgramPacket(ProgramSubCommands subCommand)
		{
			// The priority argument is NORMAL. The subcommand byte must come first, because
			// ReadProgram's caller reads it back before dispatching.
			Packet packet = new Packet(packetTransmitter.CreateStandardHeader((byte)Commands.PROGRAM, (byte)PacketPriorities.NORMAL));
			packet.WriteByte((byte)subCommand);
			return packet;
		}

		internal void WriteProgramInitAsync(VirtualBlackfin.FirmwareVersion version, uint startAddress, uint size, ushort blockSize, uint timestamp, ushort checksum, string comments, int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_INIT;
			Packet packet = CreateProgramPacket(programSubCommand);
			// Build is 16-bit but only its low byte is sent here.
			packet.WriteByte((byte)version.Build);
			packet.WriteByte(version.Major);
			packet.WriteShort(version.Minor);
			packet.WriteShort(version.Revision);
			packet.WriteLong(startAddress);
			packet.WriteLong(size);
			packet.WriteShort(blockSize);
			packet.WriteLong(timestamp);
			packet.WriteShort(checksum);
			// The comment field is a fixed 0x33 (51) bytes. Longer text is cut off, shorter text
			// is zero-padded, and each char keeps only its low 8 bits. comments must not be null.
			for (int j = 0; j < 0x33; j++)
			{
				if (j < comments.Length)
				{
					packet.WriteByte((byte)comments[j]);
				}
				else
				{
					packet.WriteByte(0x00);
				}
			}
			// This extra zero ends the field even when the comment fills all 51 bytes.
			packet.WriteByte(0);
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramAbortAsync(int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_ABORT;
			Packet packet = CreateProgramPacket(programSubCommand);
			// Abort, commit and status requests carry nothing beyond the subcommand byte.
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramCommitAsync(int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_COMMIT;
			Packet packet = CreateProgramPacket(programSubCommand);
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramStatusAsync(int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_STATUS;
			Packet packet = CreateProgramPacket(programSubCommand);
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramBlockLoadAsync(ushort index, byte[] data, int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_BLOCK_LOAD;
			Packet packet = CreateProgramPacket(programSubCommand);
			packet.WriteShort(index);
			// The length is written as 16 bits ahead of the raw bytes, so the receiver knows how
			// many follow the index.
			packet.WriteShort((ushort)data.Length);
			for (ushort i = 0; i < data.Length; i += 1)
			{
				packet.WriteByte(data[i]);
			}
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramGetAsync(uint startAddress, ushort size, int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_GET;
			Packet packet = CreateProgramPacket(programSubCommand);
			// The reply is decoded in the PROGRAM_GET branch of ReadProgram, which does not check
			// its length against size.
			packet.WriteLong(startAddress);
			packet.WriteShort(size);
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}

		internal void WriteProgramEraseBlockAsync(IEnumerable<uint> addresses, int timeout, ProgramPacketEventArgs args)
		{
			ProgramSubCommands programSubCommand = ProgramSubCommands.PROGRAM_ERASE;
			Packet packet = CreateProgramPacket(programSubCommand);
			// No count is written; the receiver sees one 32-bit address per item. An empty
			// sequence sends only the subcommand.
			foreach (uint value in addresses)
			{
				packet.WriteLong(value);
			}
			packet.WriteFooter();
			packetTransmitter.SendPacket(packet, (byte)Commands.PROGRAM, (byte)programSubCommand, timeout, args);
		}
		#endregion
	}
}
