/*
 * Clears the device's diagnostics log and, once the device confirms, empties the local copy held
 * on the comms object so the two stay in step. A reply handler and a cancel handler are attached
 * before the asynchronous clear request is written, and each removes itself when it runs. The
 * queue token's cancellation is forwarded to the request through its event args.
 */
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;

namespace CommsModel
{
    internal sealed class ResetDeviceLogsCommsTask : ICommsTask
    {
        public ResetDeviceLogsCommsTask()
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

            var args = new DiagnosticsLogPacketEventArgs();
            DiagnosticsLogPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            replyHandler = (replyResult, replyArgs) =>
                {
                    replyArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {
                        // The local log is touched only on success; a cancelled or timed-out clear
                        // leaves the cached entries and indexes as they were.
                        commsObject.DiagnosticsLog.Entries.Clear();                        

                        // All three indexes go back to 0 along with the emptied Entries list.
                        commsObject.DiagnosticsLog.FirstEntry = 0;
                        commsObject.DiagnosticsLog.NextEntry = 0;
                        commsObject.DiagnosticsLog.OldestEntry = 0;  

                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());                     
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Reset device logs cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Reset Device logs timed out" });
                    }
                };

            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            // The reply handler is attached before the cancel handler here, the reverse of the
            // other tasks; both are in place before the write.
            args.ReplyHandlerEvent += replyHandler;
            cancelToken.CanceledEvent += cancelHandler;

            commsObject.CoreVbf.DiagnosticCommands.WriteGetDiagnosticsLogClearAsync(TimeOut, args);            
              
        }
    }
}
