/*
 * Sends a program-abort command through CoreVbf.ProgramCommands and passes the device's reported
 * program state to the callback. ExecuteTask wires a reply handler and a cancellation handler that
 * unhook each other, subscribes both before the asynchronous write, and then returns without
 * waiting. On success the raw State from the reply is cast into
 * ProgramStatusCommsTaskResultPayload.ProgramStatus; cancellation and timeout produce a
 * StandardCommsTaskResultPayload with a message instead.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramAbortCommsTask : ICommsTask
    {
        /// <summary>
        /// The optional timeout defaults to 10000 and is kept in TimeOut, which is read only when
        /// ExecuteTask issues the write.
        /// </summary>
        public ProgramAbortCommsTask( int timeout = 10000 )
        {
            TimeOut = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // A fresh args object per call carries this request's reply event and is the
                // target of args.Cancel.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared before the reply handler so the reply lambda can capture it; the real
                // delegate is assigned below, before either handler can run.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Dropping the cancel handler here keeps a later cancellation of the token
                        // from reaching this finished request.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {

                                 // State is cast without a range check: 1 becomes Ok, 8 becomes
                                 // Error, and a value such as 3 yields an unnamed ProgramStatus
                                 // rather than an exception.
                                 ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = (ProgramStatusCommsTaskResultPayload.ProgramStatus) replyResultArgs.State
                                                                                };

                                 // PASS means only that the abort exchange completed; whether the
                                 // device reports ok, busy or error is carried in payload.Status.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program abort task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // A timeout is reported as FAIL with Error set, separate from the
                                // CANCELED branch above.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program abort task timed out"

                                                               });
                                break;
                            }
                        }
                    }
                );


                // Create the cancel token event
                cancelHandler = new CommsTaskQueueCancellationToken.CanceledDelegate
                (
                    ( reason ) =>
                    {
                        cancelToken.CanceledEvent -= cancelHandler;
                        // Forwards the queue's cancellation to the pending abort request.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Both handlers are already subscribed at this point, so a reply raised
                // immediately is still handled.
                commsObject.CoreVbf.ProgramCommands.WriteProgramAbortAsync( TimeOut, args );
            }
        #endregion
    }
}
