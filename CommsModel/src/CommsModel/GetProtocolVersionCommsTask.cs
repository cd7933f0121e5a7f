/*
 * Asks the unit for its protocol version over the debug command set and records it in
 * CommsObjectState.ProtocolVersion. ExecuteTask builds one DebugPacketEventArgs and attaches a
 * self-removing reply handler and a cancel handler that cancels that packet. It then starts the
 * asynchronous write with TimeOut. The reply handler later converts the packet result into PASS,
 * CANCELED or FAIL for the queue callback.
 */
using System;
using static DorlaTia.BlackfinCore.DebugCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetProtocolVersionCommsTask : ICommsTask
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GetProtocolVersionCommsTask()
        {
            // Default of 10000, passed unchanged to WriteGetProtocolVersionAsync; callers may
            // overwrite it through the setter before ExecuteTask.
            TimeOut = 10000;
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        #region ICommsTask Members

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new DebugPacketEventArgs();

            DebugPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyArgs) =>
            {
                // Unsubscribes both handlers before reporting, so a cancellation arriving after
                // the reply does not call Cancel on a finished packet.
                replyArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    // Shared state changes only on success; a cancelled or timed-out request keeps
                    // the previous ProtocolVersion.
                    commsObject.ProtocolVersion = replyArgs.DebugInfo.ProtocolVersion;
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get Protocol Version cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get Protocol Version timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                args.Cancel();
            };

            // Both handlers are attached before the write so nothing raised during the call is
            // lost.
            args.ReplyHandlerEvent += replyHandler;
            cancelToken.CanceledEvent += cancelHandler;
            commsObject.CoreVbf.DebugCommands.WriteGetProtocolVersionAsync(TimeOut, args);
        }

        #endregion
    }
}
