/*
 * Reads the device's current video status and holds it in Status for whoever owns the task. The
 * reply handler and the cancel handler are attached before the asynchronous write is sent, and
 * each removes itself once used. A cancellation of the queue token is passed on to the pending
 * request through its event args. Success stores the status and reports PASS; a cancelled or
 * timed-out reply becomes CANCELED or FAIL with a message in InfoString.
 */
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VideoCommands;

namespace CommsModel
{
    internal sealed class GetVideoStatusCommsTask : ICommsTask
    {
        public GetVideoStatusCommsTask()
        {
            TimeOut = 10000;
        }

        public int TimeOut
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps its default until a reply succeeds; a cancelled or failed run does not change it.
        /// </summary>
        internal VideoStatus Status
        {
            get;
            private set;
        }

        public void ExecuteTask(CommsObjectState commsObject, System.Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {

            var args = new VideoStatusPacketEventArgs();
            VideoStatusPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            replyHandler = (replyResult, replyResultArgs) =>
                {
                    replyResultArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {
                        Status = replyResultArgs.Status;

                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Get video status task cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Get video status task timed out" });
                    }
                };

            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            // Subscribed before the write is issued, so a reply or cancellation that arrives
            // straight away finds its handler.
            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.VideoCommands.WriteGetStatusAsync(TimeOut, args);            
        }
    }
}
