// Device stand-in: STREAM_REQUEST and PEOPLE_COUNTER groups - live counts, targets, diagnostic table and live video frames on request.
using System.Collections.Generic;

namespace DeviceStandIn
{
    /// <summary>A tracked person: status, id and position (cm).</summary>
    public sealed class StandInTarget
    {
        public byte Status { get; set; }
        public ushort Id { get; set; }
        public short X { get; set; }
        public short Y { get; set; }
    }

    public sealed partial class StandInUnit
    {
        private uint liveFrameIndex;

        /// <summary>Live counts: line 1 in, line 1 out, line 2 in, line 2 out.</summary>
        public uint[] Counts { get; private set; }

        /// <summary>People the unit tracks now.</summary>
        public List<StandInTarget> Targets { get; private set; }

        /// <summary>Stream requests answered, by streamed command.</summary>
        public Dictionary<byte, int> StreamRequests { get; private set; }

        private void InitLive()
        {
            Counts = new uint[] { 12, 9, 4, 3 };
            Targets = new List<StandInTarget>
            {
                new StandInTarget { Status = 1, Id = 17, X = -40, Y = 35 },
                new StandInTarget { Status = 1, Id = 18, X = 60, Y = -20 },
            };
            StreamRequests = new Dictionary<byte, int>();
        }

        /// <summary>
        /// [period i16, timeout u16, sub-command, trigger, (command &lt;&lt; 2) | priority, mode]:
        /// acknowledged, then the streamed data goes out once (video: a live frame, then [16]); the PC re-requests while a stream is on.
        /// </summary>
        private void HandleStreamRequest(Link link, Frame f, PayloadReader r)
        {
            r.U16();
            r.U16();
            byte sub = r.U8();
            r.U8();
            byte command = (byte)(r.U8() >> 2);
            r.U8();
            Reply(link, f, Cmd.STREAM_REQUEST, new PayloadWriter().U8(0));

            PayloadWriter data = null;
            if (command == Cmd.PEOPLE_COUNTER && sub == 0)
            {
                data = CountsPayload();
            }
            else if (command == Cmd.RETRACKER_TGT && sub == 1)
            {
                data = new PayloadWriter().U8(1).U16(Targets.Count);
                foreach (StandInTarget target in Targets)
                {
                    data.U8(target.Status).U16(target.Id).U16(target.X).U16(target.Y);
                }
            }
            else if (command == Cmd.DIAGNOSTICS && sub == 0x23)
            {
                data = DiagnosticTableStream();
            }
            else if (command == Cmd.VIDEO && sub == 16)
            {
                data = FramePacket(0, liveFrameIndex++ & 0xFFFFFF, FrameRecord(UnitTime, liveFrameIndex, Counts, Targets));
            }
            if (data != null)
            {
                int requests;
                StreamRequests.TryGetValue(command, out requests);
                StreamRequests[command] = requests + 1;
                Reply(link, f, command, data);
                if (command == Cmd.VIDEO)
                {
                    // After the live frame (0x10 | flags), the [16] the single-shot request waits for.
                    Reply(link, f, Cmd.VIDEO, new PayloadWriter().U8(16));
                }
            }
        }

        private PayloadWriter CountsPayload()
        {
            var data = new PayloadWriter().U8(0);
            foreach (uint count in Counts)
            {
                data.U32(count);
            }
            return data;
        }

        /// <summary>[0] -> counts; [1] resets the live counts -> [1].</summary>
        private void HandlePeopleCounter(Link link, Frame f, PayloadReader r)
        {
            byte sub = r.U8();
            if (sub == 0)
            {
                Reply(link, f, Cmd.PEOPLE_COUNTER, CountsPayload());
            }
            else if (sub == 1)
            {
                CatchUpCountLog();
                for (int i = 0; i < Counts.Length; i++)
                {
                    Counts[i] = 0;
                    loggedCounts[i] = 0;
                }
                Reply(link, f, Cmd.PEOPLE_COUNTER, new PayloadWriter().U8(1));
            }
        }
    }
}
