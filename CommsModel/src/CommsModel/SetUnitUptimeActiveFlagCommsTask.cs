/*
 * Sends a diagnostics command that sets the active entries of the device's diagnostics table and
 * reports the result through the task handler. ExecuteTask creates fresh packet args on each call
 * and links the shared cancel token to them. The reply handler unsubscribes both handlers before
 * it translates the reply into a task result.
 */
using System;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;

namespace CommsModel
{
    internal sealed class SetUnitUptimeActiveFlagCommsTask : ICommsTask
    {
        /// <summary>
        /// Takes no parameters: the entry list is fixed inside ExecuteTask, and only the 10000
        /// default timeout can be changed later through TimeOut.
        /// </summary>
        public SetUnitUptimeActiveFlagCommsTask()
        {
            this.TimeOut = 10000;
        }

        public int TimeOut { get; set; }

        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new DiagnosticsLogPacketEventArgs();

            DiagnosticsLogPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                // Removing the token subscription keeps a later cancel on a shared token from
                // calling Cancel on args whose reply was already handled.
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.SUCCEEDED)
                {
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.CANCELLED)
                {
                    handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Set Unit uptime active flag task cancelled" });
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.TIMED_OUT)
                {
                    handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Set Unit uptime active flag task timed out" });
                }
            };

            cancelHandler = reason =>
            {
                cancelToken.CanceledEvent -= cancelHandler;

                args.Cancel();
            };

            // Handlers are attached before the write call so that an early reply or cancel is
            // seen.
            cancelToken.CanceledEvent += cancelHandler;

            args.ReplyHandlerEvent += replyHandler;

            // The list holds the single entry value 2 and is built anew on each call.
            commsObject.CoreVbf.DiagnosticCommands.WriteDiagnosticsTableSetActiveEntriesAsync(new System.Collections.Generic.List<ushort> { 2 }, this.TimeOut, args);
        }
    }
}
