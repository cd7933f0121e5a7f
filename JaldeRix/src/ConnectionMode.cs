/*
 * Holds a fixed set of named connection modes that the static constructor creates once and adds to
 * a shared set. IP and serial take their names from resources, and the routed mode uses a literal
 * name. Equals and GetHashCode are not overridden, so the set and any comparisons go by reference,
 * not by Name.
 */
using System.Collections.Generic;

namespace JaldeRix
{
    public class ConnectionMode
    {
        static ConnectionMode()
        {
            // Each backing field is assigned before its property is read for Add, so the set never
            // receives a null entry.
            AvailableConnectionModes = new HashSet<ConnectionMode>();
            ip = new ConnectionMode(Resource.CONNECTIONMODE_IP);
            AvailableConnectionModes.Add(IP);
            serial = new ConnectionMode(Resource.CONNECTIONMODE_SERIAL);
            AvailableConnectionModes.Add(SERIAL);
            routed = new ConnectionMode("Estate Manager");
            AvailableConnectionModes.Add(ROUTED);
        }

        private static ConnectionMode ip;
        private static ConnectionMode serial;
        private static ConnectionMode routed;

        public static HashSet<ConnectionMode> AvailableConnectionModes { get; private set; }

        /// <summary>
        /// Modes built with this public constructor are not added to AvailableConnectionModes.
        /// </summary>
        public ConnectionMode(string name)
        {
            Name = name;
        }

        public static ConnectionMode IP
        {
            get { return ip; }
        }
        public static ConnectionMode SERIAL
        {
            get { return serial; }
        }
        public static ConnectionMode ROUTED
        {
            get { return routed; }
        }

        public string Name { get; set; }

        /// <summary>
        /// The name doubles as the display text that ConnectionType shows in its combo box item.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
