/*
 * Binds a Connection once to a serial port, a TCP socket or an existing BlackfinConnectionPoint
 * and brings the link up asynchronously. On success it wraps the link in a CommsManager and passes
 * that manager's interruptions and recoveries on as events. Every Connect path reaches
 * ConnectionCompleteCallback through the connection point's completion signal, and failures are
 * reported through ConnectionFailed. All events go through one AsyncOperation, so handlers run on
 * the synchronization context that was current when the Connection was constructed. Disconnect
 * shuts things down in order: first the CommsManager, then the connection point, then the socket
 * or port beneath it.
 */
using System;
using System.ComponentModel;
using System.Net;
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Net.Sockets;
using System.Collections.Generic;
using DorbeFen;
namespace JaldeRix
{
    partial class Connection
    {
        public delegate void ConnectionCompleteEvent(Connection c);
        public delegate void ConnectionFailureEvent(Connection c, string String);
        public delegate void DisconnectionCompleteEvent(Connection c);
        public delegate void ConnectionPausedEvent(Connection c);
        public delegate void ConnectionResetEvent(Connection c, IEnumerable<CommsObjectState> newDevices, IEnumerable<CommsObjectState> removedDevices);
        public delegate void ConnectionResumedEvent(Connection c);
        public delegate void ConnectionErrorEvent(Connection c, string Error, bool fatal);
        public event ConnectionCompleteEvent ConnectionComplete;
        public event DisconnectionCompleteEvent DisconnectionComplete;
        public event ConnectionFailureEvent ConnectionFailure;
        public event ConnectionPausedEvent ConnectionPaused;
        public event ConnectionResetEvent ConnectionReset;
        public event ConnectionResumedEvent ConnectionResumed;
        public event ConnectionErrorEvent ConnectionError;
       
        /// <summary>
        /// Captures SynchronizationContext.Current at construction. Post raises events on that
        /// context. PostOperationCompleted, used by ConnectionFailed and Disconnect, also ends the
        /// operation, after which any further Post or PostOperationCompleted on it throws
        /// InvalidOperationException.
        /// </summary>
        private AsyncOperation m_asyncOp;
        /// <summary>
        /// Set only inside the posted success callback. Disconnect shuts it down to get back the
        /// BlackfinConnectionPoint it wraps.
        /// </summary>
        private CommsConnectionPoint m_commsConnectionPoint;
        /// <summary>
        /// Each Connect overload sets this under lock(this), and nothing here clears it, so a
        /// Connection binds only once and a second Connect throws.
        /// </summary>
        public Boolean IsBound { get; private set; }
        public Boolean IsClientConnection { get; private set; }
        /// <summary>
        /// Null until the posted success callback has run, so IsDisconnected can only be read after
        /// ConnectionComplete.
        /// </summary>
        public CommsManager CommsManager { get; private set; }
        public string EstateManagerPort { get; set; }
        public string EstateManagerAddress { get; set; }
        public string EstateManagerAPIKey { get; set; }
        /// <summary>
        /// Holds "host:port" for TCP and the port name for serial; the connection-point overload
        /// leaves it unset.
        /// </summary>
        public string RemoteAddress { get; private set; }
        /// <summary>
        /// Holds the endpoint passed in for binding, or, after an unbound TCP connect, the local IP
        /// with port 0.
        /// </summary>
        public EndPoint LocalEndPoint { get; private set; }

        /// <summary>
        /// Read on every error by ConnectionPoint_ConnectionErrorEvent, so changing it takes effect
        /// while connected.
        /// </summary>
        public bool SuppressFramingErrors { get; set; }

        public bool IsDisconnected { get { return CommsManager.IsShutdown; } }
        internal Connection()
        {
            // Initialize AsyncOperation to enable event raising on the UI thread
            m_asyncOp = AsyncOperationManager.CreateOperation(new object());
        }

        // Connection method for a Serial Port
        internal void Connect(System.IO.Ports.SerialPort serialPort)
        {
            // The check and the set share one lock so two concurrent Connect calls cannot both
            // bind; the connect work itself runs outside the lock.
            lock (this)
            {
                if (this.IsBound)
                {
                    throw new InvalidOperationException("This connection is already bound to a socket or serial port!");
                }
                this.IsBound = true;
                this.IsClientConnection = false;
            }
            try
            {
                // Open can throw; both that exception and a port that is still closed afterwards
                // become a ConnectionFailure event rather than an exception to the caller.
                serialPort.Open();
                this.RemoteAddress = serialPort.PortName;
                if (!serialPort.IsOpen)
                {
                    ConnectionFailed("Failed to open serial port");
                    return;
                }
            } catch (Exception exception)
            {
                ConnectionFailed(exception.Message);
                return;
            }

            // ConnectAsync reports back through ConnectHandlerEvent, which leads into
            // ConnectionCompleteCallback on both success and failure.
            var connectCallback = new BlackfinConnectionPoint.ConnectEventArgs();
            connectCallback.ConnectHandlerEvent += ConnectionCompleteCallback;

            var connectionPoint = new BlackfinConnectionPoint();
            connectionPoint.ConnectionErrorEvent += ConnectionPoint_ConnectionErrorEvent;
            connectionPoint.ConnectAsync(serialPort, connectCallback);
        }

        // Connection method for a TCP address
        internal void Connect(System.Net.IPAddress ipAddress, int port, EndPoint boundEndPoint = null)
        {
            // The endpoint is built inside the shared Connect so that its constructor's exceptions
            // are caught there; for example, port 70000 throws ArgumentOutOfRangeException and is
            // reported as a failed connection.
            Connect(() => new IPEndPoint(ipAddress, port), ipAddress.ToString(), port, boundEndPoint);
        }

        internal void Connect(string host, int port, EndPoint boundEndPoint = null)
        {
            // Restricted to IPv4 by the InterNetwork family, and the socket takes its address
            // family from this endpoint.
            Connect(() => new DnsEndPoint(host, port, AddressFamily.InterNetwork), host, port, boundEndPoint);
        }

        // Connects a socket to the endpoint that remoteEndPoint makes; a failure to make it is a failed connection too
        private void Connect(Func<EndPoint> remoteEndPoint, string host, int port, EndPoint boundEndPoint)
        {
            lock(this)
            {
                if (this.IsBound)
                {
                    throw new InvalidOperationException("This connection is already bound to a socket or serial port!");
                }
                this.IsBound = true;
                this.IsClientConnection = false;
            }

            EndPoint remote_EP;
            try
            {
                remote_EP = remoteEndPoint();
                System.Net.Sockets.Socket clientSocket = new System.Net.Sockets.Socket(remote_EP.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                this.RemoteAddress = host + ":" + port;
                if(boundEndPoint != null)
                {
                    // Bind must come before ConnectAsync. Without a bound endpoint the system
                    // picks the local address, and SocketConnectedCallback fills in LocalEndPoint
                    // afterwards.
                    clientSocket.Bind(boundEndPoint);
                    this.LocalEndPoint = boundEndPoint;
                }
                    
                var socketArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                // UserToken carries the socket to SocketConnectedCallback, which hands it on to a
                // new connection point.
                socketArgs.UserToken = clientSocket;
                socketArgs.RemoteEndPoint = remote_EP;
                socketArgs.Completed += SocketConnectedCallback;
                // ConnectAsync returns false when it finished synchronously; Completed is then not
                // raised, so the callback is called directly.
                if(!clientSocket.ConnectAsync(socketArgs))
                {
                    SocketConnectedCallback(this,socketArgs);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Connect failed: " + ex.Message);
                // Exceptions from building the endpoint, creating, binding or starting the socket,
                // or from a synchronous callback, all end as a ConnectionFailure event.
                ConnectionFailed("Connect(IP) failed: " + ex.Message);
                return;
            } 
        }

        // Connection method for a Blackfin Connection Point
        internal void Connect(BlackfinConnectionPoint connectionPoint, bool isClientConnection = false)
        {
            lock(this)
            {
                if(this.IsBound)
                {
                    throw new InvalidOperationException("This connection is already bound to a socket or serial port!");
                }
                this.IsBound = true;
                // Only this overload can mark a client connection; the socket and serial overloads
                // always set it false.
                this.IsClientConnection = isClientConnection;
            }

            if(connectionPoint.ConnectedUnit != null)
            {
                throw new InvalidOperationException("Cannot wrap a pre-connected BlackfinConnectionPoint inside a CommsManager");
            }

            var connectCallback = new BlackfinConnectionPoint.ConnectEventArgs();
            connectCallback.ConnectHandlerEvent += ConnectionCompleteCallback;
            // Set explicitly because ConnectionCompleteCallback reads args.ConnectionPoint and no
            // ConnectAsync call is made on this path.
            connectCallback.ConnectionPoint = connectionPoint;

            // Hook up the connection complete event here...
            connectionPoint.ConnectionCompleteEvent += () => connectCallback.ConnectionComplete();
            connectionPoint.ConnectionErrorEvent += ConnectionPoint_ConnectionErrorEvent;
            connectionPoint.WritePing();
            connectCallback.ExecuteAsync(20000);
        }

        private void SocketConnectedCallback(Object o, System.Net.Sockets.SocketAsyncEventArgs socketArgs)
        {
            // Removed on both the asynchronous and the direct path so the handler does not stay
            // attached to the args.
            socketArgs.Completed -= SocketConnectedCallback;

            if (socketArgs.SocketError != System.Net.Sockets.SocketError.Success)
            {
                ConnectionFailed("Connect(IP) failed, socket error "+socketArgs.SocketError.ToString());
                return;
            }

            try
            {
                var socket = socketArgs.UserToken as System.Net.Sockets.Socket;
                // Port 0 is stored instead of the socket's own local port. If the local endpoint
                // is not an IPEndPoint, the cast gives null, reading Address throws, and the empty
                // catch leaves LocalEndPoint as it was.
                this.LocalEndPoint = new IPEndPoint((socket.LocalEndPoint as IPEndPoint).Address,0);
            }
            catch(Exception)
            {
            }

            var connectCallback = new BlackfinConnectionPoint.ConnectEventArgs();
            connectCallback.ConnectHandlerEvent += ConnectionCompleteCallback;

            var connectionPoint = new BlackfinConnectionPoint();
            connectionPoint.ConnectionErrorEvent += ConnectionPoint_ConnectionErrorEvent;
            connectionPoint.ConnectAsync(socketArgs.UserToken as System.Net.Sockets.Socket, connectCallback);
        }

        private void ConnectionCompleteCallback(Boolean Connected, BlackfinConnectionPoint.ConnectEventArgs args)
        {
            // Detached first so that a repeated completion signal on the same args does not run
            // this again.
            args.ConnectHandlerEvent -= ConnectionCompleteCallback;

            if (Connected)
            {
                // The CommsManager and its subscriptions are created inside the posted callback,
                // on the captured context, so they exist before any ConnectionComplete handler
                // runs.
                m_asyncOp.Post((object s) =>
                    {
                        m_commsConnectionPoint = new CommsModel.BlackfinCommsConnectionPoint(args.ConnectionPoint);
                        this.CommsManager = new CommsModel.CommsManager(m_commsConnectionPoint);
                        this.CommsManager.ConnectionInterruptedEvent += CommsManager_ConnectionInterruptedCallback;
                        this.CommsManager.ConnectionReestablishedWithChangesEvent += CommsManager_ConnectionReestablishedWithChangesCallback;
                        this.CommsManager.ConnectionReestablishedEvent += CommsManager_ConnectionReestablishedCallback;

                        if (ConnectionComplete != null)
                        {
                            ConnectionComplete(this);
                        }
                    }, null);

                return;
            }
            
            // Failed to connect
            if (!Connected)
            {
                // Disconnect on the connection point returns the socket or serial port beneath it,
                // which is then closed.
                ConnectionFailed("Failed to connect to a device network");
                this.CloseSocketOrPort(args.ConnectionPoint.Disconnect());
            }
        }

        internal void Disconnect()
        {
            // Returns quietly when the connection never completed, since CommsManager is only
            // assigned on success.
            if (this.CommsManager == null)
                return;

            // Shutdown the Comms Manager itself, unless its user has done so already, then the connection point so we can disconnect it
            if (!this.CommsManager.IsShutdown)
                this.CommsManager.Shutdown();
            // Shutdown hands back the point that was wrapped; any type other than
            // BlackfinConnectionPoint throws NotSupportedException, and DisconnectionComplete is
            // then not posted.
            var bfcp = m_commsConnectionPoint.Shutdown() as BlackfinConnectionPoint;
            if (bfcp != null)
            {
                bfcp.ConnectionErrorEvent -= ConnectionPoint_ConnectionErrorEvent;
                // Shutdown the remote socket depending on the connection type opened originally
                CloseSocketOrPort(bfcp.Disconnect());
            }
            else
                throw new NotSupportedException("Unsupported type of connection point?");

            // Raises DisconnectionComplete on the captured context and ends m_asyncOp.
            m_asyncOp.PostOperationCompleted(
                (object s) =>
                {
                    if (DisconnectionComplete != null)
                    {
                        DisconnectionComplete(this);
                    }
                }
                , null);
        }

        /// <summary>
        /// Takes the object that BlackfinConnectionPoint.Disconnect returns. A Socket is closed,
        /// and a SerialPort has its pending input read, both buffers discarded, and is then closed
        /// and disposed. Null or any other type is ignored.
        /// </summary>
        private void CloseSocketOrPort(Object socketOrPort)
        {
            if (socketOrPort == null)
                return;

            var socket = socketOrPort as System.Net.Sockets.Socket;
            if (socket != null)
                socket.Close();
            var serialPort = socketOrPort as System.IO.Ports.SerialPort;
            if (serialPort != null)
            {
                serialPort.ReadExisting();
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                serialPort.Close();
                serialPort.Dispose();
            }
        }

        /// <summary>
        /// Uses PostOperationCompleted as Disconnect does, so a failure is the final event that
        /// this Connection's AsyncOperation can deliver.
        /// </summary>
        private void ConnectionFailed(string Error)
        {
            m_asyncOp.PostOperationCompleted(
                (object s) =>
                    {
                        if (ConnectionFailure != null)
                        {
                            ConnectionFailure(this, Error);
                        }
                    }, null);
        }

        /// <summary>
        /// Passes a link error from the connection point on as ConnectionError, posted like the
        /// other events; fatal for FATAL errors. Warnings (CRC framing errors) are dropped while
        /// SuppressFramingErrors is set.
        /// </summary>
        private void ConnectionPoint_ConnectionErrorEvent(string errorString, Exception exp, DeviceMaster<Packet>.ConnectionErrorType errorType)
        {
            bool fatal = errorType == DeviceMaster<Packet>.ConnectionErrorType.FATAL;
            if (!fatal && this.SuppressFramingErrors)
            {
                return;
            }

            m_asyncOp.Post((object s) =>
                {
                    if (ConnectionError != null)
                    {
                        ConnectionError(this, errorString, fatal);
                    }
                }, null);
        }

        /// <summary>
        /// Each CommsManager callback is posted rather than raised directly, so these events reach
        /// handlers on the same context as ConnectionComplete.
        /// </summary>
        private void CommsManager_ConnectionInterruptedCallback()
        {
            m_asyncOp.Post((object s) =>
                {
                    if (ConnectionPaused != null)
                    {
                        ConnectionPaused(this);
                    }
                }, null);
        }

        /// <summary>
        /// Both sequences are passed on unchanged when the posted call runs, and reach
        /// ConnectionReset as newDevices and removedDevices.
        /// </summary>
        private void CommsManager_ConnectionReestablishedWithChangesCallback(IEnumerable<CommsObjectState> newVbfs, IEnumerable<CommsObjectState> removedVbfs)
        {
            m_asyncOp.Post((object s) =>
                {
                    if (ConnectionReset != null)
                    {
                        ConnectionReset(this, newVbfs, removedVbfs);
                    }
                }, null);
        }

        private void CommsManager_ConnectionReestablishedCallback()
        {
            m_asyncOp.Post((object s) =>
                {
                    if (ConnectionResumed != null)
                    {
                        ConnectionResumed(this);
                    }
                }, null);
        }
    }
}
