using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions; // to get the Regex class

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Class to manage string/variable pairs that are transmitted to/from the Coldfire between system restarts.
    /// </summary>
    class ColdfireData : INotifyPropertyChanged
    {
        private bool setPassed = false;
        private bool getPassed = false;
        private List<KeyValuePair<string, string>> settings = new List<KeyValuePair<string, string>>();
        public ColdfireData()
        {
        }
        /// <summary>
        /// Copies only the pairs, into a separate list. The pass flags and event handlers are not
        /// copied.
        /// </summary>
        public ColdfireData(ColdfireData copyFrom)
        {
            this.settings.AddRange(copyFrom.settings);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// This is called when the data in the data structure has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool GetPassed
        {
            get { return this.getPassed; }
            set
            {
                this.getPassed = value;
                NotifyPropertyChanged("GetPassed");
            }
        }

        public bool SetPassed
        {
            get { return this.setPassed; }
            set
            {
                this.setPassed = value;
                NotifyPropertyChanged("SetPassed");
            }
        }

        /// <summary>
        /// IP Address 
        /// </summary>
        public String IPAddress
        {
            get
            {
                return this.GetSetting("IPaddr");
            }
            set
            {
                this.SetSetting("IPaddr", value);
                NotifyPropertyChanged("IPAddress");
            }
        }

        /// <summary>
        /// SubnetMask to use for IP communication 
        /// </summary>
        public String SubnetMask
        {
            get
            {
                return this.GetSetting("subnet");
            }
            set
            {
                this.SetSetting("subnet", value);
                NotifyPropertyChanged("SubnetMask");
            }
        }

        /// <summary>
        /// Gateway to use for IP communication 
        /// </summary>
        public String Gateway
        {
            get
            {
                return this.GetSetting("gateway");
            }
            set
            {
                this.SetSetting("gateway", value);
                NotifyPropertyChanged("Gateway");
            }
        }

        /// <summary>
        /// If set to true, the Coldfire sets the IP address for the device from a DHCP server at startup. 
        /// </summary>
        public bool? DHCP
        {
            get
            {
                String s = this.GetSetting("IPDHCP");

                if (s == null) return null;

                // The comparison ignores case: "yes" or "true" gives true, and any other stored
                // text gives false. A missing key gives null.
                if (s.ToLower() == "yes" || s.ToLower() == "true") return true;
                
                return false;
            }
            set
            {
                // Precondition: value must not be null, or Value throws InvalidOperationException.
                // The value is always written back as "yes" or "no".
                if (value.Value)
                    this.SetSetting("IPDHCP", "yes"); 
                else this.SetSetting("IPDHCP", "no"); 
                NotifyPropertyChanged("DHCP");
            }
        }

        /// <summary>
        /// Primary DNS to use for IP communications 
        /// </summary>
        public String DNS1
        {
            get
            {
                return this.GetSetting("DNSSer1");
            }
            set
            {
                this.SetSetting("DNSSer1", value);
                NotifyPropertyChanged("DNS1");
            }
        }

        /// <summary>
        /// Secondary DNS to use for IP communications 
        /// </summary>
        public String DNS2
        {
            get
            {
                return this.GetSetting("DNSSer2");
            }
            set
            {
                this.SetSetting("DNSSer2", value);
                NotifyPropertyChanged("DNS2");
            }
        }

        /// <summary>
        /// Tertiary DNS to use for IP communications.
        /// </summary>
        public String DNS3
        {
            get
            {
                return this.GetSetting("DNSSer3");
            }
            set
            {
                this.SetSetting("DNSSer3", value);
                NotifyPropertyChanged("DNS3");
            }
        }

        /// <summary>
        /// IP address of the device that the coldfire connects to after startup.
        /// </summary>
        public String CIPAddress
        {
            get
            {
                return this.GetSetting("CIPaddr");
            }
            set
            {
                this.SetSetting("CIPaddr", value);
                NotifyPropertyChanged("CIPAddress");
            }
        }

        /// <summary>
        /// Hostname of the device that the Coldfire attempts to connect to.
        /// </summary>
        public String CHostname
        {
            get
            {
                return this.GetSetting("CHostName");
            }
            set
            {
                this.SetSetting("CHostName", value);
                NotifyPropertyChanged("CHostname");
            }
        }

        /// <summary>
        /// Port to connect to that the "client" is listening on. 
        /// </summary>
        public UInt16? CPort
        {
            get
            {
                String s = this.GetSetting("CPort");

                if (s == null) return null;

                // Throws FormatException for text that is not a number, and OverflowException for
                // values outside 0..65535.
                return Convert.ToUInt16(s);
            }
            set
            {
                this.SetSetting("CPort", Convert.ToString(value));
                NotifyPropertyChanged("CPort");
            }
        }

        /// <summary>
        /// Time to wait between retries of the connection to the "client."
        /// </summary>
        public UInt32? CTimeout
        {
            get
            {
                String s = this.GetSetting("CTimeout");

                if (s == null) return null;

                return Convert.ToUInt32(s);
            }
            set
            {
                this.SetSetting("CTimeout", Convert.ToString(value));
                NotifyPropertyChanged("CEnable");
            }
        }

        /// <summary>
        /// This is a bool which enables a connection to the "Client" defined in CHostName
        /// </summary>
        public Boolean? CEnable
        {
            get
            {
                String s = this.GetSetting("CEnable");

                if (s == null) return null;

                // The value is stored as a number: "0" is false and any other unsigned number is
                // true. Text such as "yes" throws FormatException.
                return Convert.ToBoolean(Convert.ToUInt32(s));
            }
            set
            {
                // Written as "1" or "0". A null value converts to 0 and is stored as "0".
                this.SetSetting("CEnable", Convert.ToString(Convert.ToInt32(value)));
                NotifyPropertyChanged("CEnable");
            }
        }

        /// <summary>
        /// This password is required only for restricted models.  If the password is incorrect we can read and write
        /// settings but could not change the baseval parameters.
        /// </summary>
        public String Password
        {
            get
            {
                return this.GetSetting("Password");
            }
            set
            {
                this.SetSetting("Password", value);
                NotifyPropertyChanged("Password");
            }
        }

        public String Version
        {
            get
            {
                return this.GetSetting("Version");
            }
        }

        public String MacAddress
        {
            get
            {
                // Both halves are stored as decimal text of a 32-bit value. The address is built
                // from all four bytes of the first half and the top two bytes of the second.
                string mac1st4Text = this.GetSetting("Mac1st4");
                string mac2nd4Text = this.GetSetting("Mac2nd4");

                if (mac1st4Text != null && mac2nd4Text != null)
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] mac1st4 = null;
                    byte[] mac2nd4 = null;

                    List<byte> macBytes = new List<byte>();

                    // BitConverter gives bytes in the machine's order, which is little-endian on
                    // x86, so the indexes are read from 3 down to 0. Example: 16909060
                    // (0x01020304) and 84279296 (0x05060000) give "01-02-03-04-05-06".
                    mac1st4 = BitConverter.GetBytes((uint)Convert.ToInt64(mac1st4Text));
                    mac2nd4 = BitConverter.GetBytes((uint)Convert.ToInt64(mac2nd4Text));
                    macBytes.Add(mac1st4[3]);
                    macBytes.Add(mac1st4[2]);
                    macBytes.Add(mac1st4[1]);
                    macBytes.Add(mac1st4[0]);
                    macBytes.Add(mac2nd4[3]);
                    macBytes.Add(mac2nd4[2]);

                    return BitConverter.ToString(macBytes.ToArray());

                }
                // Null unless both halves are present.
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Clears the list of key pairs.
        /// </summary>
        public void Reset()
        {
            this.settings.Clear();
        }

        /// <summary>
        /// Sets the internal structure to accept the Key/value pairs in the string.  We expect the data to be in 
        /// a format mirroring the HTML request file used to configure devices.  &lt;string&gt; : &lt;value&gt;
        /// </summary>
        /// <param name="dataIn">Bytes containing key/value pairs, one per line.</param>
        public void SetData(byte[] dataIn )
        {
            UTF8Encoding encoding = new UTF8Encoding();
            // Clearing first means any key that is missing from the new text no longer survives
            // from the previous data.
            this.Reset();

            // Splitting only on "\n" leaves a "\r" at the end of CRLF lines. The Trim calls below
            // remove it.
            String[] lines = Regex.Split(encoding.GetString(dataIn, 0, dataIn.Length), "\n");

            foreach (String line in lines)
            {
                // Parse the response into distinct string/value pairs.
                String[] delimValuePair = Regex.Split(line, ":");

                // Lines without a colon, blank lines, and lines with more than one colon are
                // skipped, so a value that contains ':' is dropped.
                if (delimValuePair.Length == 2)
                {
                    // This string has an odd format, so it must be handled differently.
                    if ("DNSSer" == delimValuePair[0].Trim())
                    {
                        // This will split this string into the actual key.
                        String[] key = Regex.Split(delimValuePair[1], "-");
                        if (key.Length == 2)
                        {
                            this.SetSetting("DNSSer" + key[0].Trim(), key[1].Trim());
                        }
                    }
                    else
                    {
                        // A repeated key replaces the earlier value, so the last occurrence wins.
                        this.SetSetting(delimValuePair[0].Trim(), delimValuePair[1].Trim());
                    }
                }
            }
            // A null property name tells WPF bindings that all properties changed, so every typed
            // property is re-read.
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Returns a byte array containing all of the current key/value pairs in the ColdfireData structure.
        /// This data is compatible with the data in the HTML request file.
        /// </summary>
        /// <returns></returns>
        public byte[] GetData()
        {
            Encoding encoding = new UTF8Encoding();
            String sOut = String.Empty;

            // Keys come out in the order they were first added, so the text keeps the order of the
            // last SetData input.
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                if (pair.Key == "DNSSer1" || pair.Key == "DNSSer2" || pair.Key == "DNSSer3")
                {
                    // The inverse of the DNSSer parsing in SetData. The last character of the key
                    // is the server number.
                    sOut = sOut + "DNSSer: " + pair.Key.Substring(pair.Key.Length - 1) + " - " + pair.Value + "\n";
                }
                else
                {
                    sOut = sOut + pair.Key + ": " + pair.Value + "\n";
                }
            }

            return encoding.GetBytes(sOut);
        }
        #region Private functions

        /// <summary>
        /// Keeps one entry per key. An existing entry is replaced in place, so it keeps its
        /// position in the output order.
        /// </summary>
        private void SetSetting(string key, string value)
        {
            int? settingIndex = this.FindSetting(key);
            if (settingIndex != null)
            {
                // The setting already exists, modify it.
                this.settings[(int)settingIndex] = new KeyValuePair<string, string>(key, value);
            }
            else
            {
                this.settings.Add(new KeyValuePair<string, string>(key, value));
            }
            return;
        }

        private int? FindSetting(string key)
        {
            int i = 0;
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                // The comparison is exact and case-sensitive, and the search scans in order, so
                // each lookup takes time proportional to the number of settings.
                if (pair.Key.Equals(key))
                {
                    return i;
                }
                else i++;
            }
            return null;
        }

        private string GetSetting(string key)
        {
            int? settingIndex = this.FindSetting(key);
            if (settingIndex != null)
            {
                // Returns null when the key is missing. Typed getters depend on this to return
                // null instead of a default value.
                return this.settings[(int)settingIndex].Value;
            }
            return null;
        }

        /// <summary>
        /// Called to send notifications when a GUI visible property in this class this changed.
        /// </summary>
        /// <param name="info">Name of the member variable that changed.</param>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
