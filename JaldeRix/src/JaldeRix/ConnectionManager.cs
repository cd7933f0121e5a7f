using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using DorlaTia.BlackfinCore;
using CommsModel;
using System.ServiceModel.Channels;
using JaldeRix;
using System.ServiceModel;
using System.Net.Sockets;

namespace JaldeRix
{
    class ConnectionManager
    {
        /// <summary>
        /// Event indicating a connection has been created
        /// </summary>
        /// <param name="c"></param>
        public delegate void ConnectionCreatedDelegate(Connection c);
        /// <summary>
        /// Event indicating a connection has been removed (disconnect, etc.)
        /// </summary>
        /// <param name="c"></param>
        public delegate void ConnectionRemovedDelegate(Connection c);
        /// <summary>
        /// Event indicating a connection has succeeded
        /// </summary>
        /// <param name="c"></param>
        public delegate void ConnectionCompletedDelegate(Connection c);
        /// <summary>
        /// Event indicating a connection has failed for some reason
        /// </summary>
        /// <param name="c"></param>
        public delegate void ConnectionFailedDelegate(Connection c, string reason);


        public event ConnectionCreatedDelegate ConnectionCreatedEvent;
        public event ConnectionRemovedDelegate ConnectionRemovedEvent;
        public event ConnectionCompletedDelegate ConnectionCompletedEvent;
        public event ConnectionFailedDelegate ConnectionFailedEvent;
        
        /// <summary>
        /// Current connections being managed by the application
        /// </summary>
        public ReadOnlyCollection<Connection> Connections
        {
            get
            {
                // Wraps the live list rather than copying it, so later adds and removals show
                // through, and it is read without taking the lock.
                return new ReadOnlyCollection<Connection>(m_connections);
            }
        }
        private List<Connection> m_connections;

        private static ConnectionManager ms_instance;
        /// <summary>
        /// The resident global instance of the Connection Manager (created as needed)
        /// </summary>
        public static ConnectionManager Instance
        {
            get
            {
                // Created on first access; the constructor only sets up the empty list.
                if (ms_instance == null)
                    ms_instance = new ConnectionManager();
                return ms_instance;
            }
        }
        
        /// <summary>
        /// Private constructor for a singleton instance of the ConnectionManager
        /// </summary>
        private ConnectionManager()
        {
            this.m_connections = new List<Connection>();
        }

        /// <summary>
        /// Connect to the device network over the IP address specified
        /// </summary>
        /// <param name="ip">IP address of the device to connect to</param>
        /// <param name="port">TCP Port of the device to connect to</param>
        /// <param name="boundEndPoint">Local endpoint to connect the network from</param>
        /// <returns>A Connection wrapper object that provides means of managing the connection</returns>
        public Connection Connect(IPAddress ip, int port, EndPoint boundEndPoint = null)
        {
            if (ip == null)
                throw new ArgumentNullException("ip");

            // The connection is registered and its handlers attached before Connect runs, so a
            // failure it reports is already seen by this manager and removes it from the list.
            var c = CreateConnection();
            c.Connect(ip, port, boundEndPoint);
            return c;
        }

        /// <summary>
        /// Connect to the device network over the IP address specified
        /// </summary>
        /// <param name="host">IP address or FQDN of the device to connect to</param>
        /// <param name="port">TCP Port of the device to connect to</param>
        /// <param name="boundEndPoint">Local endpoint to connect the network from</param>
        /// <returns>A Connection wrapper object that provides means of managing the connection</returns>
        public Connection Connect(string host, int port, EndPoint boundEndPoint = null)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            var c = CreateConnection();
            c.Connect(host, port, boundEndPoint);
            return c;
        }

        /// <summary>
        /// Connect to the device network over the serial port specified
        /// </summary>
        /// <param name="sp">Serial port to connect to</param>
        /// <returns>A Connection wrapper object that provides means of managing the connection</returns>
        public Connection Connect(System.IO.Ports.SerialPort sp)
        {
            if (sp== null)
                throw new ArgumentNullException("sp");

            var c = CreateConnection();
            c.Connect(sp);
            return c;
        }

        /// <summary>
        /// Connect to the device network using the connection method provided (for example, duplicating a connection by
        /// sharing a connection point)
        /// </summary>
        /// <param name="connectionPoint">A BlackfinConnection point to use as the pre-existing connection to the device network</param>
        /// <returns>A Connection wrapper object that provides means of managing the connection</returns>
        public Connection Connect(BlackfinConnectionPoint connectionPoint)
        {
            if (connectionPoint == null)
                throw new ArgumentNullException("connectionPoint");

            var c = CreateConnection();
            c.Connect(connectionPoint);
            return c;
        }

        /// <summary>
        /// Disconnect the specified connection
        /// </summary>
        /// <param name="c">Connection to terminate</param>
        public void Disconnect(Connection c)
        {
            if (c == null)
                throw new ArgumentNullException("c");

            // Disconnect runs only if this call removed the connection. Repeated calls, or a
            // connection already dropped after a failure, do nothing.
            if (RemoveConnection(c))
                c.Disconnect();
        }

        /// <summary>
        /// Create a new connection and insert it into the list of connections being managed still
        /// This is purely for preventing concurrency issues when modifying that list
        /// </summary>
        /// <returns></returns>
        private Connection CreateConnection()
        {
            lock (m_connections)
            {
                var c = new Connection();
                // Connection captures the synchronization context current when it is constructed,
                // so its events are delivered there. Call Connect from the UI thread to get events
                // on it.
                m_connections.Add(c);
                c.ConnectionComplete += Connection_ConnectionCompleteCallback;
                c.ConnectionFailure += Connection_ConnectionFailureCallback;
                c.ConnectionError += Connection_ConnectionErrorCallback;

                // Runs while the lock on the list is held, so a handler that reaches back into
                // this manager from another thread will block.
                if (ConnectionCreatedEvent != null)
                    ConnectionCreatedEvent(c);

                return c;
            }
        }

        /// <summary>
        /// Will remove the speciifed connection from the list of connections being managed still
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool RemoveConnection(Connection c)
        {
            lock(m_connections)
            {
                // A connection that is not in the list, including one removed twice, returns false
                // without raising ConnectionRemovedEvent.
                if (!m_connections.Contains(c))
                    return false;

                // Detaching first means any event the connection posts later no longer reaches
                // this manager.
                c.ConnectionComplete -= Connection_ConnectionCompleteCallback;
                c.ConnectionFailure -= Connection_ConnectionFailureCallback;
                c.ConnectionError -= Connection_ConnectionErrorCallback;

                m_connections.Remove(c);

                if (ConnectionRemovedEvent != null)
                    ConnectionRemovedEvent(c);
            }
            
            return true;
        }

        private void Connection_ConnectionCompleteCallback(Connection c)
        {
            if (ConnectionCompletedEvent != null)
                ConnectionCompletedEvent(c);
        }

        private void Connection_ConnectionFailureCallback(Connection c, String text)
        {
            // Failures are reported only while connecting, before a CommsManager exists.
            // Connection.Disconnect would return at once, so the connection is only dropped from
            // the list.
            RemoveConnection(c);
            if (ConnectionFailedEvent != null)
            {
                ConnectionFailedEvent(c, text);
            }
        }

        private void Connection_ConnectionErrorCallback(Connection c, string Error, bool fatal)
        {
            // Non-fatal errors are ignored here. Fatal ones go through Disconnect so removal and
            // shutdown happen once.
            if (fatal)
            {
                this.Disconnect(c);
            }
        }
    }
}
