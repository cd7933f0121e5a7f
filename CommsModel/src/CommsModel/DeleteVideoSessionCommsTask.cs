/*
 * Deletes one video session from a device: the session's ID is sent with a delete-session request,
 * and the asynchronous reply is turned into a pass, cancel or fail result for the task queue's
 * handler. Both handlers are subscribed before the request goes out, and each one unsubscribes
 * itself when it runs.
 */
using System;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VideoCommands;

namespace CommsModel
{
    // Comms task used to delete a video session from the video directory
    internal sealed class DeleteVideoSessionCommsTask : ICommsTask
    {
        // Video session to delete - internal member storage
        private readonly VideoSession videoSession;

        // Public constructor used to define the video session to delete
        internal DeleteVideoSessionCommsTask(VideoSession session)
        {
            videoSession = session;
            // Default wait passed to the delete request; callers can change TimeOut before the
            // task executes.
            TimeOut = 10000;
        }

        public int TimeOut { get; set; }

        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var videoResults = new VideoPacketEventArgs();
            // Both delegates start as null so each lambda can name itself and the other when it
            // unsubscribes.
            VideoPacketEventArgs.ReplyHandler reply = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            reply = (PacketEventArgs.Result replyResult, VideoPacketEventArgs replyResultArgs) =>
            {
                replyResultArgs.ReplyHandlerEvent -= reply;
                // Detaching the cancel handler here keeps a cancellation arriving after the reply
                // from calling Cancel on a finished request.
                cancelToken.CanceledEvent -= cancelHandler;

                switch (replyResult)
                {
                    case PacketEventArgs.Result.SUCCEEDED:
                        handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                        break;
                    case PacketEventArgs.Result.CANCELLED:
                        handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Delete video sessions task cancelled" });
                        break;
                    case PacketEventArgs.Result.TIMED_OUT:
                        handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Delete video sessions task timed out" });
                        break;
                }
            };

            cancelHandler = (string reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                videoResults.Cancel();
            };

            // Subscribing before the write call means a reply raised straight away is not missed.
            cancelToken.CanceledEvent += cancelHandler;
            videoResults.ReplyHandlerEvent += reply;
            commsObject.CoreVbf.VideoCommands.WriteDeleteSessionAsync(videoSession.ID, TimeOut, videoResults);
        }
    }
}
