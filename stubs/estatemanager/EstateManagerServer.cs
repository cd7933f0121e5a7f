// Estate-manager stand-in: the V1 HTTP API that JaldeRix's EMAPIHelper calls (address book, devices of a group, orphaned devices, starting a unit's tool server), served on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EstateManagerStandIn
{
    /// <summary>A unit the server knows, and whether it is online.</summary>
    public sealed class Device
    {
        public long Serial { get; set; }

        public string FriendlySerial { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>The group it is in; 0 for none (an orphaned device).</summary>
        public int GroupId { get; set; }
    }

    /// <summary>
    /// Serves one address book (a root group with the given groups under it) and its devices to
    /// requests that carry the API key; other keys get 403 Forbidden. Starting a known unit's tool
    /// server answers with the tool server's address, e.g. a device stand-in.
    /// </summary>
    public sealed class EstateManagerServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey;
        private readonly string toolServerAddress;
        private readonly int toolServerPort;
        private Thread thread;

        public EstateManagerServer(string apiKey, string toolServerAddress, int toolServerPort)
        {
            this.apiKey = apiKey;
            this.toolServerAddress = toolServerAddress;
            this.toolServerPort = toolServerPort;
            this.Groups = new Dictionary<int, string>();
            this.Devices = new List<Device>();
        }

        /// <summary>The groups under the root, by id (ids other than 0).</summary>
        public Dictionary<int, string> Groups { get; private set; }

        public List<Device> Devices { get; private set; }

        /// <summary>The serials whose tool server was started, in order.</summary>
        public List<string> StartedToolServers { get; } = new List<string>();

        public int Port { get; private set; }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.listener.Prefixes.Add("http://127.0.0.1:" + this.Port + "/");
            this.listener.Start();
            this.thread = new Thread(this.Serve) { IsBackground = true };
            this.thread.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                string body = this.Answer(context.Request.Url, out status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(Uri url, out int status)
        {
            string path = url.AbsolutePath.TrimEnd('/');
            status = 200;
            if (path.Length == 0)
            {
                return "{}";
            }

            string key = url.Query.TrimStart('?').Split('&').Where(p => p.StartsWith("apikey=", StringComparison.OrdinalIgnoreCase)).Select(p => Uri.UnescapeDataString(p.Substring(7))).FirstOrDefault();
            if (key != this.apiKey)
            {
                status = 403;
                return "{}";
            }

            string[] parts = path.Split('/');
            string call = string.Join("/", parts.Skip(3).Take(2)).ToLowerInvariant();
            string argument = parts.Length > 5 ? Uri.UnescapeDataString(parts[5]) : null;
            lock (this.Devices)
            {
                switch (call)
                {
                    case "group/getaddressbook":
                        return "{\"Id\":-1,\"Name\":\"Estate\",\"Children\":[" + string.Join(",", this.Groups.Select(g => "{\"Id\":" + g.Key + ",\"Name\":\"" + g.Value + "\",\"Children\":[]}")) + "]}";
                    case "group/getdevicesingroup":
                        return DeviceList(this.Devices.Where(d => argument != null && d.GroupId == int.Parse(argument, CultureInfo.InvariantCulture)));
                    case "group/getorphaneddevices":
                        return DeviceList(this.Devices.Where(d => d.GroupId == 0));
                    case "tools/starttoolserver":
                        if (!this.Devices.Any(d => d.FriendlySerial == argument && d.IsConnected))
                        {
                            status = 404;
                            return "{}";
                        }

                        this.StartedToolServers.Add(argument);
                        return "{\"IPAddress\":\"" + this.toolServerAddress + "\",\"Port\":" + this.toolServerPort + "}";
                    default:
                        status = 404;
                        return "{}";
                }
            }
        }

        private static string DeviceList(IEnumerable<Device> devices)
        {
            return "[" + string.Join(",", devices.Select(d => string.Format(CultureInfo.InvariantCulture,
                "{{\"Serial\":{0},\"FriendlySerial\":\"{1}\",\"DeviceState\":0,\"IsVideoCapable\":false,\"IsConnected\":{2}}}",
                d.Serial, d.FriendlySerial, d.IsConnected ? "true" : "false"))) + "]";
        }
    }
}
