/*
 * Sends a time value to a device as a set-date-time command and reports PASS, CANCELED or FAIL
 * through the handler. The queue's cancel token is linked to fresh packet args for each call, and
 * the reply handler removes both subscriptions before it maps the result.
 */
using System;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.DateTimeCommands;

namespace CommsModel
{
    internal sealed class SetUnitTimeCommsTask : SingleAllowableCallCommsTask
    {
        private readonly uint time;

        /// <summary>
        /// unitTime is stored unchanged and sent as the time value; the timeout starts at 10000 and
        /// can be changed through TimeOut before ExecuteTask runs.
        /// </summary>
        internal SetUnitTimeCommsTask(uint unitTime)
        {
            this.time = unitTime;
            this.TimeOut = 10000;
        }

        public override int TimeOut { get; set; }

        public override void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new DateTimePacketEventArgs();

            DateTimePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            // Detaches itself and the cancel handler before calling the task handler, so the args
            // and token hold no reference to this call once it has run.
            replyHandler = (replyResult, replyResultArgs) =>
            {
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.SUCCEEDED)
                {
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.CANCELLED)
                {
                    handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Set time task cancelled" });
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.TIMED_OUT)
                {
                    handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Set time task timed out" });
                }
            };

            // A cancel on the token removes this handler from the token and is then passed on to
            // args.Cancel.
            cancelHandler = reason =>
            {
                cancelToken.CanceledEvent -= cancelHandler;

                args.Cancel();
            };

            cancelToken.CanceledEvent += cancelHandler;

            args.ReplyHandlerEvent += replyHandler;

            // The write starts only after both handlers are attached, and it uses the current
            // TimeOut value.
            commsObject.CoreVbf.DateTimeCommands.WriteSetDateTimeAsync(this.time, this.TimeOut, args);
        }
    }
}
