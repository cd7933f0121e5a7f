/*
 * Tells the device which diagnostics table entries to make active, and reports only whether the
 * request succeeded. The entry numbers are taken at construction but enumerated only when
 * ExecuteTask runs, after the reply and cancel handlers are in place. Each handler removes itself
 * once it fires, and cancelling the queue token cancels the pending request.
 */
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;

namespace CommsModel
{
    internal sealed class SetDiagnosticsTableActiveCommsTask : ICommsTask
    {
        /// <summary>
        /// Not copied at construction, so a lazily evaluated sequence is read at execution time and
        /// reflects any changes made before then.
        /// </summary>
        readonly IEnumerable<ushort> diagnosticsEntries;

        internal SetDiagnosticsTableActiveCommsTask(IEnumerable<ushort> entries)
        {
            diagnosticsEntries = entries;
            TimeOut = 10000;
        }

        public int TimeOut
        {
            get;
            set;
        }

        public void ExecuteTask(CommsObjectState commsObject, System.Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {

            var args = new DiagnosticsLogPacketEventArgs();
            DiagnosticsLogPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            replyHandler = (replyResult, replyResultArgs) =>
                {
                    replyResultArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    // Nothing is stored on success; the caller only learns that the device
                    // accepted the list.
                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {                        
                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Set diagnostics table active task cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Set diagnostics table active task timed out" });
                    }
                };

            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            // A null sequence makes AddRange throw, after both handlers are already subscribed; an
            // empty sequence sends an empty list.
            List<ushort> activeEntries = new List<ushort>();
            activeEntries.AddRange(diagnosticsEntries);
            // Just set the entries, don't bother getting what has been filled in
            commsObject.CoreVbf.DiagnosticCommands.WriteDiagnosticsTableSetActiveEntriesAsync(activeEntries , TimeOut, args);            
        }
    }
}
