/*
 * Reads the unit's date and time through the date-time command set and stores it in
 * CommsObjectState.UnitTime. ExecuteTask pairs one DateTimePacketEventArgs with a reply handler
 * and a cancel handler, starts the asynchronous read with TimeOut and returns. The reply handler
 * later maps the packet result to PASS, CANCELED or FAIL for the queue callback.
 */
using System;
using static DorlaTia.BlackfinCore.DateTimeCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetUnitTimeCommsTask : ICommsTask
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GetUnitTimeCommsTask()
        {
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
            var args = new DateTimePacketEventArgs();

            // Initialised to null first so each lambda can refer to itself and the other when
            // detaching.
            DateTimePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                // Both subscriptions end here, before reporting, so a later cancellation cannot
                // call Cancel on a finished packet.
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    // Only success writes UnitTime; cancelled and timed-out replies leave the old
                    // value.
                    commsObject.UnitTime = replyResultArgs.Time;
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get time task cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get time task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            // Turns a queue cancellation into a cancel of this request's packet, removing itself
            // from the token first.
            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                args.Cancel();
            };

            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;
            commsObject.CoreVbf.DateTimeCommands.WriteGetDateTimeAsync(TimeOut, args);
        }

        #endregion

    }
}
