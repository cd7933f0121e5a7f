/*
 * Builds and parses the video command packets sent through an IPacketTransmitter. Each Write
 * method starts a packet with the video command and a subcommand byte, adds any payload, writes
 * the footer and sends it. It also passes the subcommand the reply should carry and the args
 * object that will receive it. ReadVideo dispatches incoming replies by subcommand to readers that
 * fill the matching args type and complete it. Frame packets with subcommands 17 to 31 become
 * VideoSessionFrame events. VideoSessionFramePacketEventArgs listens to those events and completes
 * once every requested frame has arrived.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorlaTia.Base;

namespace DorlaTia.BlackfinCore
{
    internal sealed class VideoCommands
    {
        private const byte VideoCommand = (byte)Commands.VIDEO;

        /// <summary>
        /// Sessions and schedules use separate request and reply subcommands. Status, capacity and
        /// format use one subcommand in both directions, and delete has its own acknowledgement
        /// subcommand.
        /// </summary>
        private const byte GetSessionsSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_DIR;
        private const byte SessionsSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_DIR;
        private const byte DeleteSessionSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_DELETE_SESSION;
        private const byte DeleteSessionAckSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_SESSION_DELETED;
        private const byte StatusSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_STATUS;
        private const byte FormatSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_DIR_FORMAT;
        private const byte StreamFramesSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_FRAMES;
        /// <summary>
        /// Reply subcommand passed with a frame request; the frame args' IsPacket override accepts
        /// any subcommand from 17 to 31 rather than this value.
        /// </summary>
        private const byte StreamFramesReplySubCommand = 0;
        /// <summary>
        /// Subcommands 17 through 31 inclusive carry frame data, and ReadFrame keeps the subcommand
        /// as the first byte of the rebuilt frame.
        /// </summary>
        private const byte FirstSessionFrameSubCommand = 17;
        private const byte LastSessionFrameSubCommand = 31;
        private const byte GetSchedulesSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_REQUEST_SCHEDULE;
        private const byte SchedulesSubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_SCHEDULE;
        private const byte CapacitySubCommand = (byte)VideoSubCommands.BF_PKT_VIDEO_CAPACITY;

        /// <summary>
        /// Builds headers and sends packets, and is also passed as the sender of both frame events.
        /// </summary>
        private readonly IPacketTransmitter m_packetTransmitter;

        internal VideoCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        #region event handling

        /// <summary>
        /// ReadFrame raises LiveFrameEvent for frames with session id 0 and SessionFrameEvent for
        /// every other session id.
        /// </summary>
        internal event BlackfinEventHandler<VideoSessionFrame> LiveFrameEvent;
        internal event BlackfinEventHandler<VideoSessionFrame> SessionFrameEvent;

        #endregion

        #region write packets

        /// <summary>
        /// Writes a standard normal-priority header for the video command, then the subcommand
        /// byte. Callers append payload after this and must finish with CloseAndSendPacket so the
        /// footer gets written.
        /// </summary>
        private Packet CreateVideoPacket(byte subCommand)
        {
            Packet packet = new Packet();
            PacketHeader header = m_packetTransmitter.CreateStandardHeader(VideoCommand, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);
            packet.WriteByte(subCommand);
            return packet;
        }

        /// <summary>
        /// The footer is written here, so no payload may be added after this call. The subcommand
        /// passed is the one the reply is expected to carry, which can differ from the one written:
        /// a sessions request waits for the sessions reply subcommand.
        /// </summary>
        private void CloseAndSendPacket(Packet packet, byte subcommand, int timeout, PacketEventArgs args)
        {
            packet.WriteFooter();
            m_packetTransmitter.SendPacket(packet, VideoCommand, subcommand, timeout, args);
        }

        /// <summary>
        /// Sends the request-directory subcommand with no payload; the reply carries the sessions
        /// subcommand and is parsed by ReadSessions.
        /// </summary>
        public void WriteGetSessionsAsync(int timeout, VideoSessionPacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(GetSessionsSubCommand);

            CloseAndSendPacket(packet, SessionsSubCommand, timeout, args);
        }

        /// <summary>
        /// The request carries no payload; ReadStatus parses the reply, which comes back on the
        /// same subcommand.
        /// </summary>
        public void WriteGetStatusAsync(int timeout, VideoStatusPacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(StatusSubCommand);

            CloseAndSendPacket(packet, StatusSubCommand, timeout, args);
        }

        public void WriteGetSchedulesAsync(int timeout, VideoSchedulePacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(GetSchedulesSubCommand);

            CloseAndSendPacket(packet, SchedulesSubCommand, timeout, args);
        }

        public void WriteGetCapacityAsync(int timeout, VideoCapacityPacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(CapacitySubCommand);

            CloseAndSendPacket(packet, CapacitySubCommand, timeout, args);
        }

        /// <summary>
        /// The payload is just the session id byte. The reply's ack byte is checked in ReadVideo,
        /// where zero reports failure.
        /// </summary>
        public void WriteDeleteSessionAsync(byte sessionId, int timeout, VideoPacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(DeleteSessionSubCommand);
            packet.WriteByte(sessionId);

            CloseAndSendPacket(packet, DeleteSessionAckSubCommand, timeout, args);
        }

        /// <summary>
        /// The request has no payload; the reply comes back on the same subcommand with one ack
        /// byte, which ReadVideo checks.
        /// </summary>
        public void WriteFormatSDCardAsync(int timeout, VideoPacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(FormatSubCommand);

            CloseAndSendPacket(packet, FormatSubCommand, timeout, args);
        }

        /// <summary>
        /// Writes the schedules sorted by StartTime. Each schedule is a type byte, the start and
        /// end condition as longs, and the timezone offset in minutes as a short. An empty list
        /// sends only the subcommand. ReadSchedules handles the reply on the same subcommand.
        /// </summary>
        public void WriteSetSchedulesAsync(int timeout, VideoSchedulePacketEventArgs args)
        {
            Packet packet = CreateVideoPacket(SchedulesSubCommand);
            // OrderBy sorts into a new list, so args.Schedules keeps its own order; schedules with
            // equal start times stay in their original relative order.
            List<VideoSchedule> videoSchedules = args.Schedules.OrderBy(x => x.StartTime).ToList();

            foreach (VideoSchedule videoSchedule in videoSchedules)
            {
                packet.WriteByte(videoSchedule.Type);
                packet.WriteLong(videoSchedule.StartTime);
                packet.WriteLong(videoSchedule.EndCondition);
                packet.WriteShort(videoSchedule.TimezoneOffsetMins);
            }

            CloseAndSendPacket(packet, SchedulesSubCommand, timeout, args);
        }

        /// <summary>
        /// Requests stored frames of one session. The payload is the session id byte followed by
        /// each outstanding frame index as a long, in list order. Example: session 3 with frames 5
        /// and 6 gives the subcommand, byte 3, long 5, long 6.
        /// </summary>
        public void WriteGetSessionFrames(int timeout, VideoSessionFramePacketEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            // Session id 0 is the id that ReadFrame routes to live frames, so a stored-session
            // request needs a non-zero id.
            if (args.SessionID == 0)
            {
                throw new ArgumentException(MethodBase.GetCurrentMethod().Name + " args.SessionID can not be 0");
            }

            if (args.OutstandingFrames.Count == 0)
            {
                throw new ArgumentException(MethodBase.GetCurrentMethod().Name + " At least one frame must be requested");
            }

            Packet packet = CreateVideoPacket(StreamFramesSubCommand);
            packet.WriteByte(args.SessionID);

            foreach (uint frame in args.OutstandingFrames)
            {
                packet.WriteLong(frame);
            }

            // The reply subcommand is 0; the args object recognises the actual frame packets
            // through its own IsPacket.
            CloseAndSendPacket(packet, StreamFramesReplySubCommand, timeout, args);
        }

        #endregion

        #region read data

        /// <summary>
        /// Routes one received video packet by subcommand. Sessions, status, schedules and capacity
        /// each go to their reader. The frame range goes to ReadFrame. Everything else is an
        /// acknowledgement completed on VideoPacketEventArgs.
        /// </summary>
        internal void ReadVideo(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // With no args object, only subcommands from StreamFramesSubCommand through
            // LastSessionFrameSubCommand continue; all others are dropped silently.
            if ((args == null) && (subCommand < StreamFramesSubCommand || subCommand > LastSessionFrameSubCommand))
            {
                return;
            }

            if (subCommand == SessionsSubCommand)
            {
                ReadSessions(packet, args);
                return;
            }

            if (subCommand == StatusSubCommand)
            {
                ReadStatus(packet, args);
                return;
            }

            if (subCommand == SchedulesSubCommand)
            {
                ReadSchedules(packet, args);
                return;
            }

            if (subCommand == CapacitySubCommand)
            {
                ReadCapacity(packet, args);
                return;
            }

            // Frame packets are handled before any args type check, so they are processed even
            // when args is null.
            if (subCommand >= FirstSessionFrameSubCommand && subCommand <= LastSessionFrameSubCommand)
            {
                ReadFrame(packet, subCommand, args);
                return;
            }

            // A live frame request's acknowledgement: VirtualBlackfin completes the single shot.
            if (args is StreamCommands.SingleShotStreamPacketEventArgs)
            {
                return;
            }

            // specific case

            if (args is VideoPacketEventArgs == false)
            {
                // Delete and format acknowledgements, and any other subcommand that reaches this
                // point, need VideoPacketEventArgs; any other args type throws.
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            VideoPacketEventArgs videoPacketEventArgs = args as VideoPacketEventArgs;

            // Delete and format replies carry one ack byte. Zero completes with Success false, and
            // any other value falls through to success. Other subcommands reaching this point read
            // no payload and succeed.
            if ((subCommand == DeleteSessionAckSubCommand) || (subCommand == FormatSubCommand))
            {
                byte ack = packet.ReadByte();

                if (ack == 0)
                {
                    videoPacketEventArgs.Completed(false);
                    return;
                }
            }

            // ack or other with success
            videoPacketEventArgs.Completed(true);
        }

        /// <summary>
        /// Reads the storage capacity and free capacity as longs, then session records, then
        /// completes the args. Each record is an id byte, four longs (start, end, frame count, byte
        /// count) and a short offset that becomes a TimeSpan of minutes.
        /// </summary>
        private void ReadSessions(Packet packet, PacketEventArgs args)
        {
            // special case

            if (args is VideoSessionPacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            VideoSessionPacketEventArgs videoSessionPacketEventArgs = args as VideoSessionPacketEventArgs;

            videoSessionPacketEventArgs.StorageCapacityKB = packet.ReadLong();
            videoSessionPacketEventArgs.StorageFreeCapacityKB = packet.ReadLong();

            // The loop continues while the read position plus 17 does not pass the packet size
            // minus one. Example: size 40 at position 20 gives 37 <= 39, so another record is
            // read.
            while (packet.GetCurrentReadPosition() + 17 <= (packet.GetPacketSize() - 1))
            {
                // C# evaluates arguments left to right, so these reads follow the order the fields
                // appear in the packet.
                videoSessionPacketEventArgs.AddSession(packet.ReadByte(), packet.ReadLong(), packet.ReadLong(), packet.ReadLong(), packet.ReadLong(), new TimeSpan(0, (short)packet.ReadShort(), 0));
            }

            videoSessionPacketEventArgs.Completed();
        }

        /// <summary>
        /// Reads an active flag byte (only 1 counts as active) and a session count byte. A fullness
        /// byte is read only when active, scaled from 0 to 255 into 0 to 100; for example, 128
        /// gives about 50.2. When inactive, that byte is not read and fullness is reported as 0.
        /// </summary>
        private void ReadStatus(Packet packet, PacketEventArgs args)
        {
            // special case

            if (args is VideoStatusPacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            VideoStatusPacketEventArgs videoStatusPacketEventArgs = args as VideoStatusPacketEventArgs;

            bool active = (packet.ReadByte() == 1);
            uint sessionsCount = packet.ReadByte();
            float SDCardPercentageFull = active ? ((packet.ReadByte() / (float)255) * 100) : 0;

            // Assigning Status calls DataReceived, so no separate completion call is needed.
            videoStatusPacketEventArgs.Status = new VideoStatus(active, sessionsCount, SDCardPercentageFull);
        }

        /// <summary>
        /// Reads schedule records while the read position plus 9 does not pass the packet size
        /// minus one. Each record is a type byte, start and end condition longs and a short
        /// timezone offset. Records are appended to the args' existing Schedules list before the
        /// args are completed.
        /// </summary>
        private void ReadSchedules(Packet packet, PacketEventArgs args)
        {
            // special case

            if (args is VideoSchedulePacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            VideoSchedulePacketEventArgs videoSchedulePacketEventArgs = args as VideoSchedulePacketEventArgs;

            while (packet.GetCurrentReadPosition() + 9 <= (packet.GetPacketSize() - 1))
            {
                videoSchedulePacketEventArgs.AddSchedule(packet.ReadByte(), packet.ReadLong(), packet.ReadLong(), (short)packet.ReadShort());
            }

            videoSchedulePacketEventArgs.Completed();
        }

        /// <summary>
        /// The reply is two shorts. Assigning Capacity calls DataReceived, which completes the
        /// args.
        /// </summary>
        private void ReadCapacity(Packet packet, PacketEventArgs args)
        {
            // special case

            if (args is VideoCapacityPacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            VideoCapacityPacketEventArgs videoCapacityPacketEventArgs = args as VideoCapacityPacketEventArgs;

            videoCapacityPacketEventArgs.Capacity = new VideoCapacity(packet.ReadShort(), packet.ReadShort());
        }

        /// <summary>
        /// Rebuilds the raw frame as the subcommand byte followed by every remaining byte in the
        /// packet. Example: subcommand 20 with 6 bytes left gives a 7-byte array starting with 20.
        /// The array is decoded by VideoSessionFrame, and the frame is dropped if the matching
        /// event has no subscriber.
        /// </summary>
        private void ReadFrame(Packet packet, byte subCommand, PacketEventArgs args)
        {
            byte[] rawPacket = new byte[1 + packet.GetBytesRemaining()];
            rawPacket[0] = subCommand;

            int index = 1;
            while (packet.GetBytesRemaining() > 0)
            {
                rawPacket[index++] = packet.ReadByte();
            }

            VideoSessionFrame videoSessionFrame = new VideoSessionFrame(rawPacket);

            if ((videoSessionFrame.SessionID == 0) && (LiveFrameEvent != null))
            {
                LiveFrameEvent(m_packetTransmitter, new BlackfinEventArgs<VideoSessionFrame>(videoSessionFrame));
            }
            else if ((videoSessionFrame.SessionID != 0) && (SessionFrameEvent != null))
            {
                SessionFrameEvent(m_packetTransmitter, new BlackfinEventArgs<VideoSessionFrame>(videoSessionFrame));
            }
        }

        #endregion

        #region Classes

        #region VideoPacketEventArgs

        /// <summary>
        /// Args for replies that only report success or failure. Completed stores the flag before
        /// calling DataReceived, and NotifyUser passes the result and this object to
        /// ReplyHandlerEvent subscribers, doing nothing if there are none.
        /// </summary>
        internal class VideoPacketEventArgs : PacketEventArgs
        {
            private bool m_bSuccess;

            internal delegate void ReplyHandler(Result result, VideoPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            /// <summary>
            /// Stays false until Completed(true) runs, since the field starts at its default.
            /// </summary>
            internal bool Success
            {
                get
                {
                    return m_bSuccess;
                }
            }

            internal void Completed(bool bSuccess)
            {
                m_bSuccess = bSuccess;
                DataReceived();
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        #endregion

        #region VideoSessionPacketEventArgs

        /// <summary>
        /// Collects the sessions that ReadSessions adds one per record. Completed is called only
        /// after all records are read, so handlers see the full list.
        /// </summary>
        internal class VideoSessionPacketEventArgs : PacketEventArgs
        {
            private List<VideoSession> m_videoSessions = new List<VideoSession>();

            internal delegate void ReplyHandler(Result result, VideoSessionPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            public uint StorageCapacityKB { get; internal set; }
            public uint StorageFreeCapacityKB { get; internal set; }
            public List<VideoSession> Sessions
            {
                get
                {
                    return m_videoSessions;
                }
            }

            internal void AddSession(byte id, uint startTime, uint endTime, uint nFrames, uint nBytes, TimeSpan offset)
            {
                m_videoSessions.Add(new VideoSession(id, startTime, endTime, nFrames, nBytes, offset));
            }

            internal void Completed()
            {
                DataReceived();
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        #endregion

        #region VideoStatusPacketEventArgs

        internal class VideoStatusPacketEventArgs : PacketEventArgs
        {
            private VideoStatus m_videoStatus;

            internal delegate void ReplyHandler(Result result, VideoStatusPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            public VideoStatus Status
            {
                get
                {
                    return m_videoStatus;
                }
                // The setter also calls DataReceived, so setting Status completes the request.
                internal set
                {
                    m_videoStatus = value;
                    DataReceived();
                }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        #endregion

        #region VideoSchedulePacketEventArgs

        /// <summary>
        /// Schedules serves both directions: WriteSetSchedulesAsync sends from it, and
        /// ReadSchedules appends reply records to it.
        /// </summary>
        internal class VideoSchedulePacketEventArgs : PacketEventArgs
        {
            private List<VideoSchedule> m_videoSchedules = new List<VideoSchedule>();

            internal delegate void ReplyHandler(Result result, VideoSchedulePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            public List<VideoSchedule> Schedules
            {
                get
                {
                    return m_videoSchedules;
                }
                set
                {
                    m_videoSchedules = value;
                }
            }

            internal void AddSchedule(byte type, uint startTime, uint endCondition, short tzOffset)
            {
                m_videoSchedules.Add(new VideoSchedule(type, startTime, endCondition, tzOffset));
            }

            internal void Completed()
            {
                DataReceived();
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }
        #endregion

        #region VideoCapacityPacketEventArgs

        internal class VideoCapacityPacketEventArgs : PacketEventArgs
        {
            private VideoCapacity m_videoCapacity;

            internal delegate void ReplyHandler(Result result, VideoCapacityPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            public VideoCapacity Capacity
            {
                get
                {
                    return m_videoCapacity;
                }
                // The setter also calls DataReceived, so setting Capacity completes the request.
                internal set
                {
                    m_videoCapacity = value;
                    DataReceived();
                }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }
        #endregion

        #region VideoSessionFramePacketEventArgs

        /// <summary>
        /// Tracks one stored-frame request. Requested indexes sit in the outstanding list and move
        /// to the completed list as matching frames arrive. The request completes when none remain
        /// outstanding. While m_videoCommands is set, the args are subscribed to SessionFrameEvent
        /// and no more frames can be added.
        /// </summary>
        internal class VideoSessionFramePacketEventArgs : PacketEventArgs
        {
            private List<uint> m_outstandingFrames = new List<uint>();
            private List<uint> m_completedFrames = new List<uint>();
            /// <summary>
            /// Non-null only between RegisterEventHandler and NotifyUser; AddFrame checks it to
            /// refuse changes while subscribed.
            /// </summary>
            private VideoCommands m_videoCommands = null;

            internal delegate void ReplyHandler(Result result, VideoSessionFramePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            public byte SessionID { get; set; }
            public List<uint> OutstandingFrames
            {
                get
                {
                    return m_outstandingFrames;
                }
            }

            public List<uint> CompletedFrames
            {
                get
                {
                    return m_completedFrames;
                }
            }

            public List<VideoSessionFrame> Frames { get; set; }

            internal VideoSessionFramePacketEventArgs()
            {
                Frames = new List<VideoSessionFrame>();
            }

            /// <summary>
            /// Duplicates are kept, and DataHandler's List.Remove takes out one copy per arrival,
            /// so a frame added twice must arrive twice before the request completes.
            /// </summary>
            public void AddFrame(uint nFrame)
            {
                if (m_videoCommands != null)
                {
                    throw new InvalidOperationException("Cannot add additional frames to args once the event handler is registered!");
                }

                m_outstandingFrames.Add(nFrame);
            }

            /// <summary>
            /// Adds an inclusive range; for example, 5 and 7 add 5, 6 and 7, while a first value
            /// above the last adds nothing.
            /// </summary>
            public void AddFrameRanges(uint nFirstFrame, uint nLastFrame)
            {
                for (uint i = nFirstFrame; i <= nLastFrame; i++)
                {
                    AddFrame(i);
                }
            }

            public void AddFrames(List<uint> frames)
            {
                foreach (uint frame in frames)
                {
                    AddFrame(frame);
                }
            }

            /// <summary>
            /// Ignores frames from other sessions and indexes not outstanding, including repeats
            /// already completed. Each match moves its index to the completed list and stores the
            /// frame, and the last one calls DataReceived. Example: with 5 and 6 requested, frame 5
            /// leaves [6] and frame 6 leaves [] and completes. The lock is shared with
            /// RegisterEventHandler and NotifyUser.
            /// </summary>
            internal void DataHandler(object sender, BlackfinEventArgs<VideoSessionFrame> frame)
            {
                lock (this)
                {
                    VideoSessionFrame incomingFrame = frame.m_Data;

                    // session frame

                    if ((incomingFrame.SessionID == SessionID) && m_outstandingFrames.Contains(incomingFrame.Index))
                    {
                        m_outstandingFrames.Remove(incomingFrame.Index);
                        m_completedFrames.Add(incomingFrame.Index);

                        Frames.Add(incomingFrame);

                        if (m_outstandingFrames.Count == 0)
                        {
                            DataReceived();
                        }
                    }
                }
            }

            /// <summary>
            /// Subscribes before calling the base, so incoming frames are already being collected
            /// and AddFrame is locked by the time the base ExecuteAsync runs.
            /// </summary>
            internal override void ExecuteAsync(VirtualBlackfin vbf, byte command, byte subcommand, int timeout)
            {
                RegisterEventHandler(vbf.VideoCommands);

                base.ExecuteAsync(vbf, command, subcommand, timeout);
            }

            /// <summary>
            /// Starts a new completed list but keeps the outstanding list, stores the VideoCommands
            /// instance that NotifyUser unsubscribes from, and subscribes DataHandler.
            /// </summary>
            public void RegisterEventHandler(VideoCommands vc)
            {
                lock (this)
                {
                    m_completedFrames = new List<uint>();
                    m_videoCommands = vc;
                    vc.SessionFrameEvent += new BlackfinEventHandler<VideoSessionFrame>(DataHandler);
                }
            }

            /// <summary>
            /// Unsubscribes under the lock and clears m_videoCommands, which allows AddFrame again.
            /// User handlers are then called outside the lock.
            /// </summary>
            protected override void NotifyUser(Result result)
            {
                lock (this)
                {
                    if (m_videoCommands != null)
                    {
                        // A new delegate built from the same method and target compares equal to
                        // the one added, so this removes the earlier subscription.
                        m_videoCommands.SessionFrameEvent -= new BlackfinEventHandler<VideoSessionFrame>(DataHandler);
                        m_videoCommands = null;
                    }
                }

                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }

            /// <summary>
            /// Matches only when the command equals the awaited command, the subcommand is in 17 to
            /// 31, and ValidatePacket accepts the frame header.
            /// </summary>
            internal override bool IsPacket(Packet pkt, byte command, byte subCommand)
            {
                return (m_WaitData.command == command && subCommand >= FirstSessionFrameSubCommand && subCommand <= LastSessionFrameSubCommand && ValidatePacket(pkt, command, subCommand));
            }

            /// <summary>
            /// Peeks the first four payload bytes, a session byte and a 24-bit frame index, without
            /// consuming them. Fewer than five remaining bytes or a non-video command is rejected.
            /// Example: with SessionID 3 and index 5 outstanding, a session 3 index 5 packet
            /// matches, but index 9 or session 4 does not.
            /// </summary>
            internal override bool ValidatePacket(Packet pkt, byte command, byte subCommand)
            {
                if (pkt.GetBytesRemaining() < 5 || command != VideoCommand)
                {
                    return false;
                }

                long readPos = pkt.GetCurrentReadPosition();

                byte[] firstBytes = new byte[4];

                for (int index = 0; index < 4; ++index)
                {
                    firstBytes[index] = pkt.ReadByte();
                }

                // Resetting the read position and then reading readPos bytes puts it back where
                // the caller had it, so later readers still start from the same byte.
                pkt.ResetReadPtr();

                for (long index = 0; index < readPos; ++index)
                {
                    pkt.ReadByte();
                }

                MemoryStream stream = new MemoryStream(firstBytes);

                byte session = StreamIO.ReadByte(stream);
                uint frameIndex = StreamIO.ReadUInt24(stream);

                stream.Close();

                // With SessionID 0, any frame index of session 0 is accepted; otherwise the index
                // must still be outstanding.
                return (session == SessionID) && (SessionID == 0 || m_outstandingFrames.Contains(frameIndex));
            }
        }
        #endregion

        #endregion
    }
}
