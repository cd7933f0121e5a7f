/*
 * Formats the video SD card on a device by sending a format request and mapping the asynchronous
 * reply to a pass, cancel or fail task result. It has no built-in timeout; the caller chooses one
 * when constructing it.
 */
using System;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VideoCommands;

namespace CommsModel
{
    // Comms task used to format the video directory on the video SD card
    internal sealed class FormatVideoSDCard : ICommsTask
    {
        public FormatVideoSDCard(int timeout)
        {
            // Only source of TimeOut unless it is set afterwards; it is handed unchanged to the
            // format request.
            TimeOut = timeout;
        }

        public int TimeOut { get; set; }

        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var videoResults = new VideoPacketEventArgs();
            VideoPacketEventArgs.ReplyHandler reply = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            reply = (PacketEventArgs.Result replyResult, VideoPacketEventArgs replyResultArgs) =>
            {
                // The reply unsubscribes through the event args it receives, then drops the cancel
                // handler so cancelling after completion does nothing to this request.
                replyResultArgs.ReplyHandlerEvent -= reply;
                cancelToken.CanceledEvent -= cancelHandler;

                switch (replyResult)
                {
                    case PacketEventArgs.Result.SUCCEEDED:
                        handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                        break;
                    case PacketEventArgs.Result.CANCELLED:
                        handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Format video SD card task cancelled" });
                        break;
                    case PacketEventArgs.Result.TIMED_OUT:
                        handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Format video SD card task timed out" });
                        break;
                }
            };

            cancelHandler = (string reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                videoResults.Cancel();
            };

            // Handlers are attached before the format request starts so that neither an early
            // reply nor a cancellation raised during the call is lost.
            cancelToken.CanceledEvent += cancelHandler;
            videoResults.ReplyHandlerEvent += reply;
            commsObject.CoreVbf.VideoCommands.WriteFormatSDCardAsync(TimeOut, videoResults);
        }
    }
}
