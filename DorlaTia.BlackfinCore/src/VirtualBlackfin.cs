using System;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorlaTia.BlackfinCore
{
	internal sealed class VirtualBlackfin : IPacketTransmitter
	{
		#region Device_Types
		public const uint DEVICE_TYPE_UNKNOWN = 0x00;
		public const uint DEVICE_TYPE_TOOL = 0x02;
		public const uint DEVICE_TYPE_PEOPLE_COUNTER = 0x2A;
		public const uint DEVICE_TYPE_SNAKY_QUEUE = 0x2C;
		public const uint DEVICE_TYPE_QUEUE_MONITOR = 0x2D;
		public const uint DEVICE_TYPE_VALCAM = 0x2F;
		#endregion
		#region Events
		internal event BlackfinEventHandler<Packet> WriteDataEvent;

		public event BlackfinEventHandler<bool> FlashTableChanged;

		public event BlackfinEventHandler<byte> CanIDChangingEvent;

		public event BlackfinEventHandler<byte> GotPingResponseEvent;
		#endregion
		#region Properties


		/// <summary>
		/// Gets or sets the timeout used for communication with this unit.
		/// </summary>
		public int TimeOut { get; internal set; }

		/// <summary>
		/// Gets the firmware version running on this device.
		/// </summary>
		public FirmwareVersion Firmware { get; internal set; }

		internal DiagnosticsCommands DiagnosticCommands
		{
			get { return m_diagnosticsCommands; }
		}

		internal FlashTableCommands FlashTableCommands
		{
			get { return m_flashTableCommands; }
		}

		internal CountLogCommands CountLogCommands
		{
			get { return m_countLogCommands; }
		}

		internal DebugCommands DebugCommands
		{
			get { return m_debugCommands; }
		}

		internal WorldInfoCommands WorldInfoCommands
		{
			get { return m_worldInfoCommands; }
		}

		internal PeopleCounterCommands PeopleCounterCommands
		{
			get { return m_peopleCounterCommands; }
		}

		internal ColdfireCommands ColdfireCommands
		{
			get { return m_coldfireCommands; }
		}

		internal StreamCommands StreamCommands
		{
			get { return m_streamCommands; }
		}

		internal TargetsCommands TargetsCommands
		{
			get { return m_targetsCommands; }
		}

		internal DateTimeCommands DateTimeCommands
		{
			get { return m_dateTimeCommands; }
		}

		internal ProductionDataCommands ProductionDataCommands
		{
			get { return m_productionDataCommands; }
		}

		internal ListDevicesCommands ListDevicesCommands
		{
			get { return m_listDevicesCommands; }
		}

		internal ResetUnitCommands ResetUnitCommands
		{
			get { return m_resetUnitCommands; }
		}

		internal TopologyCommands TopologyCommands
		{
			get { return m_topologyCommands; }
		}

		internal FilesystemCommands FileSystemCommands
		{
			get { return m_filesystemCommands; }
		}

		internal VideoCommands VideoCommands
		{
			get { return m_videoCommands; }
		}

		internal ProgramCommands ProgramCommands
		{
			get { return programCommands; }
		}

		/// <summary>
		/// Gets the list of IDs of the direct slaves of this device.
		/// </summary>
		public ObservableCollection<Byte> Slaves
		{
			get { return m_slaves; }
			set { m_slaves = value; }
		}

		/// <summary>
		/// Gets the CAN ID of this unit as used in CAN addressed packets.
		/// </summary>
		public Byte Address
		{
			get { return m_AddressID; }
		}

		/// <summary>
		/// Get or set the board byte of this unit.
		/// </summary>
		public Byte DSPBoardType
		{
			get { return m_dsp; }
			set { m_dsp = value; }
		}

		/// <summary>
		/// Gets or sets the device type of this unit.
		/// </summary>
		public UInt32 DeviceType
		{
			get { return m_deviceType; }
			set { m_deviceType = value; }
		}

		/// <summary>
		/// Gets a value indicating whether or not this unit is enabled in software.
		/// </summary>
		public bool Enabled
		{
			get { return m_bEnabled; }
		}

		/// <summary>
		/// Gets the randomised ID of this device as recorded from ADAPT announcements.
		/// </summary>
		public UInt16 RandomID
		{
			get { return m_RandomID; }
		}

		/// <summary>
		/// Gets the list of streams that this device is clocked through.
		/// </summary>
		public List<StreamData> StreamList
		{
			get { return m_StreamList; }
		}

		/// <summary>
		/// Gets the CAN ID of this unit as used in CAN addressed packets.
		/// </summary>
		public Byte CanID
		{
			get { return m_AddressID; }
		}

		/// <summary>
		/// Gets or sets the pending CAN ID to use when the Blackfin next responds.
		/// </summary>
		public byte? PendingAddress { get; set; }
		#endregion
		#region Member Variables
		private int m_StreamClockIndex;

		private Byte m_AddressID;
		private Byte m_PCID;
		private UInt16 m_RandomID;

		private bool m_bEnabled;

		private System.Collections.Generic.List<PacketEventArgs> m_pendingPackets = new System.Collections.Generic.List<PacketEventArgs>();

		private BlackfinReconstructor m_PacketReconstructor = new BlackfinReconstructor();

		private UInt32 m_deviceType;

		private List<StreamData> m_StreamList = new List<StreamData>();

		private List<DispatcherTimer> m_expectedFlashREs = new List<DispatcherTimer>();

		private readonly DiagnosticsCommands m_diagnosticsCommands;

		private readonly FlashTableCommands m_flashTableCommands;

		private readonly CountLogCommands m_countLogCommands;

		private readonly DebugCommands m_debugCommands;

		private readonly WorldInfoCommands m_worldInfoCommands;

		private readonly PeopleCounterCommands m_peopleCounterCommands;

		private readonly ColdfireCommands m_coldfireCommands;

		private readonly StreamCommands m_streamCommands;

		private readonly TargetsCommands m_targetsCommands;

		private readonly DateTimeCommands m_dateTimeCommands;

		private readonly ProductionDataCommands m_productionDataCommands;

		private readonly ListDevicesCommands m_listDevicesCommands;

		private readonly ResetUnitCommands m_resetUnitCommands;

		private readonly TopologyCommands m_topologyCommands;

		private readonly FilesystemCommands m_filesystemCommands;

		private readonly VideoCommands m_videoCommands;

		private readonly ProgramCommands programCommands;

		private readonly object m_packetArgsLock = new object();

		private Byte m_dsp;

		private ObservableCollection<Byte> m_slaves = new ObservableCollection<byte>();
		#endregion
		#region Constructors
		/// <summary>
		/// Initialize runs first because it zeroes the address and the parent ID. The three
		/// arguments are assigned after it so that the reset does not wipe them.
		/// </summary>
		public VirtualBlackfin(Byte address, Byte from, UInt16 randomid)
		{
			m_diagnosticsCommands = new DiagnosticsCommands(this);
			m_flashTableCommands = new FlashTableCommands(this);
			m_countLogCommands = new CountLogCommands(this);
			m_debugCommands = new DebugCommands(this);
			m_worldInfoCommands = new WorldInfoCommands(this);
			m_peopleCounterCommands = new PeopleCounterCommands(this);
			m_coldfireCommands = new ColdfireCommands(this);
			m_streamCommands = new StreamCommands(this);
			m_targetsCommands = new TargetsCommands(this);
			m_dateTimeCommands = new DateTimeCommands(this);
			m_productionDataCommands = new ProductionDataCommands(this);
			m_listDevicesCommands = new ListDevicesCommands(this);
			m_resetUnitCommands = new ResetUnitCommands(this);
			m_topologyCommands = new TopologyCommands(this);
			m_videoCommands = new VideoCommands(this);
			programCommands = new ProgramCommands(this);
			m_filesystemCommands = new FilesystemCommands(this);

			Initialize();
			m_AddressID = address;
			m_PCID = from;
			m_RandomID = randomid;
		}
		#endregion
		#region Methods

		/// <summary>
		/// Cancels every request still waiting and then sets the list to null. From then on the
		/// lookups return nothing and SendPacket no longer queues requests. A second call does
		/// nothing.
		/// </summary>
		internal void CleanupVirtualBlackfin()
		{
			lock (m_packetArgsLock)
			{
				if (m_pendingPackets == null)
				{
					return;
				}
				foreach (PacketEventArgs event_args in m_pendingPackets)
				{	
					event_args.Cancel();
				}
				m_pendingPackets.Clear();
				m_pendingPackets = null;
			}
		}

		/// <summary>
		/// The header argument is not used. Only the packet is passed to the reconstructor.
		/// </summary>
		internal Packet ReconstructPacket(Packet packet, PacketHeader header)
		{
			return m_PacketReconstructor.Reconstruct(packet);
		}

		public void SetParentID(Byte id)
		{
			m_PCID = id;
		}

		/// <summary>
		/// Resets the addresses, the type and the stream round-robin. It also rebuilds the four
		/// default streams, all switched off, and enables the unit again. Calling it on a live unit
		/// clears its CAN ID and parent ID.
		/// </summary>
		public void Initialize()
		{
			m_AddressID = 0;
			m_PCID = 0;
			DeviceType = DEVICE_TYPE_UNKNOWN;
			m_StreamClockIndex = 0;

			m_StreamList.Clear();
			m_StreamList.Add(new StreamData(false, "Result Data (Simple 2 Count Lines)", (byte)Commands.PEOPLE_COUNTER, 0, 1, 2, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Targets", (byte)Commands.RETRACKER_TGT, (byte)RetrackerTgtSubCommands.POSLIST, 1, 2, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Diagnostic Table", (byte)Commands.DIAGNOSTICS, LowLevelDefinitions.DIAGNOSTICS_TABLE_STREAM_COMMAND, 8, 3, 1, 1200));
			m_StreamList.Add(new StreamData(false, "Video Stream", (byte)Commands.VIDEO, (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_FRAMES, 16, 2, 1, 1200));
			m_bEnabled = true;
		}

		/// <summary>
		/// Called periodically to refresh the packet streaming state of this unit.
		/// </summary>
		public void ClockObject()
		{
			// Each call services one stream, taking them in turn. With four streams, a given
			// stream is checked once every four calls.
			if (m_bEnabled && m_StreamList.Count > 0)
			{
				StreamData Action = m_StreamList[m_StreamClockIndex];

				if (Action.stream == true)
				{
					// DateTime ticks are 100 ns, so 5,000,000 ticks is 0.5 s. The request is
					// re-sent only if more than half a second has passed since lastreq.
					if ((DateTime.Now.Ticks - Action.lastreq) > 5000000)
					{
						this.StreamCommands.WriteStreamRequestAsync(Action, 0, null);
					}
				}

				// Wraps the index back to the first stream. This keeps it within the list after
				// the last entry.
				if (++m_StreamClockIndex >= m_StreamList.Count)
				{
					m_StreamClockIndex = 0;
				}
			}
		}

		/// <summary>
		/// Switches every stream whose command code matches, not only the first one. An unknown
		/// code changes nothing.
		/// </summary>
		public void ToggleStream(Commands streamtype, bool onoff)
		{
			int idx;

			for (idx = 0; idx < m_StreamList.Count; ++idx)
			{
				StreamData action = m_StreamList[idx];

				if (action.commandcode == (Byte)streamtype)
				{
					action.stream = onoff;
				}
			}
		}

		/// <summary>
		/// Gets the number of pending packets with the specified command code and optional subcommand code.
		/// </summary>
		/// <param name="command">The command byte of the packets to look for.</param>
		/// <param name="subCommand">The optional subcommand byte of the packets to look for.</param>
		/// <returns>Returns the number of matching packets how many were found.</returns>
		public UInt32 GetPendingPacketsCount(Byte command, Byte? subCommand)
		{
			// A null subCommand counts every pending request with the command, whatever its
			// subcommand. The result is 0 once cleanup has run.
			lock (m_packetArgsLock)
			{
				if (m_pendingPackets == null)
				{
					return 0;
				}
				UInt32 count = 0;
				foreach (PacketEventArgs event_args in m_pendingPackets)
				{
					if (event_args.Command == command)
					{
						if (subCommand != null)
						{
							if (subCommand.Value != event_args.SubCommand)
							{
								continue;
							}
						}
						++count;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Returns the first pending request that claims this reply. A count of -1 means the
		/// request accepts any number of replies and stays in the list. Otherwise each match uses
		/// up one expected reply, and the request is removed when the count reaches zero.
		/// </summary>
		private PacketEventArgs FindPacketEventArgs(Packet pkt, byte command, byte subCommand)
		{
			PacketEventArgs packetEventArgs = null;
			lock (m_packetArgsLock)
			{
				if (m_pendingPackets == null)
				{
					return null;
				}
				foreach (PacketEventArgs outstanding_packet in m_pendingPackets)
				{
					if (outstanding_packet.IsPacket(pkt, command, subCommand) == true)
					{
						packetEventArgs = outstanding_packet;
						break;
					}
				}

				if (packetEventArgs != null)
				{
					if (packetEventArgs.m_nPendingResponses != -1)
					{
						if (--packetEventArgs.m_nPendingResponses == 0)
						{
							m_pendingPackets.Remove(packetEventArgs);
						}
					}
				}
			}
			return packetEventArgs;
		}

		/// <summary>
		/// The priority argument is not used in the header; the priority is always written as 1.
		/// From is the parent ID and To is this unit's CAN ID.
		/// </summary>
		public PacketHeader CreateStandardHeader(byte command = 0, byte priority = (byte)PacketPriorities.NORMAL)
		{
			PacketHeader outgoing_packet_header = new PacketHeader();
			outgoing_packet_header.Command = command;
			outgoing_packet_header.From = m_PCID;
			outgoing_packet_header.To = m_AddressID;
			outgoing_packet_header.Local = 0;
			outgoing_packet_header.MultiStatus = (byte)MultiPacketStatus.SINGLE;
			outgoing_packet_header.Priority = (byte)PacketPriorities.NORMAL;
			return outgoing_packet_header;
		}

		/// <summary>
		/// Returns false only when the packet comes from another device or carries a flash-table
		/// random ID that does not match. Packets too short to hold a subcommand are accepted but
		/// not dispatched.
		/// </summary>
		internal bool ProcessPacketFromID(PacketHeader id, Packet packet)
		{
			Commands claimed_command;
			Byte subcommand = 0;
			UInt16 received_random_id = 0;

			// Any command addressed from another device other than this one is ignored.
			if (id.From != 0)
			{
				if (id.From != m_AddressID)
				{
					return false;
				}
			}

			// For a wrapped packet the real command is the first payload byte after the inner
			// header. That byte must be read before the subcommand.
			if (Commands.CAN_WRAPPER == (Commands)id.Command)
			{
				packet.GetHeaderIncoming();
				claimed_command = (Commands)packet.ReadByte();
			}
			else
			{
				claimed_command = (Commands)id.Command;
			}

			if (claimed_command == Commands.LIST_DEVICES)
			{
				subcommand = 0;
			}
			else if (claimed_command == Commands.STREAM_REQUEST)
			{
				subcommand = 0;
			}
			else if (claimed_command == Commands.FLASH_TABLE)
			{				
				// A flash-table reply starts with a two-byte random ID and then the subcommand, so
				// it needs at least 3 bytes. A different random ID means the reply belongs to
				// another device that shares this address.
				if (packet.GetBytesRemaining() >= 3)
				{
					received_random_id = packet.ReadShort();
					if (received_random_id != m_RandomID) 
					{
						return false;
					}
					subcommand = packet.ReadByte();
				}
				else 
				{
					return true;
				}
			}
			else
			{
				if (packet.GetBytesRemaining() > 0)
				{
					subcommand = packet.ReadByte();
				}
				else
				{
					return true;
				}
			}

			bool fake_filesystem_subcommand = false;
			// Long-name reads are matched against pending requests under the short-name
			// subcommand. The real subcommand is restored before dispatch so that the reader can
			// parse the long form.
			if (claimed_command == Commands.FILESYSTEM && subcommand == (byte)FilesystemSubCommands.READ_ENTRY_LONG_NAME)
			{
				fake_filesystem_subcommand = true;
				subcommand = (byte)FilesystemSubCommands.READ_ENTRY_SHORT_NAME;
			}

			PacketEventArgs packetEventArgs = this.FindPacketEventArgs(packet, (byte)claimed_command, subcommand);

			if (claimed_command == Commands.FILESYSTEM && fake_filesystem_subcommand == true)
			{
				subcommand = (byte)FilesystemSubCommands.READ_ENTRY_LONG_NAME;
			}

			switch (claimed_command)
			{
				case Commands.LIST_DEVICES: this.ListDevicesCommands.ReadListDevices(packet, subcommand, packetEventArgs); break;
				case Commands.FLASH_TABLE: this.FlashTableCommands.ReadFlashTable(packet, received_random_id, subcommand, packetEventArgs); break;
				case Commands.STREAM_REQUEST: this.StreamCommands.ReadStream(packet,subcommand, packetEventArgs); break;
				case Commands.DEBUG: this.DebugCommands.ReadDebug(packet, subcommand, packetEventArgs); break;
				case Commands.RESET_UNIT: this.ResetUnitCommands.ReadResetUnit(packet,subcommand, packetEventArgs); break;
				case Commands.DATETIME: this.DateTimeCommands.ReadDateTime(packet, subcommand, packetEventArgs); break;
				case Commands.RETRACKER_TGT: this.TargetsCommands.ReadTargets(packet, subcommand, packetEventArgs); break;
				case Commands.COUNTS: this.CountLogCommands.ReadCountLog(packet, subcommand, packetEventArgs); break;
				case Commands.PEOPLE_COUNTER: this.PeopleCounterCommands.ReadPeopleCounter(packet, subcommand, packetEventArgs); break;
				case Commands.DIAGNOSTICS: this.DiagnosticCommands.ReadDiagnosticsLog(packet, subcommand, packetEventArgs); break;
				case Commands.WORLD_INFO: this.WorldInfoCommands.ReadWorldInfo(packet, subcommand, packetEventArgs); break;
				case Commands.PRODUCTION_DATA: this.ProductionDataCommands.ReadProductionData(packet, subcommand, packetEventArgs); break;
				case Commands.COLDFIRE: this.ColdfireCommands.ReadColdfire(packet, subcommand, packetEventArgs); break;
				case Commands.PROGRAM: this.programCommands.ReadProgram(packet, subcommand, packetEventArgs); break;
				case Commands.VIDEO: this.VideoCommands.ReadVideo(packet, subcommand, packetEventArgs); break;
				case Commands.FILESYSTEM: this.FileSystemCommands.ReadFilesystem(packet, subcommand, packetEventArgs); break;
			}

			// Single-shot stream requests are told that data arrived only after the reader has
			// consumed the packet.
			StreamCommands.SingleShotStreamPacketEventArgs single_stream = packetEventArgs as StreamCommands.SingleShotStreamPacketEventArgs;
			if (single_stream != null)
			{
				single_stream.GotData();
			}

			return true;
		}

		/// <summary>
		/// Called by the library when a flow control packet arrives from this device.
		/// </summary>
		/// <param name="id">The header of the packet.</param>
		/// <param name="packet">The incoming packet data.</param>
		internal void ProcessTopologyPacketFromID(PacketHeader id, Packet packet)
		{
			// Only flow-control RE packets carrying resend (topology) data are accepted. Anything
			// else is a caller error and throws.
			if (id.Command != FlowControl.FLOW_RE)
			{
				throw new InvalidOperationException("Cannot handle non-RE packets in this function");
			}

			if ((FlowControl.RECommand)packet.ReadByte() != FlowControl.RECommand.REResendData)
			{
				throw new InvalidOperationException("Cannot handle non-topology RE packets in this function");
			}

			PacketEventArgs packetEventArgs = this.FindPacketEventArgs(packet, id.Command, (byte)FlowControl.RECommand.REResendData);

			this.TopologyCommands.ReadTopologyData(packet, packetEventArgs);
		}

		/// <summary>
		/// A local discovery goes out with To set to 0. Its payload holds the random ID, the
		/// original sender and a trailing 1. A non-local discovery has an empty payload.
		/// </summary>
		public void WriteDeviceDescovery(bool local, byte original_sender = 0)
		{
			PacketHeader super_header = CreateStandardHeader((byte)Commands.DISCOVERY_REQUEST, (byte)PacketPriorities.NORMAL);

			if (local == true)
			{
				super_header.Local = 1;
				super_header.To = 0;
			}
			else
			{
				super_header.Local = 0;
			}

			Packet packet = new Packet(super_header);

			if (local == true)
			{
				packet.WriteShort(m_RandomID);
				packet.WriteByte(original_sender);
				packet.WriteByte(1);
			}

			packet.WriteFooter();

			this.SendPacket(packet);
		}

		/// <summary>
		/// Broadcast discovery goes to address 0 with LIST_DEVICES. The header is written with the
		/// literal values shown rather than through CreateStandardHeader.
		/// </summary>
		public void WriteBroadcastDeviceDescovery()
		{
			Packet packet = new Packet();
			PacketHeader header = new PacketHeader();

			header.To = 0;
			header.From = m_PCID;
			header.Command = (Byte)Commands.LIST_DEVICES;
			header.MultiStatus = (byte)MultiPacketStatus.SINGLE;
			header.Priority = (byte)PacketPriorities.NORMAL;
			header.Randomiser = 0;
			header.Local = 0;

			packet.WriteHeader(header, 21, true);
			packet.WriteFooter();
			this.SendPacket(packet);

		}

		/// <summary>
		/// Performs a synchronous send operation on the given packet.
		/// </summary>
		/// <param name="packet">The packet data that is to be transmitted.</param>
		private void SendPacket(Packet packet)
		{
			SendPacket(packet, 0, 0, 0, null);
		}

		/// <summary>
		/// Performs a synchronous send operation on the given packet.
		/// </summary>
		/// <param name="packet">The packet data that is to be transmitted.</param>
		/// <param name="command">The command byte that is being sent.</param>
		/// <param name="subcommand">The subcommand byte that is being sent.</param>
		/// <param name="timeout">The timeout in milliseconds.</param>
		/// <param name="args">The handler that is used to recieve responses and deal with timeouts.</param>
		public void SendPacket(Packet packet, Byte command, Byte subcommand, int timeout, PacketEventArgs args)
		{
			// Broadcast's are not filtered by this as they have to_address == 0 && from_address == 0 && command == 0;
			PacketHeader outgoing_packet_header = packet.GetHeaderOutgoing();
			// A packet with From 0 is dropped unless it is the local broadcast form: To 0, command
			// 0 and Local 1.
			if (outgoing_packet_header.From == 0)
			{
				if (outgoing_packet_header.To != 0 || outgoing_packet_header.Command != 0 || outgoing_packet_header.Local != 1)
				{
					return;
				}
			}

			// After cleanup the packet is not written out. The args are still run so that the
			// caller gets its time-out instead of waiting forever.
			if (m_pendingPackets == null)
			{
				if (args != null)
				{
					args.m_packetTransmitter = this;
					args.ExecuteAsync(this, command, subcommand, timeout);
				}

				return;
			}

			// A flash-table write adds a timer for one TimeOut period. While the timer is live, an
			// existence report can count as an answer to the write; the timer removes itself when
			// it fires.
			if (command == (Byte)Commands.FLASH_TABLE && subcommand == (Byte)FlashTableSubCommands.WRITE_FLASH_TABLE)
			{
				//This should always succeed and not much hurt even if it doesn't.
				//It just gives the bad Blackfins time to respond before we evaluate.
				EventHandler handler = null;
				handler = (obj, ea) =>
				{
					DispatcherTimer expecter = obj as DispatcherTimer;
					expecter.Tick -= handler; //Dispose of this timer.
					lock (m_expectedFlashREs)
					{
						expecter.Stop();
						m_expectedFlashREs.Remove(expecter);
					}
				};
				
				DispatcherTimer flashREExpecter = new DispatcherTimer();
				flashREExpecter.Interval = TimeSpan.FromMilliseconds(this.TimeOut);
				flashREExpecter.Tick += handler;
				lock (m_expectedFlashREs)
				{
					m_expectedFlashREs.Add(flashREExpecter);
					flashREExpecter.Start();
				}
			}

			// The args are added to the list and started inside one lock before the packet is
			// handed out, so a quick reply finds its request.
			// Our internal heat beat (keep alive) packet also sets the args to null.
			if (args != null)
			{
				lock (m_packetArgsLock)
				{
					args.m_packetTransmitter = this;
					m_pendingPackets.Add(args);
					args.ExecuteAsync(this, command, subcommand, timeout);
				}
			}

			if (this.WriteDataEvent != null)
			{
				this.WriteDataEvent(this, new BlackfinEventArgs<Packet>(packet));
			}
		}

		/// <summary>
		/// Called when a send packet times out. Removes the given transaction from the list of pending senders.
		/// </summary>
		/// <param name="args">The event parameters used for this transaction.</param>
		public void PacketTimedOut(PacketEventArgs args)
		{
			lock (m_packetArgsLock)
			{
				if (m_pendingPackets == null)
				{
					return;
				}
				m_pendingPackets.Remove(args);
			}
		}

		/// <summary>
		/// The event is raised before the new ID is stored, so handlers still see the old Address.
		/// It is raised only when the ID really changes.
		/// </summary>
		public void UpdateIDs(byte commsID, UInt16 rnd_id)
		{
			if (commsID != m_AddressID)
			{
				if (CanIDChangingEvent != null)
				{
					BlackfinEventArgs<byte> event_args = new BlackfinEventArgs<byte>(commsID);
					CanIDChangingEvent(this, event_args);
				}
			}
			m_AddressID = commsID;
			m_RandomID = rnd_id;
		}

		/// <summary>
		/// Uses up the oldest pending flash-write timer, if there is one, and reports true. With no
		/// timer it reports false. The timer itself is not stopped here.
		/// </summary>
		internal void ReadFlashTableReportExistence(Packet packet)
		{
			bool existence = false;
			lock (this)
			{
				if (m_expectedFlashREs.Count > 0)
				{
					DispatcherTimer expecter = m_expectedFlashREs[0];
					m_expectedFlashREs.Remove(expecter);
					existence = true;
				}
			}
			if (this.FlashTableChanged != null)
			{
				this.FlashTableChanged.Invoke(this, new BlackfinEventArgs<bool>(existence));
			}
		}

		public void SetEnabled(bool bState)
		{
			m_bEnabled = bState;
		}

		/// <summary>
		/// Drops the open-ended topology requests: RE resend ones with a count of -1. The index is
		/// stepped back after each removal so that the next entry is not skipped.
		/// </summary>
		internal void PrepareForTopology()
		{
			lock (m_packetArgsLock)
			{
				if (m_pendingPackets == null)
				{
					return;
				}
				for (int i = 0; i < m_pendingPackets.Count; ++i)
				{
					PacketEventArgs possible_topology_packet_record = m_pendingPackets[i];
					if (possible_topology_packet_record.Command == FlowControl.FLOW_RE &&
						possible_topology_packet_record.SubCommand == (byte)FlowControl.RECommand.REResendData &&
						possible_topology_packet_record.m_nPendingResponses == -1)
					{
						m_pendingPackets.Remove(possible_topology_packet_record);
						--i;
					}
				}
			}
		}

		internal void NotifyGotPingResponse(byte rebootCount)
		{
			if (this.GotPingResponseEvent != null)
			{
				this.GotPingResponseEvent(this, new BlackfinEventArgs<Byte>(rebootCount));
			}
		}
		#endregion
		#region Nested type: FirmwareVersion
		public class FirmwareVersion
		{
			public UInt16 Build { get; internal set; }
			public Byte Major { get; internal set; }
			public UInt16 Minor { get; internal set; }
			public UInt16 Revision { get; internal set; }

			/// <summary>
			/// A Build of 0x29 marks the safe image. Any other Build counts as the main image, so
			/// exactly one of the two is always true.
			/// </summary>
			public bool IsSafeImage
			{
				get { return this.Build == BlackfinDevice.SAFE_IMAGE_APPLICATION_ID; }
			}
			public bool IsMainImage
			{
				get { return this.Build != BlackfinDevice.SAFE_IMAGE_APPLICATION_ID; }
			}
			/// <summary>
			/// Phase II is decided by Revision alone, at 454 or above.
			/// </summary>
			public bool IsPhaseII
			{
				get { return Revision >= 454; }
			}
			
			public override string ToString()
			{
				return Build.ToString() + "." + Major.ToString() + "." + Minor.ToString() + "." + Revision.ToString();
			}			
		}
		#endregion
		#region Nested type: GazelleIPComponentVersion
		public class GazelleIPComponentVersion
		{
			public UInt16 Major{ get; internal set; }
			public UInt16 Minor { get; internal set; }
			public UInt16 Revision { get; internal set; }

			public override string ToString()
			{
				return Major.ToString() + "." + Minor.ToString() + "." + Revision.ToString();
			}
		}
		#endregion
		#region Nested type: WarmupState
		public enum WarmupState
		{
			NOT_PRESENT = 0x00,
			WARMED_UP   = 0x01,
			WARMING_UP  = 0x02
		}
		#endregion
		#region Nested type: SPECIAL_IDS
		/// <summary>
		/// Product bytes given to Packet.WriteHeader.
		/// </summary>
		internal enum SPECIAL_IDS : byte
		{
			DEBUG = Packet.DEFAULT_RESPONSE_VALUE
		}
		#endregion

	}
}
