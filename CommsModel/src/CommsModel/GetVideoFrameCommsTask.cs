/*
 * Requests a set of video frames from one session on the unit and collects what comes back into
 * three lists on the task: received frames, frames reported completed, and frames still
 * outstanding. ExecuteTask copies the required frame numbers into the packet args with the session
 * ID, attaches reply and cancel handlers and starts WriteGetSessionFrames with the caller's
 * timeout. The reply handler stores returned data before looking at the result, so partial data
 * survives a timeout or cancellation. The lists are never cleared, so running one instance twice
 * appends to earlier results.
 */
using System;
using System.Collections.Generic;
using static DorlaTia.BlackfinCore.VideoCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetVideoFrameCommsTask : ICommsTask
    {
        /// <summary>
        /// Read only when ExecuteTask runs, where it is copied into a new list for the request.
        /// </summary>
        private readonly IEnumerable<uint> framesRequired;
        private byte sessionID;

        /// <summary>
        /// Constructor
        /// </summary>
        internal GetVideoFrameCommsTask(IEnumerable<uint> framesRequired, byte sessionID, int timeOut)
        {
            this.framesRequired = framesRequired;
            this.sessionID = sessionID;
            // No default here; the timeout comes from the caller.
            TimeOut = timeOut;
            Frames = new List<VideoSessionFrame>();
            CompletedFrames = new List<uint>();
            OutstandingFrames = new List<uint>();
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        #region ICommsTask Members

        /// <summary>
        /// Appended by the reply handler on every reply, whatever its result.
        /// </summary>
        internal List<VideoSessionFrame> Frames { get; private set; }
        internal List<uint> CompletedFrames { get; private set; }
        internal List<uint> OutstandingFrames { get; private set; }
        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new VideoSessionFramePacketEventArgs();

            VideoSessionFramePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                // Each list in the reply may be null, and a null one is skipped rather than
                // appended; e.g. a reply with only Frames set leaves the other two lists
                // unchanged.
                if (replyResultArgs.Frames != null)
                {
                    Frames.AddRange(replyResultArgs.Frames);
                }
                if (replyResultArgs.OutstandingFrames != null)
                {
                    OutstandingFrames.AddRange(replyResultArgs.OutstandingFrames);
                }

                if (replyResultArgs.CompletedFrames != null)
                {
                    CompletedFrames.AddRange(replyResultArgs.CompletedFrames);
                }

                // Result handling comes after the appends, so a TIMED_OUT reply still leaves any
                // returned frames in Frames.
                if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get video frame task cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get video frame task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                args.Cancel();
            };



            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            // Copies the required numbers at execution time so AddFrames receives a fresh List
            // rather than the caller's sequence.
            var frames = new List<uint>();
            frames.AddRange(framesRequired);

            args.AddFrames(frames);
            args.SessionID = sessionID;
            commsObject.CoreVbf.VideoCommands.WriteGetSessionFrames(TimeOut, args);
        }

        #endregion

    }
}
