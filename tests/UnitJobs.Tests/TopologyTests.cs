/*
 * Tests topology discovery and device listing over the UnitLink fixture, of which xUnit shares one
 * instance among the tests of each class. Each topology test runs GetTopologyCommsTask before
 * building the tree rooted at unit 1, then checks which units the tree holds.
 */
using System;
using CommsModel;
using CommsModel.Tests;
using DorlaTia.BlackfinCore;
using Xunit;

namespace UnitJobs.Tests
{
    /// <summary>Topology and device lists: the GetTopology task, the tree NetworkTopology builds from it, and the list devices command.</summary>
    public class TopologyTests : IClassFixture<UnitLink>
    {
        private readonly UnitLink link;

        public TopologyTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void TheTopologyOfEachUnitMakesOneTree()
        {
            // Both units must answer first, since the tree is built from the topology this task
            // gathers.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(new[] { this.link[1], this.link[2] }, new GetTopologyCommsTask()).Result);

            NetworkTopology.NetworkTopologyNode tree = this.link.Run(() => NetworkTopology.CreateTree(this.link.Comms, this.link[1]));

            Assert.Same(this.link[1], tree.CommsObject);
            Assert.Same(this.link[2], tree.Find(2).CommsObject);
        }

        [Fact]
        public void AUnitListsTheDevicesItKnows()
        {
            ListDevicesCommsStruct device = this.link.Wait<ListDevicesCommsStruct>(done =>
            {
                var args = new ListDevicesCommands.ListDevicesPacketEventArgs();
                // The handler is attached before the write so the reply cannot arrive unheard; it
                // ends the wait with the reply's devices.
                args.ReplyHandlerEvent += (result, replyArgs) => done(replyArgs.Devices);
                this.link[1].CoreVbf.ListDevicesCommands.WriteListDevicesAsync(2000, args);
            });

            // Unit 1 is expected to report unit 2, matching both its address and the random id the
            // fixture holds for it.
            Assert.Equal(2, device.address);
            Assert.Equal(this.link.Unit(2).RandomId, device.randomid);
        }
    }

    /// <summary>A unit that does not answer the topology request (its own link, so no earlier topology is kept).</summary>
    public class SilentUnitTopologyTests : IClassFixture<UnitLink>
    {
        private readonly UnitLink link;

        public SilentUnitTopologyTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void AUnitThatDoesNotAnswerIsLeftOutOfTheTree()
        {
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[1], new GetTopologyCommsTask { TimeOut = 1000 }).Result);
            // No result is checked here, since unit 2 is expected not to answer within the short
            // timeout.
            this.link.ExecuteSilenced(this.link[2], new GetTopologyCommsTask { TimeOut = UnitLink.ShortTimeOut });

            NetworkTopology.NetworkTopologyNode tree = this.link.Run(() => NetworkTopology.CreateTree(this.link.Comms, this.link[1]));

            Assert.Null(tree.Find(2));
        }
    }
}
