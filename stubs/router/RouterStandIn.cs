// Stand-in for the connection router service (not the real router): hosts IConnectionDetails over BasicHttpBinding at
// http://127.0.0.1:<port>/ConnectionRouterControl and answers from the counting networks it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace RouterStandIn
{
    /// <summary>
    /// A counting network behind the router: a master unit, its nodes, and the tool server (a device stand-in
    /// listening on 127.0.0.1:ToolServerPort) that "starting a tool server" points the client at.
    /// </summary>
    public class RoutedNetwork
    {
        public string CounterServer;
        public string MasterSerialNumber;
        public string[] NodeSerialNumbers = new string[0];
        public int ToolServerPort;
        public bool ToolServerRunning;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Router : IConnectionDetails, IDisposable
    {
        readonly List<RoutedNetwork> m_networks;
        ServiceHost m_host;

        public Router(IEnumerable<RoutedNetwork> networks)
        {
            m_networks = networks.ToList();
        }

        /// <summary>
        /// Serial numbers the router was asked to start a tool server for, in order.
        /// </summary>
        public List<string> StartRequests = new List<string>();

        public void Start(int port)
        {
            m_host = new ServiceHost(this, new Uri("http://127.0.0.1:" + port));
            m_host.AddServiceEndpoint(typeof(IConnectionDetails), new BasicHttpBinding(), "ConnectionRouterControl");
            m_host.Open();
        }

        public void Dispose()
        {
            if (m_host != null)
            {
                m_host.Close();
                m_host = null;
            }
        }

        public GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request)
        {
            lock (m_networks)
            {
                return new GetCounterServerDetailsResponse
                {
                    GetCounterServerDetailsResult = m_networks.GroupBy(n => n.CounterServer).Select(g => new CounterServerDetails
                    {
                        EndPointDetails = g.Key,
                        NumberOfConnectedMasters = g.Count()
                    }).ToArray()
                };
            }
        }

        public GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request)
        {
            lock (m_networks)
            {
                return new GetCountingNetworkDetailsResponse
                {
                    GetCountingNetworkDetailsResult = m_networks.Where(n => n.CounterServer == request.counterServerID).Select(n => new CountingNetworkDetails
                    {
                        IpAddress = "127.0.0.1",
                        ToolsServerIP = "127.0.0.1",
                        ToolsServerPort = n.ToolServerPort,
                        ToolsServerRunning = n.ToolServerRunning,
                        UnitSummary = new UnitSummary
                        {
                            MasterSerialNumber = n.MasterSerialNumber,
                            Units = new[] { new UnitDetails { Master = true, SerialNumber = n.MasterSerialNumber } }
                                .Concat(n.NodeSerialNumbers.Select(s => new UnitDetails { SerialNumber = s })).ToArray()
                        }
                    }).ToArray()
                };
            }
        }

        public StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request)
        {
            lock (m_networks)
            {
                StartRequests.Add(request.serialNumber);
                RoutedNetwork network = m_networks.FirstOrDefault(n => n.MasterSerialNumber == request.serialNumber);
                if (network != null)
                {
                    network.ToolServerRunning = true;
                }
                return new StartToolsSeverOnCountingNetworkResponse { StartToolsSeverOnCountingNetworkResult = network != null };
            }
        }
    }
}
