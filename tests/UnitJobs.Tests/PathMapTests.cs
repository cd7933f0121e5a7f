/*
 * Checks PathMapModel against two units reached through a shared UnitLink, plus PathMapFunctions'
 * region labelling on a plain array. Each model test first runs any needed unit task, builds the
 * model on the link's user interface thread, then waits for a callback through link.Wait. Because
 * the fixture's network and units outlive each test, any test that changes ReplyDelayMs or Silent
 * restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using CommsModel;
using CommsModel.Tests;
using DeviceStandIn;
using Pritara.ApiExtensions;
using Xunit;

namespace UnitJobs.Tests
{
    /// <summary>Path maps: Pritara.ApiExtensions' PathMapModel (the GetWorldInfo task is run by every network validation).</summary>
    public class PathMapTests : IClassFixture<UnitLink>
    {
        private readonly UnitLink link;

        public PathMapTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void PollingDeliversTheCombinedMapWithItsOutlinesAndAResetClearsTheMaps()
        {
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(new[] { this.link[1], this.link[2] }, new GetBuildVersionCommsTask()).Result);
            PathMapModel model = this.link.Run(() => new PathMapModel(this.link[1].CoreVbf, new[] { this.link[1].CoreVbf, this.link[2].CoreVbf }));

            // Handler and polling are set in one job on the user interface thread, so the handler
            // is attached before any poll can deliver.
            Tuple<byte[], Tuple<short, short>, List<List<Point>>> map = this.link.Wait<Tuple<byte[], Tuple<short, short>, List<List<Point>>>>(done =>
            {
                // Turning polling off in the handler stops deliveries after the first, so done is
                // called once.
                model.GotPathmapDataSetHandler += (origin, bitmap, size, outlines) => { model.PollingEnabled = false; done(Tuple.Create(bitmap, size, outlines)); };
                model.PollingEnabled = true;
                model.PollingInterval = TimeSpan.FromMilliseconds(50);
            });

            // Four bytes per cell: a size of 10 by 20 must come with 800 bytes.
            Assert.Equal(map.Item2.Item1 * map.Item2.Item2 * 4, map.Item1.Length);
            Assert.Contains(map.Item1, b => b != 0);
            Assert.NotEmpty(map.Item3);

            Assert.True(this.link.Wait<bool>(done => model.ResetPathMaps(done)));
            Assert.All(this.link.Network.Units, unit => Assert.All(unit.PathMap, cell => Assert.Equal(0, cell)));
        }

        [Fact]
        public void PollingTurnedOffWhileAMapIsOnItsWayDeliversMapsWhenTurnedOnAgain()
        {
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(new[] { this.link[1], this.link[2] }, new GetBuildVersionCommsTask()).Result);
            PathMapModel model = this.link.Run(() => new PathMapModel(this.link[1].CoreVbf, new[] { this.link[1].CoreVbf, this.link[2].CoreVbf }));
            // With 500 ms replies, a poll sent in the first 250 ms is still unanswered when
            // polling is switched off.
            this.link.Network.ReplyDelayMs = 500;
            try
            {
                this.link.Run(() => { model.PollingEnabled = true; model.PollingInterval = TimeSpan.FromMilliseconds(50); });
                Thread.Sleep(250);
                this.link.Run(() => model.PollingEnabled = false);
                Thread.Sleep(2000);
            }
            finally
            {
                this.link.Network.ReplyDelayMs = 5;
            }

            // The interval stays at the 50 ms set earlier, so a map must arrive within 10 s once
            // polling resumes.
            byte[] bitmap = this.link.Wait<byte[]>(done =>
            {
                model.GotPathmapDataSetHandler += (origin, map, size, outlines) => { model.PollingEnabled = false; done(map); };
                model.PollingEnabled = true;
            }, 10000);

            Assert.Contains(bitmap, b => b != 0);
        }

        [Fact]
        public void EachOfManySeparateRegionsKeepsALabelOfItsOwn()
        {
            // 144 set pixels, none touching another, are 144 regions.
            var map = new byte[24 * 24];
            // Even cells in even rows get 255: 12 rows by 12 columns give 144 pixels, each with
            // empty cells on all four sides and corners.
            for (int cell = 0; cell < map.Length; cell += 2)
            {
                map[cell] = (byte) ((cell / 24) % 2 == 0 ? 255 : 0);
            }

            PathMapFunctions.RegionLabelling(map, 24, 24, PathMapFunctions.Connect4);

            Assert.Equal(144, map.Count(b => b != 0));
            // Equal counts mean no two regions share a label.
            Assert.Equal(144, map.Where(b => b != 0).Distinct().Count());
        }

        [Fact]
        public void AResetTheMasterDoesNotAnswerFails()
        {
            PathMapModel model = this.link.Run(() => new PathMapModel(this.link[2].CoreVbf, new[] { this.link[2].CoreVbf }));
            StandInUnit unit = this.link.Unit(2);
            unit.Silent = true;
            try
            {
                // The master stays silent, so the reset must report false rather than time out the
                // wait.
                Assert.False(this.link.Wait<bool>(done => model.ResetPathMaps(done), 20000));
            }
            finally
            {
                unit.Silent = false;
            }
        }
    }
}
