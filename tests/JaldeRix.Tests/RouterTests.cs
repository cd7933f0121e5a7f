using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using DeviceStandIn;
using RouterStandIn;
using TestSupport;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// Connecting to a unit through the connection router (the router stand-in), whose tool server
    /// for master 3051003 is the device stand-in with units 3 and 7. ConnectionRouterManager is
    /// internal, so it is reached by reflection (see Connections).
    /// </summary>
    public sealed class RouterTests : IDisposable
    {
        /// <summary>
        /// Resolved from the assembly that holds ConnectionRouterCountingNetwork. With throwOnError
        /// true, a missing type fails the class's static initialisation instead of leaving a null
        /// that breaks later.
        /// </summary>
        private static readonly Type ManagerType = typeof(ConnectionRouterCountingNetwork).Assembly.GetType("JaldeRix.ConnectionRouterManager", true);
        private readonly StandInNetwork device = new StandInNetwork();
        private readonly Router router;
        private readonly object manager;

        public RouterTests()
        {
            this.device.AddUnit(3);
            this.device.AddUnit(7);
            this.device.Start(0);

            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // the router can take that number in Start below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The second network has no nodes and a tool server port of 1, so the manager must
            // report two counter servers while only 3051003 leads to the device.
            this.router = new Router(new[]
            {
                new RoutedNetwork { CounterServer = "127.0.0.1:4000", MasterSerialNumber = "3051003", NodeSerialNumbers = new[] { "3051007" }, ToolServerPort = this.device.Port },
                new RoutedNetwork { CounterServer = "127.0.0.1:4001", MasterSerialNumber = "3051020", ToolServerPort = 1 },
            });
            this.router.Start(port);
            // Activator picks the constructor matching (string, int, string): the host, the
            // router's port and the scheme.
            this.manager = Activator.CreateInstance(ManagerType, "127.0.0.1", port, "http");
        }

        public void Dispose()
        {
            this.router.Dispose();
            this.device.Stop();
        }

        [Fact]
        public void FindsTheCountingNetworksAndConnectsToOneThroughItsToolServer()
        {
            var fetched = new TaskCompletionSource<bool>();
            this.Call("GetCountingNetworkDetails", new Action<bool>(ok => fetched.TrySetResult(ok)));

            Assert.True(fetched.Task.Wait(20000), "GetCountingNetworkDetails did not complete");
            Assert.True(fetched.Task.Result);
            // One counter server for each RoutedNetwork given to the router.
            Assert.Equal(2, ((List<ConnectionRouterCounterServer>)ManagerType.GetProperty("CounterServers").GetValue(this.manager)).Count);
            var network = (ConnectionRouterCountingNetwork)ManagerType.GetMethod("FindCountingNetwork").Invoke(this.manager, new object[] { "3051003" });
            Assert.Equal(new[] { "3051007" }, network.Nodes);
            // The tool server counts as not running until ConnectToDevice asks the router to start
            // it, which the StartRequests check below confirms happened exactly once.
            Assert.False(network.IsToolServerRunning);

            var connected = new TaskCompletionSource<object>();
            // The handler maps a failed connect to null, so the NotNull check covers both the flag
            // and the connection.
            this.Call("ConnectToDevice", "3051003", new Action<bool, object>((ok, c) => connected.TrySetResult(ok ? c : null)));

            Assert.True(connected.Task.Wait(25000), "ConnectToDevice did not complete");
            object connection = connected.Task.Result;
            Assert.NotNull(connection);
            Assert.Equal(new[] { "3051003" }, this.router.StartRequests);
            Assert.Equal("127.0.0.1:" + this.device.Port, Connections.Get<string>(connection, "RemoteAddress"));
            Assert.Equal(new byte[] { 3, 7 }, Connections.UnitAddresses(connection));
            UiThread.Run(() => Connections.Disconnect(connection));
        }

        [Fact]
        public void ConnectToASerialTheRouterDoesNotKnowFails()
        {
            var result = new TaskCompletionSource<Tuple<bool, object>>();
            this.Call("ConnectToDevice", "3059999", new Action<bool, object>((ok, c) => result.TrySetResult(Tuple.Create(ok, c))));

            Assert.True(result.Task.Wait(20000), "ConnectToDevice did not complete");
            Assert.False(result.Task.Result.Item1);
            Assert.Null(result.Task.Result.Item2);
            // An unknown serial must fail before the router is asked to start any tool server.
            Assert.Empty(this.router.StartRequests);
        }

        /// <summary>Calls the manager's public method on the user interface thread, the handler last.</summary>
        private void Call(string method, params object[] arguments)
        {
            MethodInfo info = ManagerType.GetMethod(method);
            ParameterInfo[] parameters = info.GetParameters();
            var handler = (Delegate)arguments[arguments.Length - 1];
            // Reflection does not convert between delegate types, so the test's Action is rebuilt
            // as the method's own handler type from the same target and method. This needs
            // matching signatures and overwrites the last element of the caller's array.
            arguments[arguments.Length - 1] = Delegate.CreateDelegate(parameters[parameters.Length - 1].ParameterType, handler.Target, handler.Method);
            // UiThread.Run waits only for the method to return; the callback arrives later on the
            // UI thread and is awaited by the caller.
            UiThread.Run(() => info.Invoke(this.manager, arguments));
        }
    }
}
