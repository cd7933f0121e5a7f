// Device stand-in: VIDEO command group - recordings on the SD card (sessions, schedules, status, capacity, delete, format) and frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    /// <summary>A recorded session: frames at one per second from StartTime.</summary>
    public sealed class StandInVideoSession
    {
        public byte Id { get; set; }
        public uint StartTime { get; set; }
        public uint Frames { get; set; }
        public short TimezoneMinutes { get; set; }
        public uint EndTime { get { return StartTime + Frames; } }
    }

    /// <summary>A recording schedule; type 1 records from StartTime until EndCondition (unit time).</summary>
    public sealed class StandInVideoSchedule
    {
        public byte Type { get; set; }
        public uint StartTime { get; set; }
        public uint EndCondition { get; set; }
        public short TimezoneMinutes { get; set; }
    }

    public sealed partial class StandInUnit
    {
        /// <summary>Frame flags: counts, targets and image (sent as sub-command 0x10 | flags).</summary>
        private const byte FrameFlags = 0x07;

        public List<StandInVideoSession> VideoSessions { get; private set; }
        public List<StandInVideoSchedule> VideoSchedules { get; private set; }

        public uint StorageCapacityKB { get; set; }
        public ushort MaxSessions { get; set; }

        /// <summary>Recording now: a type 1 schedule covers the unit time.</summary>
        public bool Recording
        {
            get
            {
                uint now = UnitTime;
                return VideoSchedules.Any(s => s.Type == 1 && s.StartTime <= now && now < s.EndCondition);
            }
        }

        private void InitVideo()
        {
            StorageCapacityKB = 3800000;
            MaxSessions = 32;
            VideoSchedules = new List<StandInVideoSchedule>();
            VideoSessions = new List<StandInVideoSession>
            {
                new StandInVideoSession { Id = 1, StartTime = UnitTime - 86400, Frames = 40 },
                new StandInVideoSession { Id = 2, StartTime = UnitTime - 43200, Frames = 25 },
            };
        }

        /// <summary>Schedules that have ended become sessions (at most 120 frames each).</summary>
        private void CatchUpRecordings()
        {
            uint now = UnitTime;
            foreach (StandInVideoSchedule done in VideoSchedules.Where(s => s.Type == 1 && s.EndCondition <= now).ToList())
            {
                VideoSchedules.Remove(done);
                if (VideoSessions.Count < MaxSessions && done.EndCondition > done.StartTime)
                {
                    byte id = (byte)(VideoSessions.Count > 0 ? VideoSessions.Max(s => s.Id) + 1 : 1);
                    VideoSessions.Add(new StandInVideoSession
                    {
                        Id = id, StartTime = done.StartTime, Frames = Math.Min(done.EndCondition - done.StartTime, 120u), TimezoneMinutes = done.TimezoneMinutes,
                    });
                }
            }
        }

        /// <summary>
        /// A frame as stored: [flags, time u32, count n, counts u32..., target n i16, (status, id,
        /// x, y)..., image length u16, width u16, height u16, quality, image data].
        /// </summary>
        private byte[] FrameRecord(uint time, uint seed, IList<uint> counts, IList<StandInTarget> targets)
        {
            var record = new PayloadWriter().U8(0x10 | FrameFlags).U32(time).U8(counts.Count);
            foreach (uint count in counts)
            {
                record.U32(count);
            }
            record.U16(targets.Count);
            foreach (StandInTarget target in targets)
            {
                record.U8(target.Status).U16(target.Id).U16(target.X).U16(target.Y);
            }
            byte[] image = Enumerable.Range(0, 48).Select(i => (byte)((i * 13 + seed * 7) & 0xFF)).ToArray();
            record.U16(image.Length + 5).U16(320).U16(240).U8(50).Bytes(image);
            return record.ToArray();
        }

        private byte[] SessionFrame(StandInVideoSession session, uint index)
        {
            var counts = new uint[] { index / 4, index / 5, index / 9, index / 11 };
            var targets = new List<StandInTarget> { new StandInTarget { Status = 1, Id = (ushort)(index / 10 + 1), X = (short)(index * 10 - 150), Y = 20 } };
            return FrameRecord(session.StartTime + index, index, counts, targets);
        }

        /// <summary>The session's data file (VDF): its frames one after another.</summary>
        public byte[] SessionData(StandInVideoSession session)
        {
            var data = new List<byte>();
            for (uint i = 0; i < session.Frames; i++)
            {
                data.AddRange(SessionFrame(session, i));
            }
            return data.ToArray();
        }

        /// <summary>The session's index table (VDT): the offset of each frame in the data file.</summary>
        public byte[] SessionIndexTable(StandInVideoSession session)
        {
            var table = new PayloadWriter();
            uint offset = 0;
            for (uint i = 0; i < session.Frames; i++)
            {
                table.U32(offset);
                offset += (uint)SessionFrame(session, i).Length;
            }
            return table.ToArray();
        }

        /// <summary>A frame packet: sub-command 0x10 | flags, [session, index u24, rest of the record].</summary>
        private PayloadWriter FramePacket(byte session, uint index, byte[] record)
        {
            return new PayloadWriter().U8(record[0]).U8(session).U24BE(index).Bytes(record.Skip(1));
        }

        /// <summary>
        /// 0 sessions, 2 delete [id] (ack 3), 4 status, 5 format, 16 frames [session, indexes
        /// u32...], 32 get schedules, 33 set schedules, 48 capacity.
        /// </summary>
        private void HandleVideo(Link link, Frame f, PayloadReader r)
        {
            CatchUpRecordings();
            byte sub = r.U8();
            switch (sub)
            {
                case 0:
                    uint usedKB = (uint)(VideoSessions.Sum(s => (long)SessionData(s).Length) / 1024);
                    var sessions = new PayloadWriter().U8(1).U32(StorageCapacityKB).U32(StorageCapacityKB - usedKB);
                    foreach (StandInVideoSession s in VideoSessions)
                    {
                        sessions.U8(s.Id).U32(s.StartTime).U32(s.EndTime).U32(s.Frames).U32((uint)SessionData(s).Length).U16(s.TimezoneMinutes);
                    }
                    Reply(link, f, Cmd.VIDEO, sessions);
                    break;
                case 2:
                    byte id = r.U8();
                    int removed = VideoSessions.RemoveAll(s => s.Id == id);
                    Reply(link, f, Cmd.VIDEO, new PayloadWriter().U8(3).U8(removed > 0 ? 1 : 0));
                    break;
                case 4:
                    var status = new PayloadWriter().U8(4).U8(Recording ? 1 : 0).U8(VideoSessions.Count);
                    if (Recording)
                    {
                        status.U8((int)Math.Min(255, (StorageCapacityKB == 0 ? 0 : 255L * VideoSessions.Count / MaxSessions)));
                    }
                    Reply(link, f, Cmd.VIDEO, status);
                    break;
                case 5:
                    VideoSessions.Clear();
                    Reply(link, f, Cmd.VIDEO, new PayloadWriter().U8(5).U8(1));
                    break;
                case 16:
                    byte sessionId = r.U8();
                    StandInVideoSession session = VideoSessions.FirstOrDefault(s => s.Id == sessionId);
                    while (r.Remaining >= 4)
                    {
                        uint index = r.U32();
                        if (session != null && index < session.Frames)
                        {
                            Reply(link, f, Cmd.VIDEO, FramePacket(sessionId, index, SessionFrame(session, index)));
                        }
                    }
                    break;
                case 32:
                    Reply(link, f, Cmd.VIDEO, SchedulesReply());
                    break;
                case 33:
                    var schedules = new List<StandInVideoSchedule>();
                    while (r.Remaining >= 11)
                    {
                        schedules.Add(new StandInVideoSchedule { Type = r.U8(), StartTime = r.U32(), EndCondition = r.U32(), TimezoneMinutes = (short)r.U16() });
                    }
                    VideoSchedules = schedules;
                    Reply(link, f, Cmd.VIDEO, SchedulesReply());
                    break;
                case 48:
                    Reply(link, f, Cmd.VIDEO, new PayloadWriter().U8(48).U16(MaxSessions).U16(Math.Max(0, MaxSessions - VideoSessions.Count)));
                    break;
            }
        }

        private PayloadWriter SchedulesReply()
        {
            var reply = new PayloadWriter().U8(33);
            foreach (StandInVideoSchedule s in VideoSchedules.OrderBy(s => s.StartTime))
            {
                reply.U8(s.Type).U32(s.StartTime).U32(s.EndCondition).U16(s.TimezoneMinutes);
            }
            return reply;
        }
    }
}
