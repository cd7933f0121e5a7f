using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Net.Sockets;
using VelriBex.ConnectionRouterWCFService;
using System.Collections.Generic;

namespace JaldeRix
{
    /// <summary>
    /// Represents a physical master device on a connection router server that Toolkit can connect to
    /// </summary>
    public class ConnectionRouterCountingNetwork
    {
        /// <summary>
        /// IP Address of the Connection Point that accepts a connection for this Counting Network
        /// </summary>
        public string MasterAddress { get; set; }
        /// <summary>
        /// Serial Number of the Master unit, used by the Toolkit to downselect to the right network on shared connection routers
        /// </summary>
        public string MasterSerialNumber { get; set; }
        public List<string> Nodes { get; set; }
        public bool IsToolServerRunning { get; set; }
        public IPAddress ToolServerAddress { get; set; }
        public int ToolServerPort { get; set; }
        public string FullToolServerAddress
        {
            get
            {
                return ToolServerAddress.ToString() + ":" + ToolServerPort;
            }
        }
        public ConnectionRouterCountingNetwork(CountingNetworkDetails cnd)
        {
            this.MasterAddress = cnd.IpAddress;
            this.MasterSerialNumber = cnd.UnitSummary.MasterSerialNumber;
            // Throws if UnitSummary or Units is null.
            var count = cnd.UnitSummary.Units.Length;
            this.Nodes = new List<string>();
            for (var i = 0; i < count; ++i)
            {
                // Leaves out the master and any unit without a serial number, so Nodes can be
                // empty.
                if(!cnd.UnitSummary.Units[i].Master && cnd.UnitSummary.Units[i].SerialNumber != null)
                    this.Nodes.Add(cnd.UnitSummary.Units[i].SerialNumber);
            }
            this.IsToolServerRunning = cnd.ToolsServerRunning;
            // Throws on a null or unparsable address, so the whole object fails to build.
            this.ToolServerAddress = IPAddress.Parse(cnd.ToolsServerIP);
            this.ToolServerPort = cnd.ToolsServerPort;
        }
    }

    public class ConnectionRouterCounterServer
    {
        public IPAddress Address { get; private set; }
        public int Port { get; private set; }

        public string FullAddress
        {
            get
            {
                return Address.ToString() + ":" + Port;
            }
        }

        public System.Collections.Generic.List<ConnectionRouterCountingNetwork> CountingNetworks { get; private set; }
        /// <summary>
        /// Returns the list's Capacity, not Count, so it can differ from the number of networks
        /// added. Setting it below Count throws ArgumentOutOfRangeException.
        /// </summary>
        public int NumberOfMasters { get { return this.CountingNetworks.Capacity; } set { CountingNetworks.Capacity = value; } }
        public ConnectionRouterCounterServer(IPAddress ip, int port)
        {
            this.Address = ip;
            this.Port = port;
            this.CountingNetworks = new List<ConnectionRouterCountingNetwork>();
        }
    }
}
