/*
 * Reads the unit's error level through the diagnostics command set and stores it on the shared
 * CommsObjectState. ExecuteTask wires a reply handler and a cancel handler around one
 * DiagnosticsLogPacketEventArgs, starts the asynchronous request and returns at once. The outcome
 * arrives later through the reply handler, which maps the packet result to PASS, CANCELED or FAIL
 * for the queue's callback. Both handlers detach themselves, so each request's subscriptions end
 * with it.
 */
using System;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetErrorStateCommsTask : ICommsTask
    {
        /// <summary>
        /// Construct Get Error State Comms Task.
        /// </summary>
        public GetErrorStateCommsTask()
        {
            // initialise time out to a default value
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
            var diagnosticsLogPacketEventArgs = new DiagnosticsLogPacketEventArgs();

            // Declared null first so each lambda can name itself and the other when unsubscribing,
            // because C# does not let a lambda refer to a local whose declaration it initialises.
            DiagnosticsLogPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (result, resultArgs) =>
            {
                // Both subscriptions are dropped before reporting, so a cancellation raised after
                // this reply no longer reaches this packet.
                diagnosticsLogPacketEventArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (result == PacketEventArgs.Result.SUCCEEDED)
                {
                    // Only a successful reply touches the shared state; cancelled and timed-out
                    // replies leave ErrorLevel as it was.
                    commsObject.ErrorLevel = resultArgs.ErrorLevel;
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (result == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get error state task cancelled"
                    };

                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (result == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get error state task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            }; // replyHandler

            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                diagnosticsLogPacketEventArgs.Cancel();
            };

            // Subscribed before the write so a reply or cancellation raised during the call is not
            // missed.
            cancelToken.CanceledEvent += cancelHandler;

            diagnosticsLogPacketEventArgs.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.DiagnosticCommands.WriteGetErrorLevelAsync(TimeOut, diagnosticsLogPacketEventArgs);
        }

        #endregion

    }
}
