/*
 * Sends a reset command for the IP board, with a delay byte, and reports to the callback whether
 * the command was answered, cancelled or timed out. ExecuteTask wires a reply handler and a
 * cancellation handler that unhook each other, subscribes both, then starts the asynchronous reset
 * write through CoreVbf.ResetUnitCommands. Success carries an empty standard payload.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class ResetIPBoardCommsTask : ICommsTask
    {      
        public ResetIPBoardCommsTask()
        {
            // Fixed default timeout; there is no constructor parameter, but TimeOut can still be
            // set before execution.
            TimeOut = 10000;
        }

        #region ICommsTask Members
            /// <summary>
            /// Sent unchanged with the reset command; if never assigned it is 0.
            /// </summary>
            public Byte Delay { get; set;}

            public int TimeOut { get; set; }

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken)
            {
                // Per-call args object holding this reset request's reply event.
                ResetUnitCommands.ResetUnitPacketEventArgs args = new ResetUnitCommands.ResetUnitPacketEventArgs();

                // Declared first so the reply lambda can capture and remove it; the delegate is
                // assigned below.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ResetUnitCommands.ResetUnitPacketEventArgs.ReplyHandler replyHandler = default( ResetUnitCommands.ResetUnitPacketEventArgs.ReplyHandler );
                replyHandler = new ResetUnitCommands.ResetUnitPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Unhooked on reply so a later cancellation of the token does not reach a
                        // finished reset.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {
                                // Success reports PASS with an empty payload; nothing from the
                                // reply is passed on.
                                handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload(){} );
                                break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Reset IP board task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout reports FAIL with Error set.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Reset IP board task timed out"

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
                        // Forwards the token's cancellation to the pending reset request.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Delay and TimeOut are read here, after both handlers are subscribed, so an
                // immediate reply is caught.
                commsObject.CoreVbf.ResetUnitCommands.WriteResetIPBoardAsync( Delay, TimeOut, args );
            }
        
        #endregion
    }
}
