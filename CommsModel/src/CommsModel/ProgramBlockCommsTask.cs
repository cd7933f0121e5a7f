/*
 * Writes one block of program data to the unit and reports, through the callback, whether the unit
 * accepted it. The caller sets Index and Data, then the queue calls ExecuteTask, which wires a
 * reply handler and a cancellation handler that unhook each other before the asynchronous write is
 * issued. On success the reply's Successful flag, not a raw state value, is turned into Ok or
 * Error in a ProgramStatusCommsTaskResultPayload. Cancellation and timeout deliver a standard
 * payload with Cancelled or Error set.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal class ProgramBlockCommsTask : ICommsTask
    {
        public ProgramBlockCommsTask( int timeout = 10000 )
        {
            // Only the timeout is set here; Index and Data keep their defaults of 0 and null until
            // the caller assigns them.
            TimeOut     = timeout;
        }

        #region ICommsTask Members

            public int TimeOut { get; set;}
            /// <summary>
            /// Block number sent with the data; read when ExecuteTask runs, so it must be set
            /// before the task is executed.
            /// </summary>
            public UInt16 Index { get; set;}
            /// <summary>
            /// Bytes for this block, passed by reference to the write call; the array is not copied
            /// here, so changing it before the write finishes affects what is handed over.
            /// </summary>
            public Byte[] Data { get; set; }

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken )
            {             
                // One args object per execution holds the reply event and is what cancellation
                // acts on.
                ProgramCommands.ProgramPacketEventArgs args = new ProgramCommands.ProgramPacketEventArgs();

                // Declared early so the reply lambda can unhook it; the delegate is assigned after
                // the reply handler and captured by variable, not by value.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                ProgramCommands.ProgramPacketEventArgs.ReplyHandler replyHandler = default( ProgramCommands.ProgramPacketEventArgs.ReplyHandler );
                replyHandler = new ProgramCommands.ProgramPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // The cancel handler is removed on any reply so the token cannot cancel
                        // this request once it has finished.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {

                                // Successful true gives Ok and false gives Error; for example a
                                // rejected block still yields PASS below, with Status set to
                                // Error.
                                var payload = new ProgramStatusCommsTaskResultPayload()
                                                                                {
                                                                                    Status = replyResultArgs.Successful ? 
                                                                                                ProgramStatusCommsTaskResultPayload.ProgramStatus.Ok : 
                                                                                                ProgramStatusCommsTaskResultPayload.ProgramStatus.Error
                                                                                };

                                 // PASS reports that a reply arrived; the caller must read Status
                                 // to learn whether the block was accepted.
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
                                // Timeout is reported as FAIL with Error set and a message naming
                                // the block task.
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
                        // Forwards the token's cancellation to this block's pending request.
                        args.Cancel();
                    }
                );

                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                args.ReplyHandlerEvent += replyHandler;
                // Index, Data and TimeOut are read at this moment; handlers are already subscribed
                // so an immediate reply is caught.
                commsObject.CoreVbf.ProgramCommands.WriteProgramBlockLoadAsync( Index, 
                                                                                Data, 
                                                                                TimeOut,
                                                                                args );
            }
        #endregion
    }

}
