/*
 * Queries the unit's current programming state and passes it to the callback. ExecuteTask wires a
 * reply handler and a cancellation handler that each unhook the other, subscribes both, and then
 * starts the asynchronous status write without waiting. A successful reply's raw State is cast
 * into ProgramStatusCommsTaskResultPayload.ProgramStatus, so a caller can poll this task until the
 * state stops being Busy; cancellation and timeout give a standard payload with a message.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramStatusCommsTask : ICommsTask
    {
        /// <summary>
        /// Timeout defaults to 10000 and is read when the status request is written.
        /// </summary>
        public ProgramStatusCommsTask( int timeout = 10000 )
        {
            TimeOut = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // A new args object per query keeps each poll's reply event and cancellation
                // separate.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared before the reply lambda, which captures it for unsubscribing; assigned
                // below.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Cancel handler is removed once a reply arrives so the token cannot
                        // cancel a completed query.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {
                                 
                                 ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = (ProgramStatusCommsTaskResultPayload.ProgramStatus) replyResultArgs.State
                                                                                };

                                 // PASS means a state was read, even when that state is Error.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program status task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout maps to FAIL with Error set.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program status task timed out"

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
                        // Forwards the token's cancellation to the pending status query.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Handlers are subscribed before the call, so an immediate reply is handled.
                commsObject.CoreVbf.ProgramCommands.WriteProgramStatusAsync( TimeOut, args );
            }
        #endregion
    }

}
