/*
 * Fetches the extended world info from the device and writes it onto the shared comms object,
 * where later code and tasks can read it. It attaches a reply handler that removes itself, and a
 * cancel handler that forwards the queue token's cancellation to the request. Then it sends the
 * asynchronous write.
 */
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.WorldInfoCommands;

namespace CommsModel
{
    internal sealed class GetWorldInfoCommsTask : ICommsTask
    {
        public GetWorldInfoCommsTask()
        {
            TimeOut = 10000;
        }

        public int TimeOut
        {
            get;
            set;
        }

        public void ExecuteTask(CommsObjectState commsObject, System.Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {

            var args = new WorldInfoPacketEventArgs();
            WorldInfoPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            replyHandler = (replyResult, replyResultArgs) =>
                {
                    replyResultArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {
                        // Only a successful reply replaces commsObject.WorldInfo; on cancel or
                        // timeout the previous value stays.
                        commsObject.WorldInfo = replyResultArgs.WorldInfo;
                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "World info task cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "World info task timed out" });
                    }
                };

            // Unsubscribes before cancelling, so a second Canceled event on the shared token does
            // not cancel the request again.
            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            // TimeOut is the only time limit given here; this task sets no timer of its own.
            commsObject.CoreVbf.WorldInfoCommands.WriteWorldInfoExtendedAsync(TimeOut, args);            
        }
    }
}
