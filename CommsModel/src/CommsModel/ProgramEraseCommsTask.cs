/*
 * Asks the unit to erase a list of program block addresses and checks the reply against the
 * request. ExecuteTask wires a reply handler and a cancellation handler that unhook each other,
 * subscribes both, then passes BlockAddresses to the asynchronous erase write. When a reply
 * arrives, the addresses the unit reports as erased are compared with the requested ones as sets,
 * and the match decides whether the payload's Status is Ok or Error. Cancellation and timeout
 * return a standard payload with a message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramEraseCommsTask : ICommsTask
    {
        public ProgramEraseCommsTask( int timeout = 10000 )
        {
            // Only the timeout is set; BlockAddresses stays null until the caller assigns a list.
            TimeOut = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}
            /// <summary>
            /// Read twice, once when the write is issued and again when the reply is checked, so
            /// replacing or editing the list between the two changes what the reply is compared
            /// against.
            /// </summary>
            public List<UInt32> BlockAddresses { get; set; }

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // Per-call args object carrying this request's reply event and ErasedBlocks.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared ahead so the reply lambda can capture and remove it; assigned below.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Unhooked on reply so the token can no longer cancel a finished erase.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {
                                // Check the all the requested blocks were erased
                                bool blocksErasedCorrectly = (replyResultArgs.ErasedBlocks.Except( BlockAddresses ).Count() == 0 && BlockAddresses.Except( replyResultArgs.ErasedBlocks ).Count() == 0);

                                ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = blocksErasedCorrectly ? ProgramStatusCommsTaskResultPayload.ProgramStatus.Ok : 
                                                                                                                     ProgramStatusCommsTaskResultPayload.ProgramStatus.Error
                                                                                };

                                 // PASS is sent even when the sets differ; the mismatch shows only
                                 // as Status Error.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program block task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout reports FAIL with Error set.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program block task timed out"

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
                        // Forwards the token's cancellation to the pending erase request.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Both handlers are already subscribed, so an immediate reply is handled; the list
                // reference itself is passed, not a copy.
                commsObject.CoreVbf.ProgramCommands.WriteProgramEraseBlockAsync( BlockAddresses, TimeOut, args );
            }
        #endregion
    }
}
