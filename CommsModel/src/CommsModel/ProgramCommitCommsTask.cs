/*
 * Sends a program-commit command and returns the device's program state to the callback.
 * ExecuteTask creates per-call args, builds a reply handler and a cancellation handler that each
 * remove the other once one fires, subscribes both and then starts the asynchronous commit write.
 * A successful reply's raw State is cast into ProgramStatusCommsTaskResultPayload.ProgramStatus;
 * cancelled and timed-out exchanges produce a standard payload with a message.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramCommitCommsTask : ICommsTask
    {
        /// <summary>
        /// Timeout defaults to 10000 and can be overridden per instance; it is read when the write
        /// is issued.
        /// </summary>
        public ProgramCommitCommsTask( int timeout = 10000 )
        {
            TimeOut = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // New args per call, so each commit request has its own reply event and its own
                // Cancel.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared before the reply lambda, which captures it to unsubscribe it; the value
                // is assigned further down.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Removing the cancel subscription on reply stops a later token
                        // cancellation from calling Cancel on a completed commit.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {

                                 ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = (ProgramStatusCommsTaskResultPayload.ProgramStatus) replyResultArgs.State
                                                                                };

                                 // PASS covers any completed exchange; the commit's own outcome is
                                 // only in payload.Status.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program commit task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout maps to FAIL with Error set, kept apart from the
                                // CANCELED result.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program commit task timed out"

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
                        // Passes the queue's cancellation on to the pending commit request.
                        args.Cancel();
                    }
                );

                // Subscribed before the write so that cancellation raised straight after the call
                // still reaches this request.
                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // The call returns once the write is started; the callback runs later from
                // replyHandler.
                commsObject.CoreVbf.ProgramCommands.WriteProgramCommitAsync( TimeOut, args );
            }
        #endregion
    }
}
