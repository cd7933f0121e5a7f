/*
 * Runs discovery and packet routing for a network of units reached through a packetiser over a
 * socket or serial port. A broadcast ping arms a 4-second discovery timer, and replies and
 * existence reports add VirtualBlackfin entries. When the timer fires, CompleteDiscovery picks
 * this node's own address, drops units that did not answer, and raises complete, reset or resumed
 * events. Incoming packets go through GotPacket, which checks the CRC, decrypts and reassembles
 * them, then through ProcessPackets, which either handles them here or offers them to every
 * VirtualBlackfin. The unit list is shared with timer and packet threads under m_threadSync, and
 * two flags hold the connection state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using System.IO.Ports;
using System.Reflection;
using DorbeFen;
using Pritara.BlackfinAPI.Interfaces;

namespace DorlaTia.BlackfinCore
{
	/// <summary>
	/// The two flags give three states: complete false means discovery is still running for the
	/// first connection; complete true and paused false means connected; both true means a
	/// rediscovery is in progress.
	/// </summary>
	internal sealed class BlackfinConnectionPoint : INotifyPropertyChanged
	{
		public const int PRODUCT_ID = 21;

		public enum ConnectionType
		{
			SERIAL = 0,
			IP = 1
		}


		#region public vars

		/// <summary>
		/// Defaults to 10000 in both constructors and only changes through SetTimeout. SetTimeout
		/// pushes it to existing units, and CreateVirtualBlackfin copies it to each unit it adds or
		/// re-enables.
		/// </summary>
		public int TimeOut
		{
			get;
			private set;
		}

		/// <summary>
		/// Stays 0 until CompleteDiscovery assigns an address. While it is 0, ReadPing answers
		/// nothing and WriteReportExistance sends nothing.
		/// </summary>
		public byte Address
		{
			get
			{
				return m_AddressID;
			}
		}

		/// <summary>
		/// Replacing the collection raises a change notification, but internal code works on the
		/// backing field under m_threadSync.
		/// </summary>
		public ObservableCollection<VirtualBlackfin> VirtualBlackfins
		{
			get
			{
				return m_VirtualBlackfins;
			}
			set
			{
				m_VirtualBlackfins = value;
				NotifyPropertyChanged("VirtualBlackfins");
			}
		}

		/// <summary>
		/// Set by ReadPing when a ping reply is addressed to 0. CompleteDiscovery replaces it when
		/// that unit drops out.
		/// </summary>
		public VirtualBlackfin ConnectedUnit
		{
			get
			{
				return m_connectedUnit;
			}
			set
			{
				m_connectedUnit = value;
				NotifyPropertyChanged("ConnectedUnit");
			}
		}

		public IPacketiser Packetiser
		{
			get
			{
				return m_blackfinPacketiser;
			}
		}

		#endregion

		#region private vars

		/// <summary>
		/// Tie-breaker against units claiming the same address. The constructors replace it with a
		/// value from 0 to 32766. CompleteDiscovery and ReadReportExistance compare it with other
		/// units' random IDs.
		/// </summary>
		private ushort m_RandomID = 0x1234;
		private byte m_AddressID;
		private ObservableCollection<VirtualBlackfin> m_VirtualBlackfins = new ObservableCollection<VirtualBlackfin>();
		private VirtualBlackfin m_connectedUnit = null;
		/// <summary>
		/// Count of units when a paused rediscovery began. Units appended past this index are
		/// reported as new. It is only set on the paused path, so it is 0 during the first
		/// discovery.
		/// </summary>
		private int m_discoveryStartVBFCount = 0;
		private bool m_bConnectionComplete = false;
		private bool m_bConnectionPaused = false;
		/// <summary>
		/// Runs WritePing off the caller's thread during rediscovery; ShutdownDevice sets it to
		/// null.
		/// </summary>
		private BackgroundWorker readREWritePing;
		/// <summary>
		/// Both timers start stopped. The discovery timer is used one-shot at 4000 ms; the clock
		/// timer runs every 50 ms once the first connection completes.
		/// </summary>
		private readonly Timer m_discoveryTimer;
		private readonly Timer m_vbfClockTimer;
		/// <summary>
		/// Guards m_VirtualBlackfins against concurrent use by timer callbacks, packet handling and
		/// public calls.
		/// </summary>
		private object m_threadSync = new object();
		/// <summary>
		/// Set by ConnectAsync. Once it is set, any further ConnectAsync call throws.
		/// </summary>
		private ConnectEventArgs m_currentConnection = null;
		private readonly IPacketiser m_blackfinPacketiser;
		private readonly IPacketEndPoint m_parentEndPoint;

		#endregion

		#region Event delegates

		public delegate void ConnectionError(string errorString, Exception exp, DeviceMaster<Packet>.ConnectionErrorType errorType);
		public event ConnectionError ConnectionErrorEvent = null;

		public delegate void ConnectionComplete();
		public event ConnectionComplete ConnectionCompleteEvent = null;

		public delegate void ConnectionPaused();
		public event ConnectionPaused ConnectionPausedEvent = null;

		public delegate void ConnectionResumed();
		public event ConnectionResumed ConnectionResumedEvent = null;
		
		public delegate void ConnectionReset(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs);
		public event ConnectionReset ConnectionResetEvent = null;

		public delegate void ColdfireHeartbeatReceivedHandler();
		public event ColdfireHeartbeatReceivedHandler ColdfireHeartbeatReceivedEvent = null;

		#endregion

		#region constructor

		/// <summary>
		/// Uses a packetiser supplied by the caller. The parent end point is passed with every
		/// outgoing packet in SendPacket.
		/// </summary>
		public BlackfinConnectionPoint(IPacketiser packetiser, IPacketEndPoint parentEndPoint)
		{
			if (packetiser == null) throw new ArgumentNullException("BlackfinConnectionPoint Constructor packetiser null");

			Random randomGen = new Random(Environment.TickCount);

			this.TimeOut = 10000;
			m_AddressID = 0;
			// Next(32767) yields 0 to 32766, so the cast to ushort keeps the value unchanged.
			m_RandomID = (ushort)randomGen.Next(32767);

			readREWritePing = new BackgroundWorker();
			readREWritePing.DoWork += new DoWorkEventHandler(readREWritePing_DoWork);

			m_blackfinPacketiser = packetiser;
			m_parentEndPoint = parentEndPoint;

			m_discoveryTimer = new Timer(m_discoveryTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
			m_vbfClockTimer = new Timer(m_vbfClockTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Builds its own CommsEndpoint, forwards that endpoint's connection errors to
		/// ConnectionErrorEvent, and links the endpoint back to this instance. With no parent end
		/// point, null is passed on every send.
		/// </summary>
		public BlackfinConnectionPoint()
		{
			Random randomGen = new Random(Environment.TickCount);

			this.TimeOut = 10000;
			m_AddressID = 0;
			m_RandomID = (ushort)randomGen.Next(32767);

			readREWritePing = new BackgroundWorker();
			readREWritePing.DoWork += new DoWorkEventHandler(readREWritePing_DoWork);

			CommsEndpoint packetiser = new CommsEndpoint();
			packetiser.ConnectionErrorEvent += new DeviceMaster<Packet>.ConnectionError(Connection_ConnectionErrorEvent);

			m_blackfinPacketiser = packetiser;
			m_parentEndPoint = null;
			packetiser.ConnectionPoint = this;

			m_discoveryTimer = new Timer(m_discoveryTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
			m_vbfClockTimer = new Timer(m_vbfClockTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Tracks one connect attempt. ExecuteAsync registers a one-shot thread-pool wait on an
		/// AutoResetEvent. CompleteDiscovery signals it through ConnectionComplete, and
		/// ConnectCallback then posts pass or fail through the AsyncOperation. Synchronous callers
		/// can instead block on BlockWait.
		/// </summary>
		internal sealed class ConnectEventArgs : EventArgs
		{
			internal delegate void ConnectHandler(bool pass, ConnectEventArgs args);
			internal event ConnectHandler ConnectHandlerEvent = null;

			private readonly object eventAsyncOpID = new object();
			private RegisteredWaitHandle m_WaitHandler;
			private AsyncOperation m_AsyncOp;
			private AutoResetEvent m_AutoResetEvent;
			private readonly ManualResetEvent m_completedEvent = new ManualResetEvent(false);
			private int m_timeout;
			/// <summary>
			/// When true, the AsyncOperation is created on a pool thread, so completion is posted
			/// without needing the calling thread to be free, as when it sits in BlockWait.
			/// </summary>
			internal bool m_bSyncAPIOperation = false;

			public ConnectEventArgs()
			{
			}

			public BlackfinConnectionPoint ConnectionPoint
			{
				get;
				set;
			}

			/// <summary>
			/// The timeout is stored for BlockWait as well as used for the registered wait;
			/// ConnectAsync passes 20000.
			/// </summary>
			internal void ExecuteAsync(int timeout)
			{
				m_timeout = timeout;
				m_AutoResetEvent = new AutoResetEvent(false);
				if (!m_bSyncAPIOperation)
				{
					m_AsyncOp = AsyncOperationManager.CreateOperation(eventAsyncOpID);
					m_WaitHandler = ThreadPool.RegisterWaitForSingleObject(m_AutoResetEvent, ConnectCallback, null, timeout, true);
				}
				else
				{
					ThreadPool.QueueUserWorkItem(done =>
					{
						m_AsyncOp = AsyncOperationManager.CreateOperation(eventAsyncOpID);
						m_WaitHandler = ThreadPool.RegisterWaitForSingleObject(m_AutoResetEvent, ConnectCallback, null, timeout, true);
					});
				}
			}

			/// <summary>
			/// Returns true only if ConnectionComplete ran within the stored timeout; this does not
			/// depend on the callback having run.
			/// </summary>
			internal bool BlockWait()
			{
				return m_completedEvent.WaitOne(m_timeout);
			}

			/// <summary>
			/// The manual event is set first so BlockWait is released even if a timeout has already
			/// closed the AutoResetEvent, whose Set then throws ObjectDisposedException and is
			/// ignored.
			/// </summary>
			internal void ConnectionComplete()
			{
				m_completedEvent.Set();
				try
				{
					m_AutoResetEvent.Set();
				}
				catch (ObjectDisposedException)
				{
				}
			}

			internal void CancelAndCleanup()
			{
				m_WaitHandler.Unregister(null);
				m_AutoResetEvent.Close();
			}

			/// <summary>
			/// Runs once, since the wait was registered with executeOnlyOnce. If the 20 s wait
			/// times out, or discovery finished with no units, the device is shut down and
			/// listeners receive false.
			/// </summary>
			private void ConnectCallback(object state, bool timedOut)
			{
				CancelAndCleanup();
				if (timedOut || ConnectionPoint.VirtualBlackfins.Count == 0)
				{
					ConnectionPoint.ShutdownDevice();
					m_AsyncOp.PostOperationCompleted(OpFailed, null);
				}
				else
				{
					m_AsyncOp.PostOperationCompleted(OpComplete, null);
				}
			}

			private void OpComplete(object obj)
			{
				NotifyUser(true);
			}

			private void OpFailed(object obj)
			{
				NotifyUser(false);
			}

			private void NotifyUser(bool pass)
			{
				if (ConnectHandlerEvent != null)
					ConnectHandlerEvent(pass, this);
			}
		}

		#endregion

		#region public functions

		/// <summary>
		/// Reports IP when the CommsEndpoint has a socket, otherwise serial. Any other packetiser
		/// type is reported as IP.
		/// </summary>
		public ConnectionType GetConnectionType()
		{
			if (m_blackfinPacketiser is CommsEndpoint)
			{
				if ((m_blackfinPacketiser as CommsEndpoint).CommsSocket != null)
				{
					return ConnectionType.IP;
				}
				else
				{
					return ConnectionType.SERIAL; //serial
				}
			}
			else
			{
				return ConnectionType.IP;
			}
		}

		/// <summary>
		/// The order matters. The socket is set before WritePing so the ping can go out, and
		/// WritePing arms the 4 s discovery timer whose CompleteDiscovery later signals args inside
		/// this 20 s window.
		/// </summary>
		public void ConnectAsync(Socket skt, ConnectEventArgs args)
		{
			if (skt == null) throw new ArgumentNullException("skt", MethodBase.GetCurrentMethod().Name + " skt can not be null");
			if (m_currentConnection != null) throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Connection already established or in progress");

			args.ConnectionPoint = this;

			m_currentConnection = args;
			(m_blackfinPacketiser as CommsEndpoint).CommsSocket = skt;
			WritePing();
			args.ExecuteAsync(20000);
		}

		/// <summary>
		/// Same sequence as the socket overload, using a serial port as the transport.
		/// </summary>
		public void ConnectAsync(SerialPort serial, ConnectEventArgs args)
		{
			if (serial == null) throw new ArgumentNullException("serial", MethodBase.GetCurrentMethod().Name + " serial can not be null");
			if (m_currentConnection != null) throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " Connection already established or in progress");

			args.ConnectionPoint = this;

			m_currentConnection = args;
			(m_blackfinPacketiser as CommsEndpoint).CommsSerialPort = serial;
			WritePing();
			args.ExecuteAsync(20000);
		}

		/// <summary>
		/// Shuts everything down and unhooks the error handler, then hands back the socket or
		/// serial port so the caller can dispose of it; returns null for other packetisers.
		/// </summary>
		public object Disconnect()
		{
			ShutdownDevice();
			if (m_blackfinPacketiser is CommsEndpoint)
			{
				CommsEndpoint endpoint = m_blackfinPacketiser as CommsEndpoint;
				endpoint.ConnectionErrorEvent -= Connection_ConnectionErrorEvent;

				if (endpoint.CommsSocket != null)
				{
					return endpoint.CommsSocket;
				}
				else if (endpoint.CommsSerialPort != null)
				{
					return endpoint.CommsSerialPort;
				}
			}
			
			return null;
		}

		#endregion

		#region internal functions

		internal void Connection_ConnectionErrorEvent(object sender, string error, Exception exp, DeviceMaster<Packet>.ConnectionErrorType type)
		{
			if (ConnectionErrorEvent != null)
				ConnectionErrorEvent(error, exp, type);
		}

		#endregion

		#region timer functions

		/// <summary>
		/// Timer callback on a pool thread; this ends a discovery window.
		/// </summary>
		private void m_discoveryTimer_Elapsed(object state)
		{
			CompleteDiscovery();
		}

		/// <summary>
		/// Fires every 50 ms after the first connection and clocks each unit.
		/// </summary>
		private void m_vbfClockTimer_Elapsed(object state)
		{
			ClockVBFs();
		}
		#endregion

		#region settings

		public void SetTimeout(int val)
		{
			TimeOut = val;
			foreach (VirtualBlackfin vbf in VirtualBlackfins)
			{
				vbf.TimeOut = TimeOut;
			}
		}

		#endregion

		#region shutdown

		/// <summary>
		/// Always false for a packetiser that is not a CommsEndpoint.
		/// </summary>
		public bool IsShutdown()
		{
			return (m_blackfinPacketiser is CommsEndpoint) && (m_blackfinPacketiser as CommsEndpoint).IsShutdown();
		}

		/// <summary>
		/// Unhooks each unit's write event before cleaning it up, so units send nothing further
		/// through this instance. It then disposes the worker, shuts down the packetiser and
		/// disposes both timers, ignoring any exception from the disposal.
		/// </summary>
		public void ShutdownDevice()
		{
			foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
			{
				vbf.WriteDataEvent -= Counter_WriteDataEvent;
				vbf.CleanupVirtualBlackfin();
			}

			//Kill background worker
			if (readREWritePing != null)
			{
				readREWritePing.DoWork -= readREWritePing_DoWork;
				readREWritePing.Dispose();
				readREWritePing = null;
			}

			if (m_blackfinPacketiser is DeviceMaster<Packet>)
			{
				(m_blackfinPacketiser as DeviceMaster<Packet>).ShutdownDevice();
			}

			try
			{
				m_discoveryTimer.Dispose();
				m_vbfClockTimer.Dispose();
			}
			catch { }
		}

		#endregion

		#region private functions

		private void readREWritePing_DoWork(object sender, DoWorkEventArgs e)
		{
			WritePing();
		}

		/// <summary>
		/// Every packet a unit writes is funnelled into this node's packetiser.
		/// </summary>
		private void Counter_WriteDataEvent(object sender, BlackfinEventArgs<Packet> data)
		{
			SendPacket(data.m_Data);
		}

		private void SendPacket(Packet pkt)
		{
			m_blackfinPacketiser.AddOutgoingPacket(pkt, m_parentEndPoint);
		}

		#region Get vbf by ID

		/// <summary>
		/// Matching on both IDs means a unit that reappears at the same address with a new random
		/// ID is not found, and is treated as new.
		/// </summary>
		internal VirtualBlackfin GetVirtualBlackfin(byte id, UInt16 randomId)
		{
			lock (m_threadSync)
			{
				foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
				{
					if (vbf.CanID == id && vbf.RandomID == randomId)
						return vbf;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first unit with this address, whatever its random ID.
		/// </summary>
		internal VirtualBlackfin GetVirtualBlackfin(byte id)
		{
			lock (m_threadSync)
			{
				foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
				{
					if (vbf.CanID == id)
						return vbf;
				}
			}

			return null;
		}

		#endregion

		#region Discovery functions

		/// <summary>
		/// Does nothing unless the first discovery is still running or a rediscovery is paused.
		/// bChange starts true when an address is already held, meaning keep it. id walks down from
		/// 126 past every address in use. For example, with units at 126 and 125, id ends at 124,
		/// whatever their order in the list.
		/// </summary>
		private void CompleteDiscovery()
		{
			if (!m_bConnectionComplete || m_bConnectionPaused)
			{
				bool bChange = (Address > 0);
				byte id = 126;

				lock (m_threadSync)
				{
					bool bFound = false;
					while (!bFound)
					{
						bFound = true;

						foreach (VirtualBlackfin virtualBlackfin in m_VirtualBlackfins)
						{
							if (virtualBlackfin.CanID == id)
							{
								id--;
								bFound = false;
							}

							// The current address is kept only if every unit sharing it is a tool
							// whose random ID is not above ours. A non-tool unit at the same
							// address forces the freshly computed id.
							if (bChange && Address == virtualBlackfin.CanID)
							{
								if (virtualBlackfin.DeviceType != (uint)BlackfinDeviceMaster.DeviceType.TOOL || virtualBlackfin.RandomID > m_RandomID)
									bChange = false;
							}
						}

						// When keeping the address, one pass is enough; the computed id is then
						// discarded.
						if (bChange) break;
					}
				}

				// Adopts the new address and tells every unit its new parent ID.
				if (!bChange)
				{
					m_AddressID = id;
					lock (m_threadSync)
					{
						foreach (VirtualBlackfin virtualBlackfin in m_VirtualBlackfins)
						{
							virtualBlackfin.SetParentID(Address);
						}
					}
				}

				List<VirtualBlackfin> newVBFs = new List<VirtualBlackfin>();
				List<VirtualBlackfin> removedVBFs = new List<VirtualBlackfin>();

				//find new vbfs
				if (m_VirtualBlackfins.Count != m_discoveryStartVBFCount)
				{
					for (int i = m_discoveryStartVBFCount; i < m_VirtualBlackfins.Count; ++i)
					{
						newVBFs.Add(m_VirtualBlackfins[i]);
					}

					SortVirtualBlackfins();
				}


				lock (m_threadSync)
				{
					//find vbfs to be removed
					for (int i = 0; i < m_VirtualBlackfins.Count; ++i)
					{

						if (!m_VirtualBlackfins[i].Enabled)
						{
							removedVBFs.Add(m_VirtualBlackfins[i]);
							m_VirtualBlackfins.RemoveAt(i);
							--i;
						}
					}
				}

				// If the connected unit was removed, the first new non-tool unit replaces it. With
				// no such unit, ConnectedUnit keeps its old value.
				if (removedVBFs.Count > 0)
				{
					foreach (VirtualBlackfin removedVbf in removedVBFs)
					{
						if (removedVbf == ConnectedUnit)
						{
							if (newVBFs.Count > 0)
							{
								foreach (VirtualBlackfin newVbf in newVBFs)
								{
									if (newVbf.DeviceType != (uint)BlackfinDeviceMaster.DeviceType.TOOL)
									{
										ConnectedUnit = newVbf;
										break;
									}
								}
							}
							break;
						}
					}
				}

				// Captured before the flag is set, so the first completion can still be told apart
				// below.
				bool bFirstConnection = !m_bConnectionComplete;

				m_bConnectionComplete = true;
				m_bConnectionPaused = false;

				// Announces this node to everyone; nothing is sent if no address was assigned.
				WriteReportExistance(0x00);

				//Make sure this is done after we are sure not to be initiating another connection
				if (bFirstConnection)
				{
					if (m_currentConnection != null) m_currentConnection.ConnectionComplete();
					if (ConnectionCompleteEvent != null) ConnectionCompleteEvent();
					try { m_vbfClockTimer.Change(50, 50); } catch { }
				}
				else if (newVBFs.Count > 0 || removedVBFs.Count > 0)
				{
					if (ConnectionResetEvent != null) ConnectionResetEvent(newVBFs, removedVBFs);
				}
				else
				{
					if (ConnectionResumedEvent != null) ConnectionResumedEvent();
				}
			}
		}

		/// <summary>
		/// Runs under the lock so the list cannot change mid-loop.
		/// </summary>
		private void ClockVBFs()
		{
			lock (m_threadSync)
			{
				for (int i = 0; i < m_VirtualBlackfins.Count; ++i)
				{
					m_VirtualBlackfins[i].ClockObject();
				}
			}
		}

		private void EnableVirtualBlackfins(bool bState)
		{
			lock (m_threadSync)
			{
				foreach (VirtualBlackfin vbf in m_VirtualBlackfins)
				{
					vbf.SetEnabled(bState);
				}
			}
		}

		/// <summary>
		/// Before the connection is complete, or while already paused, this disables all units,
		/// pings from the current address and pushes the 4 s deadline back, so repeated calls
		/// extend the window. When connected, it records the unit count, pauses, disables all units
		/// and raises ConnectionPausedEvent under the lock. It then pings from the worker, which
		/// also re-arms the timer.
		/// </summary>
		public void RediscoverUnits()
		{
			lock (m_threadSync)
			{
				if (!m_bConnectionComplete || m_bConnectionPaused)
				{
					EnableVirtualBlackfins(false);
					BroadcastPing();
					try { m_discoveryTimer.Change(4000, Timeout.Infinite); }
					catch { }
				}
				else
				{
					try { m_discoveryTimer.Change(4000, Timeout.Infinite); }
					catch { }
					m_discoveryStartVBFCount = m_VirtualBlackfins.Count;
					m_bConnectionPaused = true;
					EnableVirtualBlackfins(false);
					if (ConnectionPausedEvent != null) ConnectionPausedEvent();

					if (readREWritePing != null && !readREWritePing.IsBusy)
					{
						readREWritePing.RunWorkerAsync();
					}
				}
			}
		}

		#endregion

		private void SendConnectionWarningError(string message, DeviceMaster<Packet>.ConnectionErrorType type)
		{
			if (m_blackfinPacketiser is DeviceMaster<Packet>)
			{
				(m_blackfinPacketiser as DeviceMaster<Packet>).SendConnectionWarningError(message, type);
			}
		}

		#region packet reading

		/// <summary>
		/// The sender is looked up from the header before the packet is decrypted. A multi-part
		/// packet from a known unit is fed to that unit for reassembly, and only a completed packet
		/// (non-null) is processed. A failed CRC raises a warning instead.
		/// </summary>
		public void GotPacket(Packet packet)
		{
			if (packet.CheckCRC())
			{
				PacketHeader adjustedHeader = packet.GetHeaderIncoming();

				VirtualBlackfin senderVbf = GetVirtualBlackfin(adjustedHeader.From);
				packet.EncryptDecryptPacket(false);

				if (adjustedHeader.MultiStatus != 0 && senderVbf != null)
				{
					Packet newPacket = senderVbf.ReconstructPacket(packet, adjustedHeader);
					packet.CleanupPacket();
					if (newPacket != null)
						ProcessPackets(newPacket);
				}
				else
				{
					ProcessPackets(packet);
				}

				return;
			}

			//Report Bad Crc
			SendConnectionWarningError("CRC Failure", DeviceMaster<Packet>.ConnectionErrorType.WARNING);
			packet.CleanupPacket();
		}

		/// <summary>
		/// For nested commands, the real command is the first payload byte. Commands not handled
		/// here are offered to every unit, with the read pointer reset and the header re-read
		/// between units so each starts at the payload. The packet is cleaned up at the end, so
		/// handlers must not keep it.
		/// </summary>
		private void ProcessPackets(Packet packet)
		{
			bool bFoundPacket = true;
			PacketHeader headerData = packet.GetHeaderIncoming();

			Commands command = (Commands)headerData.Command;
			if (Commands.NESTED_COMMAND == command)
			{
				command = (Commands)packet.ReadByte();
			}

			switch (command)
			{
				case Commands.PING:
					ReadPing(packet);
					break;
				case Commands.DISCOVERY_REQUEST:
					ReadDiscoveryRequest(packet, headerData);
					break;
				case Commands.REPORT_EXISTENCE:
					ReadReportExistance(packet);
					break;
				case Commands.DEBUG:
					bFoundPacket = ReadDebug(packet, headerData);
					break;
				case Commands.HEARTBEAT:
					if (ColdfireHeartbeatReceivedEvent != null)
						ColdfireHeartbeatReceivedEvent();
					break;
				default:
					bFoundPacket = false;
					break;
			}

			if (!bFoundPacket)
			{
				lock (m_threadSync)
				{
					foreach (VirtualBlackfin virtualBlackfin in VirtualBlackfins)
					{
						virtualBlackfin.ProcessPacketFromID(headerData, packet);

						packet.ResetReadPtr();
						packet.GetHeaderIncoming();
					}
				}
			}

			packet.CleanupPacket();
			packet = null;
		}
        #endregion
        #region debug functions
        public void WriteBuildVersion(string Build, byte to)
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					To = to,
					From = this.Address,
					Command = (byte)Commands.DEBUG,
					Priority = (byte)PacketPriorities.NORMAL
				}
			);
			packet.WriteByte(LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSION);

			string[] versions = Build.Split('.');
			ushort major = ushort.Parse(versions[0]);
			byte minor = byte.Parse(versions[1]);
			ushort build = ushort.Parse(versions[2]);
			ushort revision = ushort.Parse(versions[3]);

			packet.WriteShort(major);
			packet.WriteByte(minor);
			packet.WriteShort(build);
			packet.WriteShort(revision);

			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Reading the subcommand consumes a byte, so a packet that is not a version request is
		/// rewound to just past its header before being handed on to the units.
		/// </summary>
		private bool ReadDebug(Packet packet, PacketHeader header)
		{
			//message request for version command
			//[2] version request
			if (packet.ReadByte() == LowLevelDefinitions.DEBUG_SUBCOMMAND_GET_VERSION && packet.GetPacketSize() == 6)
			{
				WriteBuildVersion("2.0.0.0", header.From);
				return true;
			}
			packet.ResetReadPtr();
			packet.GetHeaderIncoming();
			return false;
		}
        #endregion
        #region ping functions
        /// <summary>
        /// A ping of size 5 is treated as a request, and any other size as a reply carrying a
        /// random ID and an ack byte. Requests are answered only once an address is held. A
        /// broadcast request from address 0 also triggers a discovery request and an existence
        /// report.
        /// </summary>
        private void ReadPing(Packet packet)
		{
			if (packet.GetPacketSize() == 5)
			{
				if (this.Address > 0)
				{
					Packet newPacket = new Packet
					(
						new PacketHeader()
						{
							Command = (byte)Commands.PING,
							To = packet.GetHeaderIncoming().From,
							From = this.Address,
							Local = (byte)(packet.GetHeaderIncoming().From == 0 ? 1 : 0),
							Priority = (byte)PacketPriorities.NORMAL,
						}
					);
					newPacket.WriteShort(m_RandomID);
					newPacket.WriteByte(0);
					newPacket.WriteFooter();
					SendPacket(newPacket);

					if (packet.GetHeaderIncoming().To == 0x00 && packet.GetHeaderIncoming().From == 0x00)
					{
						WriteDeviceDescovery();
						WriteReportExistance(0x00);
					}
				}
				return;
			}

			// A reply registers its sender as a non-tool unit. CreateVirtualBlackfin returns null
			// if it started a rediscovery instead. Exceptions from reading a short payload are
			// ignored.
			try
			{
				ushort randomID = packet.ReadShort();
				byte ack = packet.ReadByte();
				ReportExistanceCommsStruct data = new ReportExistanceCommsStruct()
				{
					id = packet.GetHeaderIncoming().From,
					randomID = randomID
				};
				VirtualBlackfin vbf = CreateVirtualBlackfin(data, false);
				if (vbf != null)
				{
					vbf.NotifyGotPingResponse(ack);
					if (packet.GetAdjustedHeader().To == 0)
						ConnectedUnit = vbf;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sent from address 0 before an address is known. Re-arming the timer makes
		/// CompleteDiscovery run 4 s after the latest ping.
		/// </summary>
		public void WritePing()
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					To = 0,
					From = 0,
					Command = (byte)Commands.PING,
					Local = 1,
					Priority = (byte)PacketPriorities.NORMAL,
				}
			);

			packet.WriteFooter();
			SendPacket(packet);

			//Start discovery timer
			try { m_discoveryTimer.Change(4000, Timeout.Infinite); }
			catch { }
		}

		#endregion

		#region discovery functions
		/// <summary>
		/// An addressed request is answered with a topology discovery and a topology report using
		/// interface 0x10. A forwarded local broadcast is reported back to its original sender, and
		/// a plain broadcast gets an existence report.
		/// </summary>
		private void ReadDiscoveryRequest(Packet packet, PacketHeader header)
		{
			if (header.To != 0)
			{
				WriteTopologyStartDeviceDescovery(header.From);
				WriteTopologyReportExistance(header.From, Address, 0x10);
			}
			else
			{
				if (header.Local == 1)
				{
					packet.ReadShort(); //=0xFFFF
					byte original_sender = packet.ReadByte();
					byte sender_interface = packet.ReadByte();
					if (original_sender != header.From)
					{
						WriteTopologyReportExistance(original_sender, header.From, sender_interface);
					}
				}
				else
				{
					WriteReportExistance(0x00);
				}
			}
		}
		#endregion

		#region discovery report functions
		/// <summary>
		/// The first payload byte selects the report kind; subtype 0x04 marks the sender as a tool.
		/// </summary>
		private void ReadReportExistance(Packet packet)
		{
			ReportExistanceCommsStruct data = new ReportExistanceCommsStruct();
			byte exists_type = packet.ReadByte();
			switch (exists_type)
			{
				case 0x00: //COMMS_REPORT_DEVICE_EXISTS
				case 0x04: //COMMS_REPORT_DEVICE_EXISTS2
					bool isTool = (exists_type == 0x04);
					data.randomID = packet.ReadShort();
					data.id = packet.GetHeaderIncoming().From;
					// Handles another unit claiming our address with a different random ID. A tool
					// with a lower random ID is told who holds the address and is not added. If we
					// are connected, a rediscovery starts and the report is dropped. Otherwise the
					// unit is added and resolved in CompleteDiscovery.
					if (packet.GetHeaderIncoming().From == Address && data.randomID != m_RandomID)
					{
						if (isTool && data.randomID < m_RandomID)
						{
							//Make sure tool knows who is the real master
							WriteReportExistance(0x00);
							return;
						}
						else if (data.randomID == m_RandomID)
						{
							//Make sure we only set parent using correctly worked out fixed id number (i.e. we havent just set our id to someone elses!)
							//rehandle for duplicate ids
							Random randomGen = new Random(Environment.TickCount);
							m_RandomID = (ushort)randomGen.Next(32767);
							RediscoverUnits();
						}
						else if (m_bConnectionComplete && !m_bConnectionPaused)
						{
							RediscoverUnits();
							return;
						}
					}

					CreateVirtualBlackfin(data, isTool);
					break;

				case 0x01: //COMMS_REMOVE_DEVICE
					RediscoverUnits();
					break;

				// The payload names the unit the topology concerns; the packet is rewound so that
				// unit reads it from the start of the payload.
				case Blackfin.BLACKFIN_SUBC_TOPOLOGY: //COMMS_REPORT_TOPOLOGY
					packet.ReadShort(); //=0xFFFF
					byte sender = packet.ReadByte();
					packet.ResetReadPtr();
					PacketHeader localHeader = packet.GetHeaderIncoming();
					VirtualBlackfin senderVbf = GetVirtualBlackfin(sender);
					if (senderVbf != null)
					{
						senderVbf.ProcessTopologyPacketFromID(localHeader, packet);
					}
					break;

				// Looks the sender up by address, then by a pending address, which is cleared once
				// matched. If neither matches, a rediscovery starts.
				case 0x02: //COMMS_PORT_TRANSPARENT_COMMS
					byte transparentSender = packet.GetHeaderIncoming().From;
					VirtualBlackfin virtualBlackfin = GetVirtualBlackfin(transparentSender);
					if (virtualBlackfin == null)
					{
						foreach (VirtualBlackfin vbf in VirtualBlackfins)
						{
							if (vbf.PendingAddress == transparentSender)
							{
								virtualBlackfin = vbf;
								vbf.PendingAddress = null;
								break;
							}
						}
					}
					if (virtualBlackfin != null)
					{
						virtualBlackfin.ReadFlashTableReportExistence(packet);
					}
					else
					{
						RediscoverUnits();
					}
					break;
				default:
					break;
			}
		}

		#endregion

		#region Virtual Blackfin functions

		/// <summary>
		/// An in-place exchange sort by ascending CanID. For example, [3,1,2] becomes [1,3,2] and
		/// then [1,2,3]. It takes the lock itself, so callers must not rely on holding it.
		/// </summary>
		public void SortVirtualBlackfins()
		{
			VirtualBlackfin temp = null;

			lock (m_threadSync)
			{
				for (int i = 0; i < m_VirtualBlackfins.Count; i++)
				{
					for (int j = 0; j < m_VirtualBlackfins.Count; j++)
					{
						if (m_VirtualBlackfins[i].CanID < m_VirtualBlackfins[j].CanID)
						{
							temp = m_VirtualBlackfins[i];
							m_VirtualBlackfins[i] = m_VirtualBlackfins[j];
							m_VirtualBlackfins[j] = temp;
						}
					}
				}
			}

			NotifyPropertyChanged("VirtualBlackfins");
		}

		/// <summary>
		/// An unknown unit seen while connected starts a rediscovery and returns null. Otherwise a
		/// new unit is created with this node's address as parent, hooked for sending, and
		/// appended. A known unit can only be upgraded from BLACKFIN to TOOL. In both cases it is
		/// enabled, which keeps CompleteDiscovery from removing it.
		/// </summary>
		private VirtualBlackfin CreateVirtualBlackfin(ReportExistanceCommsStruct reData, bool isTool)
		{
			VirtualBlackfin vbf = GetVirtualBlackfin(reData.id, reData.randomID);
			if (vbf == null)
			{
				//New unit, attempt rediscovery and shut down
				if (m_bConnectionComplete && !m_bConnectionPaused)
				{
					//Found a new device, disable discover and initiate rediscovery
					RediscoverUnits();
					return null;
				}

				//Haven't finished the last connection, continue to handle new units
				//Don't sort here - causes race conditions
				vbf = new VirtualBlackfin(reData.id, this.Address, reData.randomID);
				vbf.WriteDataEvent += new BlackfinEventHandler<Packet>(Counter_WriteDataEvent);
				if (isTool)
					vbf.DeviceType = (uint)BlackfinDeviceMaster.DeviceType.TOOL;
				else
					vbf.DeviceType = (uint)BlackfinDeviceMaster.DeviceType.BLACKFIN;
				lock (m_threadSync)
				{
					VirtualBlackfins.Add(vbf);
				}
			}
			else
			{
				if (isTool)
				{
					if (vbf.DeviceType == (uint)BlackfinDeviceMaster.DeviceType.BLACKFIN)
						vbf.DeviceType = (uint)BlackfinDeviceMaster.DeviceType.TOOL;
				}
			}
			vbf.SetEnabled(true);

			vbf.TimeOut = this.TimeOut;

			return vbf;
		}

		#endregion

		#region writing packets

		/// <summary>
		/// Always sends subtype 4 with our random ID; it is skipped while no address is held.
		/// </summary>
		private void WriteReportExistance(byte recipient)
		{
			if (this.Address > 0)
			{
				Packet packet = new Packet
				(
					new PacketHeader()
					{
						To = recipient,
						From = Address,
						Command = (byte)Commands.REPORT_EXISTENCE,
						Priority = (byte)PacketPriorities.NORMAL,
					}
				);
				packet.WriteByte(4); //Report existance - COMMS_REPORT_DEVICE_EXISTS2
				packet.WriteShort(m_RandomID);

				packet.WriteFooter();
				SendPacket(packet);
			}
		}

		/// <summary>
		/// A local broadcast carrying our random ID, the original sender and a protocol byte.
		/// </summary>
		public void WriteTopologyStartDeviceDescovery(byte original_sender = 0x00)
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					Command = (byte)Commands.DISCOVERY_REQUEST,
					From = m_AddressID,
					To = 0,
					Local = 1,
					MultiStatus = (byte)MultiPacketStatus.SINGLE,
					Priority = (byte)PacketPriorities.NORMAL,
				}
			);
			packet.WriteShort(m_RandomID);
			packet.WriteByte(original_sender);
			packet.WriteByte(1); //Connection protocol - 1 = COMMS_IP_TCP

			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// The interface byte is written twice.
		/// </summary>
		private void WriteTopologyReportExistance(byte original_sender, byte sender, byte sender_interface)
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					To = original_sender,
					From = this.Address,
					Command = (byte)Commands.REPORT_EXISTENCE,
					Priority = (byte)PacketPriorities.NORMAL,
				}
			);
			packet.WriteByte(Blackfin.BLACKFIN_SUBC_TOPOLOGY); //Report existance - COMMS_REPORT_TOPOLOGY
			packet.WriteShort(m_RandomID);
			packet.WriteByte(sender);
			packet.WriteByte(sender_interface);
			packet.WriteByte(sender_interface);

			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// A plain broadcast discovery request carrying only our random ID.
		/// </summary>
		private void WriteDeviceDescovery()
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					To = 0,
					From = this.Address,
					Command = (byte)Commands.DISCOVERY_REQUEST,
					Priority = (byte)PacketPriorities.NORMAL,

				}
			);
			packet.WriteShort(m_RandomID);
			packet.WriteFooter();
			SendPacket(packet);
		}

		/// <summary>
		/// Unlike WritePing, this is sent from the current address and does not arm the discovery
		/// timer.
		/// </summary>
		internal void BroadcastPing()
		{
			Packet packet = new Packet
			(
				new PacketHeader()
				{
					To = 0,
					From = Address,
					Command = (byte)Commands.PING,
					Priority = (byte)PacketPriorities.NORMAL,
				}
			);

			packet.WriteFooter();
			SendPacket(packet);
		}

		internal void BroadcastPong(byte subCommand)
		{
			Packet packet = new Packet(new PacketHeader() { To = 0, From = Address, Command = (byte)Commands.PONG, Priority = (byte)PacketPriorities.NORMAL });
			packet.WriteByte(subCommand);
			packet.WriteFooter();
			SendPacket(packet);
		}

		private void PacketWaitCallback(object state, bool timedOut)
		{
		}

		#endregion

		#endregion

		#region VBF functions

		/// <summary>
		/// Forces an update of the VirtualBlackfins list
		/// Use when a VirtualBlackfin object changes internal state
		/// </summary>
		public void VirtualBlackfinUpdate()
		{
			NotifyPropertyChanged("VirtualBlackfins");
		}
		#endregion

		#region notify functions
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised on whichever thread made the change, including timer and packet-handling threads.
		/// </summary>
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion
	}
}
