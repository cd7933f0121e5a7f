using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// The connect screen's history: the IP entries it lists and the estate-manager servers.
    /// Save and Load write and read the shared file through these stream overloads; the file's
    /// first save also sets Windows access rights on its folder, which Mono does not support.
    /// </summary>
    public sealed class RecentConnectionCacheTests
    {
        [Fact]
        public void KeepsIpEntriesAndEstateManagerServersAcrossSaveAndLoad()
        {
            var accessed = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var cache = new RecentConnectionCache
            {
                new RecentConnection { Type = RecentConnection.ConnectionType.IP, Address = "127.0.0.1", Port = "4505", APIKey = string.Empty, LastAccessed = accessed },
                new RecentConnection { Type = RecentConnection.ConnectionType.EstateManager, Address = "em.example", Port = "8080", APIKey = new string('k', 36), LastAccessed = accessed },
            };
            var file = new MemoryStream();
            cache.Save(file);

            RecentConnectionCache loaded = RecentConnectionCache.Load(new MemoryStream(file.ToArray()));

            RecentConnection ip = loaded.Single(c => c.Type == RecentConnection.ConnectionType.IP);
            Assert.Equal(new[] { "127.0.0.1", "4505" }, new[] { ip.Address, ip.Port });
            Assert.Equal(accessed, ip.LastAccessed.ToUniversalTime());
            RecentConnection server = loaded.Single(c => c.Type == RecentConnection.ConnectionType.EstateManager);
            Assert.Equal(new[] { "em.example", "8080", new string('k', 36) }, new[] { server.Address, server.Port, server.APIKey });
        }
    }
}
