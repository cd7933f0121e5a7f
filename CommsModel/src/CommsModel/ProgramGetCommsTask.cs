/*
 * Reads a range of program memory from the unit and hands the returned bytes to the callback, and
 * defines the payload type the program-command tasks use for their results. ExecuteTask wires a
 * reply handler and a cancellation handler that unhook each other, subscribes both, then issues an
 * asynchronous read of Length bytes from StartAddress. On success the reply's BlockData is placed
 * in a ProgramStatusCommsTaskResultPayload; cancellation and timeout produce a standard payload
 * with a message.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramGetCommsTask : ICommsTask
    {
        public ProgramGetCommsTask(int timeout = 10000)
        {
            // Only the timeout is set here; StartAddress and Length stay 0 until the caller
            // assigns them.
            TimeOut     = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set; }
            /// <summary>
            /// Read together with Length when ExecuteTask issues the request, so both must be set
            /// before the task runs.
            /// </summary>
            public UInt32 StartAddress { get; set;}
            public UInt16 Length { get; set;}

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // Per-call args object holding the reply event and, after success, BlockData.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared before the reply lambda so it can capture and remove this handler;
                // assigned below.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Removing the cancel handler on reply keeps a later cancellation from
                        // reaching this finished read.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {

                                // Only BlockData is set, so Status keeps the enum default, which
                                // is Busy (0); callers of this task should look at BlockData, not
                                // Status.
                                ProgramStatusCommsTaskResultPayload payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    BlockData = replyResultArgs.BlockData
                                                                                };

                                 // PASS means data arrived; the byte array is passed as returned
                                 // by the reply args.
                                 handler( CommsTaskResult.PASS, payload );
                                 break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Program get task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // Timeout is reported as FAIL with Error set.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Program get task timed out"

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
                        // Forwards the token's cancellation to the pending read.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Handlers are subscribed before this call, so a reply raised immediately is not
                // missed.
                commsObject.CoreVbf.ProgramCommands.WriteProgramGetAsync( StartAddress, 
                                                                          Length,
                                                                          TimeOut,
                                                                          args );
            }
        #endregion
    }

    /// <summary>
    /// Payload to deliver as a result of a program command
    /// </summary>
    internal class ProgramStatusCommsTaskResultPayload: StandardCommsTaskResultPayload
    {
        /// <summary>
        /// Raw State values from program replies are cast straight into this enum, so its numbers
        /// have to match what the unit sends; there is no member for values other than 0, 1 and 8.
        /// </summary>
        internal enum ProgramStatus
        {
            Busy  = 0,
            Ok    = 1,
            Error = 8
        }

        /// <summary>
        /// Filled by the state-based and flag-based program tasks; tasks that do not set it leave
        /// it at Busy.
        /// </summary>
        internal ProgramStatus Status { get; set;}
        /// <summary>
        /// Set only by the program-get task; other tasks leave it null.
        /// </summary>
        internal Byte[] BlockData { get; set;}
    }
}
