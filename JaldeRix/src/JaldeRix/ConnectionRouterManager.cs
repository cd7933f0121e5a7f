using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using VelriBex;
using VelriBex.ConnectionRouterWCFService;

namespace JaldeRix
{
    /// <summary>
    /// Contains functionality to connect to the connection router WCF service
    /// </summary>
    internal class ConnectionRouterManager
    {
        /// <summary>
        /// Basic Http Binding to be used for the WCF connection
        /// </summary>
        BasicHttpBinding Binding;

        /// <summary>
        /// WCF Client participating in the WS comms
        /// </summary>
        ConnectionDetailsClient m_client;

        /// <summary>
        /// Number of counter servers pending details from the connection router
        /// </summary>
        int m_pendingCounterServers;

        /// <summary>
        /// Builds only the binding; Address stays null until SetAddress runs, and Connect throws
        /// InvalidOperationException until then.
        /// </summary>
        public ConnectionRouterManager()
        {
            CommonConstruction();
        }

        /// <summary>
        /// The protocol decides the transport security, so "https" turns on Transport security and
        /// any other value sends plain HTTP.
        /// </summary>
        public ConnectionRouterManager(string url, int port, string protocol = "http")
        {
            CommonConstruction();
            SetAddress(url, port, protocol);
        }

        void CommonConstruction()
        {
            Binding = new BasicHttpBinding();
            // Send, open and close fail after one minute, but a reply may take up to ten minutes
            // to arrive.
            Binding.SendTimeout = TimeSpan.FromMinutes(1);
            Binding.OpenTimeout = TimeSpan.FromMinutes(1);
            Binding.CloseTimeout = TimeSpan.FromMinutes(1);
            Binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            Binding.TextEncoding = Encoding.UTF8;
            Binding.TransferMode = TransferMode.Buffered;
        }

        public void Shutdown()
        {
            // Runs under the same lock as Connect and Disconnect, so it cannot close a client
            // while another thread is creating one.
            lock (this)
            {
                if (m_client != null)
                {
                    Disconnect();
                }
                // Dropping the cached server list makes any later FindCountingNetwork find nothing
                // until a details fetch fills it again.
                CounterServers = null;
            }
        }

        public void SetAddress(string url, int port, string protocol)
        {
            // Changing the address first tears down any open client and cached results, because
            // they belong to the old endpoint.
            Shutdown();

            Address = protocol + "://" + url + ":" + port;
            // The check ignores case, so "HTTPS" also selects Transport security.
            if (protocol.ToLower().Equals("https"))
            {
                Binding.Security.Mode = BasicHttpSecurityMode.Transport;
            }
            else
            {
                Binding.Security.Mode = BasicHttpSecurityMode.None;
            }
        }

        /// <summary>
        /// Service address to the connection router
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Counter server details gained from the connection router
        /// </summary>
        public List<ConnectionRouterCounterServer> CounterServers { get; private set; }
        
        /// <summary>
        /// Finds a particular counting network by serial number
        /// </summary>
        /// <param name="serialNumber">Serial number of the network to search for</param>
        /// <returns>Found counting network or null</returns>
        public ConnectionRouterCountingNetwork FindCountingNetwork(string serialNumber)
        {
            // Finds nothing if no details fetch has completed since construction or Shutdown.
            if (CounterServers == null)
            {
                return null;
            }
            foreach (ConnectionRouterCounterServer counterServer in CounterServers)
            {
                foreach (ConnectionRouterCountingNetwork network in counterServer.CountingNetworks)
                {
                    if (network.MasterSerialNumber == serialNumber)
                    {
                        return network;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Delegate for handling completion of details retrieval
        /// </summary>
        /// <param name="bSuccess">Indicates if details were successfully retrieved</param>
        public delegate void GetCountingNetworkDetailsCompleteEvent(bool bSuccess);

        /// <summary>
        /// Get connection details from the connection router
        /// </summary>
        /// <param name="handler">Handler to indicate completion of the details get</param>
        public void GetCountingNetworkDetails(GetCountingNetworkDetailsCompleteEvent handler)
        {
            // The AsyncOperation is created on the calling thread so that the handler is posted
            // back to that thread's synchronization context.
            AsyncOperation asyncOp = CreateAsyncOperation(handler);

            WCFClientOperationCompletedEvent gotCountingNetworkDetails = delegate(bool bSdSuccess)
            {
                // The router connection is closed after the fetch whether it succeeded or failed,
                // so every call opens a new client.
                Disconnect();

                asyncOp.PostOperationCompleted(delegate(object o)
                {
                    handler(bSdSuccess);
                }, null);
            };

            WCFClientOperationCompletedEvent onRouterConnected = delegate(bool bCSuccess)
            {
                if (!bCSuccess)
                {
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false);
                    }, null);
                }
                else
                {
                    // This calls the private overload, which starts the counter server fetch on
                    // the client that is now open.
                    GetCountingNetworkDetails(gotCountingNetworkDetails);
                }
            };

            Connect(onRouterConnected);
        }

        /// <summary>
        /// Delegte for handling completion of the connection to a device via the connection router
        /// </summary>
        /// <param name="bSuccess">Indicates completion of the connect process</param>
        /// <param name="c">Handle to the established connection, if bSuccess is false, this will be null</param>
        public delegate void ConnectToDeviceCompletedEvent(bool bSuccess, Connection c);

        /// <summary>
        /// Instructs the connection router to create a comms link to the given device, causes
        /// the router to spin up a tolls server for that device if one doesn't already exist
        /// </summary>
        /// <param name="serialNumber">Serial number of the device to connect to</param>
        /// <param name="handler">Handler to signal completion</param>
        public void ConnectToDevice(string serialNumber, ConnectionRouterManager.ConnectToDeviceCompletedEvent handler)
        {
            // The handler is always posted exactly once through asyncOp: with false and null on
            // any failure, or with true and the connection on success.
            AsyncOperation asyncOp = CreateAsyncOperation(handler);   

            // Reached either after the router reports the tools server start result or directly
            // when the network is already marked running.
            WCFClientOperationCompletedEvent toolsServerCallback = delegate(bool bTsSuccess)
            {
                // Disconnect from the connection router
                Disconnect();

                if (!bTsSuccess)
                {
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false, null);
                    }, null);
                    return;
                }

                // The counting network and it's tools server should now exist and be running.
                // We can now connect to it
                ConnectionRouterCountingNetwork network = FindCountingNetwork(serialNumber);
                // The start call may report success while the network is still unknown locally,
                // because the server list is not refreshed after the start.
                if (network == null)
                {
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false, null);
                    }, null);
                    return;
                }

                // Mark the network as having a running tools server, we won't get events
                // for it being spun up, but will for it failing to spin up
                network.IsToolServerRunning = true;

                // Define callbacks for connection
                Connection.ConnectionCompleteEvent conCompleteEvent = null;
                // Both delegates are declared before they are assigned so that each can
                // unsubscribe the other and itself.
                Connection.ConnectionFailureEvent conFailedEvent = null;
                conCompleteEvent = delegate(Connection completedCon)
                {
                    // Unsubscribing both handlers before posting means the caller's handler runs
                    // at most once, even if both events fire.
                    completedCon.ConnectionComplete -= conCompleteEvent;
                    completedCon.ConnectionFailure -= conFailedEvent;
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(true, completedCon);
                    }, null);
                };
                conFailedEvent = delegate(Connection failedCon, string reason)
                {
                    failedCon.ConnectionComplete -= conCompleteEvent;
                    failedCon.ConnectionFailure -= conFailedEvent;
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false, null);
                    }, null);
                };
                
                // Connect to the new tools server
                Connection connection = ConnectionManager.Instance.Connect(network.ToolServerAddress,
                    network.ToolServerPort);

                // One we join the tools server we will receive all of the machinery for comms
                // with the device we want to join
                connection.ConnectionComplete += conCompleteEvent;
                // The handlers are attached after Connect returns, so an event raised during
                // Connect itself would not reach them.
                connection.ConnectionFailure += conFailedEvent;
            };

            WCFClientOperationCompletedEvent gotCountingNetworkDetails = delegate(bool bSdSuccess)
            {
                if (!bSdSuccess)
                {
                    Disconnect();
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false, null);
                    }, null);
                    return;
                }

                // The serial is looked up again on the freshly fetched server list.
                ConnectionRouterCountingNetwork network = FindCountingNetwork(serialNumber);
                if (network == null)
                {
                    Disconnect();

                    asyncOp.PostOperationCompleted(delegate(object o)
                {
                    handler(false, null);
                }, null);
                    return;
                }

                // A network already known to be running skips the start request and goes straight
                // to connecting.
                if (network.IsToolServerRunning)
                {
                    toolsServerCallback(true);
                    return;
                }
                StartToolsServer(serialNumber, toolsServerCallback);
            };

            WCFClientOperationCompletedEvent onRouterConnected = delegate(bool bCSuccess)
            {
                if (!bCSuccess)
                {
                    asyncOp.PostOperationCompleted(delegate(object o)
                    {
                        handler(false, null);
                    }, null);
                    return;
                }

                // We need a full device list to see if there is a running tools server for this
                // device that we may not know about
                ConnectionRouterCountingNetwork network = FindCountingNetwork(serialNumber);
                // A network missing from the cached list triggers a full fetch before any decision
                // about starting a tools server.
                if (network == null)
                {
                    GetCountingNetworkDetails(gotCountingNetworkDetails);
                    return;
                }
                
                if (network.IsToolServerRunning)
                {
                    toolsServerCallback(true);
                    return;
                }
                StartToolsServer(serialNumber, toolsServerCallback);
            };

            Connect(onRouterConnected);
        }

        /// <summary>
        /// Asynchronous delegate representing the completion of an WCF service operation
        /// </summary>
        /// <param name="bSuccess">Represents if the operation was a success or failure</param>
        delegate void WCFClientOperationCompletedEvent(bool bSuccess);

        /// <summary>
        /// Connects to the connection router
        /// </summary>
        void Connect(WCFClientOperationCompletedEvent callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            lock (this)
            {
                // Only one router client may exist at a time, so a second Connect before
                // Disconnect throws.
                if (Address == null || m_client != null)
                {
                    throw new InvalidOperationException();
                }

                // Connect is only called from router callbacks, so when those run off a UI thread
                // this blocks on a pool thread to get a context.
                AsyncOperation asyncOp = CreateAsyncOperation(callback);

                // Creating and opening the WCF client can block, so it runs on a pool thread and
                // the result is posted back.
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    try
                    {
                        m_client = new ConnectionDetailsClient(Binding, new EndpointAddress(Address + "/ConnectionRouterControl"));
                        m_client.GetCounterServerDetailsCompleted += WCFClient_GetCounterServerDetailsCompleted;
                        m_client.GetCountingNetworkDetailsCompleted += WCFClient_GetCountingNetworkDetailsCompleted;
                        m_client.StartToolsSeverOnCountingNetworkCompleted += WCFClient_StartToolsSeverOnCountingNetworkCompleted;
                        // This setting is process wide, so turning off Expect: 100-continue
                        // affects every HttpWebRequest in the process, not only this client.
                        ServicePointManager.Expect100Continue = false;
                        m_client.Open();
                        asyncOp.PostOperationCompleted(delegate(object obj)
                        {
                            callback(true);
                        }, null);
                    }
                    catch
                    {
                        // Disconnect throws if the client constructor itself failed, because
                        // m_client is still null; that exception escapes the catch on the pool
                        // thread.
                        Disconnect();
                        asyncOp.PostOperationCompleted(delegate(object obj)
                        {
                            callback(false);
                        }, null);
                    }
                });
            }
        }

        /// <summary>
        /// Disconnects from the connection router
        /// </summary>
        void Disconnect()
        {
            // Throws when no client is open, so callers must pair each Disconnect with a
            // successful Connect.
            lock (this)
            {
                if (m_client == null)
                {
                    throw new InvalidOperationException();
                }

                // The client is closed before the completion handlers are removed, so a reply
                // already in flight can still reach a handler.
                m_client.Close();
                m_client.GetCounterServerDetailsCompleted -= WCFClient_GetCounterServerDetailsCompleted;
                m_client.GetCountingNetworkDetailsCompleted -= WCFClient_GetCountingNetworkDetailsCompleted;
                m_client.StartToolsSeverOnCountingNetworkCompleted -= WCFClient_StartToolsSeverOnCountingNetworkCompleted;
                m_client = null;
            }
        }

        /// <summary>
        /// Initiates a get counter server details operation
        /// </summary>
        /// <param name="callback">Callback to report completion</param>
        void GetCountingNetworkDetails(WCFClientOperationCompletedEvent callback)
        {
            // The callback travels as the async user state, and the completion handlers recover it
            // from e.UserState.
            m_client.GetCounterServerDetailsAsync(new GetCounterServerDetailsRequest(), callback);
        }

        /// <summary>
        /// Instructs the connection router to try and start a tools server for a given device
        /// </summary>
        /// <param name="serialNumber">Serial number of the device to start a tools server for</param>
        /// <param name="callback">Callback to report completion</param>
        void StartToolsServer(string serialNumber, WCFClientOperationCompletedEvent callback)
        {
            m_client.StartToolsSeverOnCountingNetworkAsync(new StartToolsSeverOnCountingNetworkRequest(
                serialNumber), callback);
        }

        /// <summary>
        /// Initiates a get counting network details operation for a given counter server
        /// </summary>
        /// <param name="counterServerIndex">Index of the counter server in the CounterServers list</param>
        /// <param name="callback">Callback to report completion</param>
        void GetCountingNetworkDetails(int counterServerIndex, WCFClientOperationCompletedEvent callback)
        {
            m_client.GetCountingNetworkDetailsAsync(new GetCountingNetworkDetailsRequest(
                CounterServers[counterServerIndex].FullAddress), callback);
        }

        /// <summary>
        /// Delegate for handling completion of getCounterServerDetails
        /// </summary>
        /// <param name="sender">WCF client instance</param>
        /// <param name="e">Completion event arguments</param>
        void WCFClient_GetCounterServerDetailsCompleted(object sender, GetCounterServerDetailsCompletedEventArgs e)
        {
            // Every operation must be started with a callback as its user state, otherwise this
            // throws on the WCF callback thread.
            WCFClientOperationCompletedEvent callback = e.UserState as WCFClientOperationCompletedEvent;
            if (callback == null)
            {
                throw new InvalidOperationException();
            }

            if (e.Error != null)
            {
                callback(false);
                return;
            }

            if (sender is ConnectionDetailsClient)
            {
                CounterServers = new List<ConnectionRouterCounterServer>();
                try
                {
                    CounterServerDetails[] results = e.Result.GetCounterServerDetailsResult;
                    // m_pendingCounterServers counts down from the last index, and the network fetches
                    // walk the servers from last to first.
                    m_pendingCounterServers = results.Length;

                    if (m_pendingCounterServers == 0)
                    {
                        callback(true);
                        return;
                    }

                    for (int i = 0; i < m_pendingCounterServers; i++)
                    {
                        string[] endPoint = results[i].EndPointDetails.Split(':');
                        // An entry whose endpoint does not split into exactly host and port is
                        // skipped. This leaves CounterServers shorter than results, so the index i
                        // and the later CounterServers[m_pendingCounterServers] lookups can miss or go
                        // out of range.
                        if (endPoint.Count() == 2)
                        {
                            // IPAddress.Parse accepts only a literal address, so a host name here
                            // throws and the whole fetch reports false.
                            CounterServers.Add(new ConnectionRouterCounterServer(IPAddress.Parse(endPoint[0]),
                                Convert.ToInt32(endPoint[1])));
                            CounterServers[i].NumberOfMasters = results[i].NumberOfConnectedMasters;
                        }
                    }

                    // With 3 servers, the fetches run for indexes 2, 1 and 0 in turn, one request
                    // in flight at a time.
                    GetCountingNetworkDetails(--m_pendingCounterServers, callback);
                }
                catch (Exception)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Delegate for handling completion of getCountingNetworkDetails
        /// </summary>
        /// <param name="sender">WCF client instance</param>
        /// <param name="e">Completion event arguments</param>
        void WCFClient_GetCountingNetworkDetailsCompleted(object sender, GetCountingNetworkDetailsCompletedEventArgs e)
        {
            WCFClientOperationCompletedEvent callback = e.UserState as WCFClientOperationCompletedEvent;
            if (callback == null)
            {
                throw new InvalidOperationException();
            }
            
            // Unlike the counter server handler, e.Error is not checked here, so reading e.Result
            // after a failed call throws on the WCF thread.
            var results = e.Result.GetCountingNetworkDetailsResult;
            for ( int i = 0; i < results.Length; i++)
            {
                CounterServers[m_pendingCounterServers].CountingNetworks.Add( 
                    new ConnectionRouterCountingNetwork(results[i])); 
            }

            // The final callback runs only after the index 0 server has been filled in.
            if (m_pendingCounterServers > 0)
            {
                GetCountingNetworkDetails(--m_pendingCounterServers, callback);
                return;
            }

            callback(true);
            return;
        }

        /// <summary>
        /// Delegate for handing completion of startToolsSeverOnCountingNetwork
        /// </summary>
        /// <param name="sender">WCF Client instance</param>
        /// <param name="e">Completion event arguments</param>
        void WCFClient_StartToolsSeverOnCountingNetworkCompleted(object sender, StartToolsSeverOnCountingNetworkCompletedEventArgs e)
        {
            WCFClientOperationCompletedEvent callback = e.UserState as WCFClientOperationCompletedEvent;
            if (callback == null)
            {
                throw new InvalidOperationException();
            }

            // The service's boolean result is passed through as the success flag.
            callback(e.Result.StartToolsSeverOnCountingNetworkResult);
        }

        /// <summary>
        /// Creates an asynchronous operation for delegates
        /// </summary>
        /// <param name="state">User state</param>
        /// <returns>Asynchronous operation for UI safe callbacks</returns>
        AsyncOperation CreateAsyncOperation(object state)
        {
            AsyncOperation asyncOp = null;
            // A thread without a WPF dispatcher may have no synchronization context, so the
            // operation is created on a pool thread instead and its callbacks run on pool threads.
            if (Dispatcher.FromThread(Thread.CurrentThread) == null)
            {
                AutoResetEvent waitHandle = new AutoResetEvent(false);

                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    asyncOp = AsyncOperationManager.CreateOperation(state);
                    waitHandle.Set();
                });
                
                // Blocks the caller until the pool thread has created the operation.
                waitHandle.WaitOne();
                waitHandle.Close();
            }
            else
            {
                asyncOp = AsyncOperationManager.CreateOperation(state);
            }

            if (asyncOp == null)
            {
                throw new InvalidOperationException();
            }
            return asyncOp;
        }
    }
}
