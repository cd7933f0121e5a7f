using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommsModel;
using CommsModel.Tests;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using UniversalModel;
using Xunit;

namespace UnitJobs.Tests
{
    /// <summary>Live streams: counts, targets and video frames, re-requested while on and stopping when off.</summary>
    public class LiveStreamTests : IClassFixture<UnitLink>
    {
        private const byte PeopleCounter = 0x30, Targets = 0x28, Video = 0x33;

        private readonly UnitLink link;

        public LiveStreamTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void StreamsSwitchedOnDeliverCountsAndTargetsUntilSwitchedOff()
        {
            StandInUnit unit = this.link.Unit(1);
            CommsObjectState state = this.link[1];
            List<uint> counts = this.link.Wait<List<uint>>(done =>
            {
                BlackfinEventHandler<CountDataCommsStruct> handler = null;
                // Declared null first so the lambda can remove itself. The first count event
                // unsubscribes before reporting, so done is called only once.
                handler = (sender, data) => { state.CoreVbf.PeopleCounterCommands.CurrentCountDataEvent -= handler; done(data.m_Data.Counts); };
                state.CoreVbf.PeopleCounterCommands.CurrentCountDataEvent += handler;
                state.CoreVbf.ToggleStream(Commands.PEOPLE_COUNTER, true);
                state.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, true);
            });
            Assert.Equal(unit.Counts, counts);
            Assert.True(UnitLink.Eventually(() => this.link.Run(() => state.Targets.Count) == unit.Targets.Count));
            // At least two requests of each kind show the streams are re-requested while on.
            Assert.True(UnitLink.Eventually(() => Requests(unit, PeopleCounter) >= 2 && Requests(unit, Targets) >= 2));

            this.link.Run(() => { state.CoreVbf.ToggleStream(Commands.PEOPLE_COUNTER, false); state.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, false); return true; });
            // The pause lets a request already under way finish before the count is taken; the
            // count must then stay the same for 1.5 s.
            Thread.Sleep(300);
            int stopped = Requests(unit, PeopleCounter);
            Thread.Sleep(1500);
            Assert.Equal(stopped, Requests(unit, PeopleCounter));
        }

        [Fact]
        public void LiveVideoSwitchedOnDeliversFramesUntilSwitchedOff()
        {
            StandInUnit unit = this.link.Unit(1);
            // The version and settings are read first, as the program does on connecting.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(this.link[1], new GetBuildVersionCommsTask(), new GetAllFlashCommsTask()).Result);
            VideoModel model = this.link.Run(() => new VideoModel(this.link[1], this.link[1], this.link.Comms));
            var frames = new List<VideoSessionFrame>();
            var statuses = new List<VideoModel.LiveVideoStatus>();
            this.link.Run(() =>
            {
                model.LiveVideoFrameHandler = (status, frame) => { statuses.Add(status); if (frame != null) frames.Add(frame); };
                model.LiveVideoStreamOn();
                return true;
            });
            Assert.True(UnitLink.Eventually(() => this.link.Run(() => frames.Count) >= 3));
            // Live frames carry session 0, and the third frame's index must be higher than the
            // first's.
            Assert.True(this.link.Run(() => frames.All(f => f.SessionID == 0 && f.Frame != null) && frames[2].Index > frames[0].Index));

            this.link.Run(() => { model.LiveVideoStreamOff(); return true; });
            // Off means streaming has stopped and the last status reported was Ignore.
            Assert.True(UnitLink.Eventually(() => this.link.Run(() => !model.LiveStreaming && statuses.Last() == VideoModel.LiveVideoStatus.Ignore)));
            int stopped = Requests(unit, Video);
            Thread.Sleep(1500);
            Assert.Equal(stopped, Requests(unit, Video));
        }

        private static int Requests(StandInUnit unit, byte command)
        {
            lock (unit.Sync)
            {
                int count;
                // TryGetValue leaves count at 0 for a command that was never requested.
                unit.StreamRequests.TryGetValue(command, out count);
                return count;
            }
        }
    }
}
