// Device stand-in: COLDFIRE command group - the IP board's network settings as "key: value" lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class StandInUnit
    {
        private static readonly string[] ReadOnlyNetKeys = { "Version", "Mac1st4", "Mac2nd4" };
        private static readonly string[] AddressNetKeys = { "IPaddr", "subnet", "gateway", "DNSSer1", "DNSSer2", "DNSSer3", "CIPaddr" };

        /// <summary>IP board settings in order (DNS servers as DNSSer1..3).</summary>
        public List<KeyValuePair<string, string>> NetConfig { get; private set; }

        public string NetSetting(string key)
        {
            return NetConfig.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
        }

        private void InitColdfire()
        {
            NetConfig = new List<KeyValuePair<string, string>>();
            string[][] lines =
            {
                new[] { "Version", "1.5.12" },
                new[] { "Mac1st4", (0x00502C10u).ToString() },
                new[] { "Mac2nd4", ((uint)(0x0100 + Address) << 16).ToString() },
                new[] { "IPaddr", "192.168.0." + (100 + Address) },
                new[] { "subnet", "255.255.255.0" },
                new[] { "gateway", "192.168.0.1" },
                new[] { "IPDHCP", "no" },
                new[] { "DNSSer1", "192.168.0.1" },
                new[] { "DNSSer2", "0.0.0.0" },
                new[] { "DNSSer3", "0.0.0.0" },
                new[] { "CIPaddr", "0.0.0.0" },
                new[] { "CHostName", "" },
                new[] { "CPort", "0" },
                new[] { "CTimeout", "30" },
                new[] { "CEnable", "0" },
                new[] { "Password", "installer" },
            };
            foreach (string[] line in lines)
            {
                NetConfig.Add(new KeyValuePair<string, string>(line[0], line[1]));
            }
        }

        private string NetConfigText()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in NetConfig)
            {
                if (pair.Key.StartsWith("DNSSer"))
                {
                    text.Append("DNSSer: " + pair.Key.Substring(6) + " - " + pair.Value + "\n");
                }
                else
                {
                    text.Append(pair.Key + ": " + pair.Value + "\n");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads "key: value" lines ("DNSSer: n - value" for DNS servers). Returns null when an
        /// address is not a dotted IPv4 address.
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseNetConfig(string text)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (string line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (key == "DNSSer")
                {
                    string[] parts = value.Split('-');
                    if (parts.Length != 2)
                    {
                        continue;
                    }
                    key = "DNSSer" + parts[0].Trim();
                    value = parts[1].Trim();
                }
                IPAddress address;
                if (AddressNetKeys.Contains(key) && (value.Split('.').Length != 4 || !IPAddress.TryParse(value, out address)))
                {
                    return null;
                }
                result.Add(new KeyValuePair<string, string>(key, value));
            }
            return result;
        }

        /// <summary>[4] -> [4, text]; [5, text] -> [5, status u16] (1 applied, 0 rejected).</summary>
        private void HandleColdfire(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            if (sub == 4)
            {
                Reply(link, f, Cmd.COLDFIRE, new PayloadWriter().U8(4).Text(NetConfigText()));
            }
            else if (sub == 5)
            {
                List<KeyValuePair<string, string>> changes = ParseNetConfig(Encoding.UTF8.GetString(r.Rest()));
                if (changes != null)
                {
                    foreach (KeyValuePair<string, string> change in changes.Where(c => !ReadOnlyNetKeys.Contains(c.Key)))
                    {
                        int index = NetConfig.FindIndex(p => p.Key == change.Key);
                        if (index >= 0)
                        {
                            NetConfig[index] = change;
                        }
                        else
                        {
                            NetConfig.Add(change);
                        }
                    }
                }
                Reply(link, f, Cmd.COLDFIRE, new PayloadWriter().U8(5).U16(changes != null ? 1 : 0));
            }
        }
    }
}
