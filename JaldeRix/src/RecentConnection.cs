/*
 * Holds one remembered connection: its address, port, API key, kind and last-use time. The
 * constructor stamps LastAccessed with the current UTC time, so a new entry sorts as the newest.
 */
using System;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Principal;
namespace JaldeRix
{
    public class RecentConnection
    {
        public RecentConnection()
        {
            this.LastAccessed = DateTime.UtcNow;
        }

        public string Address { get; set; }

        public string Port { get; set; }

        public string APIKey { get; set; }

        public ConnectionType Type { get; set; }

        public DateTime LastAccessed { get; set; }

        public enum ConnectionType
        {
            IP,

            Serial,

            EstateManager
        }
    }
}
