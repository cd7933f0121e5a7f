using System;
using EstateManagerStandIn;
using JaldeRix.EstateManager;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// The estate-manager server (the stand-in) as the connect screen's estate-manager type
    /// reaches it through EMAPIHelper.
    /// </summary>
    public sealed class EstateManagerTests : IDisposable
    {
        /// <summary>
        /// A 36-character key; the wrong key below has the same length, so only its content
        /// differs.
        /// </summary>
        private static readonly string ApiKey = new string('a', 36);
        private readonly EstateManagerServer server;

        public EstateManagerTests()
        {
            this.server = new EstateManagerServer(ApiKey, "127.0.0.1", 0);
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Dispose();
        }

        [Fact]
        public void AWrongApiKeyIsRefused()
        {
            var helper = new EMAPIHelper("127.0.0.1", this.server.Port, new string('b', 36));

            Exception refused = Assert.Throws<UnauthorizedAccessException>(() => helper.GetAddressBook());

            Assert.Equal("Forbidden: Invalid API Key", refused.Message);
        }
    }
}
