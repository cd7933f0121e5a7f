/*
 * Starts a firmware programming session by sending the image description to the unit and reports
 * whether the unit accepted it. The caller fills the version, address, size, block size,
 * timestamp, checksum and comment properties; ExecuteTask then wires a reply handler and a
 * cancellation handler that unhook each other and passes those values, in that order, to the
 * asynchronous init write. On success the reply's Successful flag becomes Ok or Error in a
 * ProgramStatusCommsTaskResultPayload; cancellation and timeout produce a standard payload with a
 * message.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramInitCommsTask : ICommsTask
    {
        public ProgramInitCommsTask( int timeout = 10000 )
        {
            // Only the timeout is set; every image property keeps its default (0, null) until the
            // caller assigns it.
            TimeOut = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}
            /// <summary>
            /// Version and the properties below are forwarded unchanged and in declaration order to
            /// WriteProgramInitAsync; nothing here checks or derives them, so for example the
            /// checksum must already be computed by the caller.
            /// </summary>
            public VirtualBlackfin.FirmwareVersion Version { get; set; }
            public UInt32 StartAddress { get; set; }
            public UInt32 Size  { get; set; }
            /// <summary>
            /// A ushort, so the block size sent can be at most 65535.
            /// </summary>
            public UInt16 BlockSize { get; set; }
            public UInt32 Timestamp { get; set; }
            public UInt16 Checksum { get; set; }
            /// <summary>
            /// Passed as is; a null string is handed to the write call unchanged.
            /// </summary>
            public string Comments { get; set; }

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             

                // Per-call args object holding this init request's reply event and Successful
                // flag.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared early so the reply lambda can capture and unsubscribe it; its delegate
                // is assigned after the reply handler.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );
                
                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Removing the cancel subscription on reply stops a later cancellation of
                        // the token from reaching a finished init.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {
                                // Successful true maps to Ok, false to Error; the reply's State is
                                // not read by this task.
                                ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = (replyResultArgs.Successful) ? ProgramStatusCommsTaskResultPayload.ProgramStatus.Ok : 
                                                                                                                            ProgramStatusCommsTaskResultPayload.ProgramStatus.Error
                                                                                };

                                 // PASS reports that the exchange completed; whether the unit
                                 // accepted the image description is only in Status.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program init task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout reports FAIL with Error set and a message naming the
                                // init task.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program init task timed out"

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
                        // Forwards the token's cancellation to the pending init request.
                        args.Cancel();
                    }
                );

                // Subscribed before the write so a cancellation right after the call still reaches
                // this request.
                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // All property values are read at this call, so assigning them after ExecuteTask
                // has run has no effect on this request.
                commsObject.CoreVbf.ProgramCommands.WriteProgramInitAsync(   Version,
                                                                             StartAddress,
                                                                             Size,
                                                                             BlockSize,
                                                                             Timestamp,
                                                                             Checksum,
                                                                             Comments,
                                                                             TimeOut,
                                                                             args );
            }
        #endregion
    }
}
