using System;
using System.Linq;
using System.Net.Sockets;
using System.IO.Ports;
using System.Diagnostics;

namespace DorbeFen
{
    /// <summary>
    /// RAW packet channel
    /// </summary>
    abstract class DeviceMaster<PacketType> where PacketType : StandardPacket, new()
    {
        /// <summary>
        /// Category name for trace output from this class; it is not referenced in the methods
        /// shown here.
        /// </summary>
        const string TraceCategory = "DorbeFen.DeviceMaster";

        /// <summary>
        /// FATAL is raised for socket, serial and send failures, while WARNING reaches listeners
        /// only through SendConnectionWarningError.
        /// </summary>
        public delegate void ConnectionError(object sender, string errorString, Exception exp, ConnectionErrorType errorType);
        public event ConnectionError ConnectionErrorEvent;
        public enum ConnectionErrorType
        {
            FATAL,
            WARNING
        }

        //Packet receiving
        PacketState m_packetState = PacketState.LOOKING_FOR_HEADER;
        /// <summary>
        /// Holds the frame currently being assembled. It stays null until the first ESC SOF pair
        /// arrives, and it is reused by ResetPacket on later frames.
        /// </summary>
        PacketType m_packet = null;
        /// <summary>
        /// Set when the previous byte was ESC, so the next byte is read as a control code rather
        /// than as data. The flag carries across calls, so an escape pair split between two reads
        /// is still decoded.
        /// </summary>
        bool m_gotEsc = false;
        enum PacketState
        {
            LOOKING_FOR_HEADER,
            DATA_SECTION
        }

        //Socket connection
        private Socket m_socket = null;
        /// <summary>
        /// A single args object is shared by every socket receive. It is disposed and set to null
        /// on shutdown, so the socket cannot be assigned again after ShutdownDevice.
        /// </summary>
        private SocketAsyncEventArgs m_receiveEvent = new SocketAsyncEventArgs();
        /// <summary>
        /// Receive buffer shared by all socket reads. Only 4095 of its 4096 bytes are handed to the
        /// socket.
        /// </summary>
        byte[] m_receiveBuffer = new byte[4096];
        bool m_deviceShutdown = false;
        bool m_deviceShutdownComplete = false;

        //Serial port connection
        private SerialPort m_serialPort = null;

        /// <summary>
        /// Nothing is connected here. Assigning CommsSocket or CommsSerialPort starts
        /// communication.
        /// </summary>
        public DeviceMaster()
        {
        }

        /// <summary>
        /// We dont do this in dispose as the virtual call to getting the dispose triggers a threading bug in the bluetooth library
        /// </summary>
        public virtual void ShutdownDevice()
        {
            // This flag is set first so that any send or receive racing with shutdown stops
            // raising errors and stops queuing more work.
            m_deviceShutdown = true;
            if (null != m_serialPort)
            {
                m_serialPort.DataReceived -= new SerialDataReceivedEventHandler(m_serialPort_DataReceived);
                m_serialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(m_serialPort_ErrorReceived);
            }

            // This prevents the thread hanging on the socket.receive
            try
            {
                if (null != m_socket)
                {
                    // Shutting down both directions makes a pending ReceiveAsync complete, which
                    // is needed before the receive args can be disposed.
                    m_socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception) { }

            if (null == m_socket)
            {
                // IsShutdown reports true only when a socket existed and was shut down. A
                // serial-only device always reports false here.
                m_deviceShutdownComplete = false;
            }
            else
            {
                m_deviceShutdownComplete = true;
            }

            //This must be performed after the events are unregistered and the socket shut down
            if (null != m_receiveEvent)
            {
                // The Completed handler is detached before Dispose so that a late completion
                // cannot reach ProcessReceive with disposed args.
                m_receiveEvent.UserToken = null;
                m_receiveEvent.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketReceive);
                m_receiveEvent.Dispose();
                m_receiveEvent = null;
            }

            m_packetState = PacketState.LOOKING_FOR_HEADER;
            if (null != m_packet)
            {
                m_packet.CleanupPacket();
                m_packet = null;
            }
            m_gotEsc = false;
            // After this the instance cannot receive again, because InitSocketComms would
            // dereference a null buffer.
            m_receiveBuffer = null;
        }

        /// <summary>
        /// For indicating a connection warning to the user
        /// </summary>
        public void SendConnectionWarningError(string message, ConnectionErrorType type)
        {
            // The handler is invoked on the caller's thread with no exception object attached.
            if (null != ConnectionErrorEvent)
            {
                ConnectionErrorEvent(this, message, null, type);
            }
        }

        /// <summary>
        /// Provide an option for time out
        /// </summary>
        public bool IsShutdown()
        {
            // This returns the completion flag set by ShutdownDevice, not the m_deviceShutdown
            // request flag.
            return m_deviceShutdownComplete;
        }

        /// <summary>
        /// Takes in raw data and spits out packets that can be processed
        /// </summary>
        /// <param name="buffer">The buffer of data coming in</param>
        private void ProcessData(byte[] buffer, int size)
        {
            // The size is clamped so that a stated length larger than the buffer can never index
            // past its end.
            if (size > buffer.Length)
            {
                size = buffer.Length;
            }

            for (int i = 0; i < size; i++)
            {
                byte data = buffer[i];

                // Header search
                switch (m_packetState)
                {
                    // Bytes before a frame are discarded. Only an ESC followed by SOF opens a
                    // frame; for example, the bytes AA BB start a frame, while AA 00 BB does not.
                    case PacketState.LOOKING_FOR_HEADER:
                        {
                            // We have seen an ESC last byte so check to see if the incoming one is the SOF
                            if (m_gotEsc && StandardPacket.SOF == data)
                            {
                                m_gotEsc = false;
                                // Switch state and cleanup
                                m_packetState = PacketState.DATA_SECTION;
                                if (null == m_packet)
                                {
                                    // The packet is created lazily on the first frame and reset on
                                    // later frames instead of being reallocated.
                                    m_packet = new PacketType();
                                }
                                else
                                {
                                    m_packet.ResetPacket();
                                }
                            }
                            else if (StandardPacket.ESC == data)
                            {
                                // ESC ESC in header search leaves the flag true, so a following
                                // SOF still starts a frame.
                                m_gotEsc = true;
                            }
                            else
                            {
                                m_gotEsc = false;
                            }
                        }
                        break;

                    case PacketState.DATA_SECTION:
                        {
                            // Check for the EOF
                            if (m_gotEsc)
                            {
                                switch (data)
                                {
                                    // ESC ESC decodes to a single ESC data byte. For example, AA
                                    // AA becomes AA, which matches the doubling done by
                                    // StuffEscapeBytes.
                                    case StandardPacket.ESC:
                                        m_gotEsc = false;
                                        //The last byte was an esc byte too so this one is a legit escape byte
                                        m_packet.WriteRawByte(data);
                                        break;

                                    case StandardPacket.EOF:
                                        m_gotEsc = false;
                                        m_packetState = PacketState.LOOKING_FOR_HEADER;
                                        // A fresh packet receives a copy of the bytes, so the
                                        // handler owns its packet while m_packet is reset and
                                        // reused for the next frame.
                                        PacketType pkt = new PacketType();
                                        pkt.SetPacket(m_packet.GetPacket());
                                        // The handler runs synchronously on the receive thread, in
                                        // the middle of the loop. The remaining bytes are parsed
                                        // only after it returns.
                                        GotPacket(pkt);
                                        break;

                                    // An ESC SOF pair inside a frame throws away the partial frame
                                    // and restarts assembly, so a lost EOF costs only one packet.
                                    case StandardPacket.SOF:
                                        m_gotEsc = false;
                                        // Switch state and cleanup
                                        m_packetState = PacketState.DATA_SECTION;
                                        if (null == m_packet)
                                        {
                                            m_packet = new PacketType();
                                        }
                                        else
                                        {
                                            m_packet.ResetPacket();
                                        }
                                        break;

                                    // Any other byte after ESC is a framing error. The partial
                                    // data is dropped without an event, and parsing resyncs on the
                                    // next ESC SOF.
                                    default:
                                        m_gotEsc = false;
                                        //This is a serious data error so assume the packet is unlocked and return to header search mode
                                        m_packetState = PacketState.LOOKING_FOR_HEADER;
                                        break;
                                }
                            }
                            else if (StandardPacket.ESC == data) //Only look for the possibility of an escape if the last byte wasnt part of the escape pair
                            {
                                m_gotEsc = true;
                            }
                            else
                            {
                                // Unescaped bytes, including bare SOF and EOF values, are stored
                                // as data. Only the ESC prefix gives them meaning.
                                m_packet.WriteRawByte(data);
                            }
                        }
                        break;
                }
            }
        }

        // Called when a packet is fully received and ready to process
        abstract protected void GotPacket(PacketType packet);

        /// <summary>
        /// The packet is sent exactly as its bytes stand, with no framing or stuffing added here.
        /// The socket is tried first and serial is used only when no connected socket exists. The
        /// packet is always cleaned up afterwards, so callers must not reuse it.
        /// </summary>
        protected virtual void SendPacket(PacketType packet)
        {
            if (null != m_socket && m_socket.Connected && !m_deviceShutdown)
            {
                try
                {
                    // A new socket async event args is used for each send
                    SocketAsyncEventArgs arg = new SocketAsyncEventArgs();
                    arg.UserToken = m_socket;
                    arg.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketSend);
                    // GetPacket returns a copy, so the send buffer stays valid after CleanupPacket
                    // below disposes the stream.
                    arg.SetBuffer(packet.GetPacket(), 0, (int)packet.GetPacketSize());
                    // Migrated from Synchced Send as we were experiancing blocking on sends from the GUI thread when using UDP
                    if (!m_socket.SendAsync(arg))
                    {
                        // SendAsync returned false, meaning it completed synchronously and
                        // Completed will not fire, so the args are checked and released here.
                        SendSocketCheck(arg);
                    }
                }
                catch (Exception e)
                {
                    if (null != ConnectionErrorEvent && !m_deviceShutdown)
                        ConnectionErrorEvent(this, e.Message, e, ConnectionErrorType.FATAL);
                }
            }
            else if (null != m_serialPort && m_serialPort.IsOpen && !m_deviceShutdown)
            {
                try
                {
                    m_serialPort.Write(packet.GetPacket(), 0, (int)packet.GetPacketSize());
                }
                catch (Exception e)
                {
                    // Unlike the socket path, serial write failures are reported even after
                    // shutdown has begun.
                    if (null != ConnectionErrorEvent)
                        ConnectionErrorEvent(this, e.Message, e, ConnectionErrorType.FATAL);
                }
            }
            // This runs even when nothing was sent because no channel was open.
            packet.CleanupPacket(); //Free up the buffer
        }

        public SerialPort CommsSerialPort
        {
            get
            {
                return m_serialPort;
            }
            // Handlers are attached on every assignment without removing the old ones. Assigning
            // null throws, and assigning the same port twice delivers each event twice.
            set
            {
                m_serialPort = value;
                m_serialPort.DataReceived += new SerialDataReceivedEventHandler(m_serialPort_DataReceived);
                m_serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(m_serialPort_ErrorReceived);
            }
        }

        void m_serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (null != ConnectionErrorEvent)
            {
                ConnectionErrorEvent(this, e.EventType.ToString(), null, ConnectionErrorType.FATAL);
            }
        }

        /// <summary>
        /// This runs on a serial port worker thread, and any read exception is silently dropped.
        /// </summary>
        void m_serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //Bail out if the serial port has been let go
            if (null == m_serialPort || !m_serialPort.IsOpen)
            {
                return;
            }

            if (m_serialPort.BytesToRead > 0)
            {
                try
                {
                    // The buffer is sized from BytesToRead, and Read may return fewer bytes, so
                    // only byteCount is parsed.
                    byte[] data = new byte[m_serialPort.BytesToRead];
                    int byteCount = m_serialPort.Read(data, 0, data.Length);
                    if (byteCount > 0)
                    {
                        ProcessData(data, byteCount);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public Socket CommsSocket
        {
            get
            {
                return m_socket;
            }
            // Setting the socket starts receiving immediately. The socket should already be
            // connected, since InitSocketReceive does nothing otherwise.
            set
            {
                m_socket = value;
                InitSocketComms();
                InitSocketReceive();
            }
        }

        void InitSocketComms()
        {
            m_receiveEvent.UserToken = m_socket;
            // One byte is held back from the socket, so a single receive returns at most 4095
            // bytes.
            m_receiveEvent.SetBuffer(m_receiveBuffer, 0, m_receiveBuffer.Length - 1);
            // The handler is added on each assignment, so assigning twice would run ProcessReceive
            // twice per completion.
            m_receiveEvent.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketReceive);
        }

        void OnSocketSend(object sender, SocketAsyncEventArgs e)
        {
            SendSocketCheck(e);
        }

        /// <summary>
        /// Shared by the synchronous and asynchronous send paths. Every send args object is
        /// disposed here exactly once.
        /// </summary>
        void SendSocketCheck(SocketAsyncEventArgs e)
        {
            if (SocketError.Success != e.SocketError && null != ConnectionErrorEvent && !m_deviceShutdown)
            {
                ConnectionErrorEvent(this, e.SocketError.ToString(), null, ConnectionErrorType.FATAL);
            }
            // Remove the completed event and release the args
            e.UserToken = null;
            e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketSend);
            e.Dispose();
        }

        /// <summary>
        /// TCP/IP and UDP use a common receiver
        /// </summary>
        void InitSocketReceive()
        {
            // Once shutdown is requested or the socket disconnects, the receive loop stops
            // re-arming.
            if (null != m_socket && m_socket.Connected && !m_deviceShutdown)
            {
                try
                {
                    // Apply the async pattern as we dont want to be blocking on a receive, or doing a costly while loop watching for is available
                    if (!m_socket.ReceiveAsync(m_receiveEvent))
                    {
                        //The receive completed synchronously, so process it directly
                        ProcessReceive(m_receiveEvent);
                    }
                }
                catch (Exception e)
                {
                    if (null != ConnectionErrorEvent && !m_deviceShutdown)
                    {
                        ConnectionErrorEvent(this, e.Message, e, ConnectionErrorType.FATAL);
                    }
                }
            }
        }

        void OnSocketReceive(object sender, SocketAsyncEventArgs e)
        {
            ProcessReceive(e);
        }

        void ProcessReceive(SocketAsyncEventArgs e)
        {
            // A zero-byte successful receive means the peer closed the connection. It is reported
            // as fatal and the loop is not re-armed.
            if (SocketError.Success == e.SocketError && SocketAsyncOperation.Receive == e.LastOperation)
            {
                if (e.BytesTransferred > 0)
                {
                    ProcessData(e.Buffer, e.BytesTransferred);
                    //Listen for next packet of data
                    InitSocketReceive();
                }
                else if (null != ConnectionErrorEvent && !m_deviceShutdown)
                {
                    // Like the error branch below, this is not reported during shutdown.
                    ConnectionErrorEvent(this, "Connection forced close", null, ConnectionErrorType.FATAL);
                }
            }
            else if (null != ConnectionErrorEvent && !m_deviceShutdown)
            {
                ConnectionErrorEvent(this, e.SocketError.ToString(), null, ConnectionErrorType.FATAL);
            }
        }
    }
}
