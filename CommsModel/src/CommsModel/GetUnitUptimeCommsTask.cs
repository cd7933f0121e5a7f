/*
 * Sends one single-shot stream request for the diagnostics table and reports to the supplied
 * callback whether a reply came back, was cancelled or timed out. ExecuteTask builds the request,
 * creates a reply handler and a cancellation handler that each unhook the other, subscribes both,
 * and only then starts the asynchronous write. The result reaches the caller later, from whatever
 * raises the reply event, not as a return value. On success the callback gets an empty standard
 * payload, so only the outcome of the exchange is reported.
 */
using System;
using DorlaTia.BlackfinCore;


namespace CommsModel
{
    internal sealed class GetUnitUptimeCommsTask : ICommsTask
    {      
        public GetUnitUptimeCommsTask()
        {
            // Default wait handed unchanged to the stream write; because TimeOut is read only when
            // ExecuteTask issues the write, a caller may change it any time before that.
            TimeOut = 10000;
        }

        #region ICommsTask Members

            public int TimeOut { get; set; }

            public void ExecuteTask (   CommsObjectState commsObject, 
                                        Action<CommsTaskResult, ICommsTaskResultPayload> handler,
                                        CommsTaskQueueCancellationToken cancelToken)
            {
                // Package up single shot stream
                StreamData streamData = new StreamData( true, 
                                                        "Diagnostic Table",
                                                        (byte)Commands.DIAGNOSTICS,
                                                        (byte)DiagnosticTableSubCommands.TABLE_STREAM,
                                                        (byte) 8,
                                                        (byte) 3,
                                                        (byte) 1,
                                                        1200);

                // A new args object is made for each call; it owns this request's reply event and
                // is the object the cancel handler cancels.
                StreamCommands.SingleShotStreamPacketEventArgs streamArgs = new StreamCommands.SingleShotStreamPacketEventArgs();

                // Declared ahead of the reply handler so the reply lambda can capture this
                // variable and unhook it; the delegate is assigned further down, and the closure
                // sees that assigned value when it runs.
                CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = default( CommsTaskQueueCancellationToken.CanceledDelegate );

                // Create the event handler
                StreamCommands.SingleShotStreamPacketEventArgs.ReplyHandler replyHandler = default( StreamCommands.SingleShotStreamPacketEventArgs.ReplyHandler );
                // Split from its default declaration because a C# lambda cannot refer to the local
                // it is initialising, and this handler has to unsubscribe itself.
                replyHandler = new StreamCommands.SingleShotStreamPacketEventArgs.ReplyHandler
                (
                    (result, replyResultArgs) =>
                    {
                        // Remove event handler
                        replyResultArgs.ReplyHandlerEvent -= replyHandler;
                        // Once a reply arrives the cancel handler is removed, so a later
                        // cancellation of the token no longer calls Cancel on a request that has
                        // already finished.
                        cancelToken.CanceledEvent -= cancelHandler;

                        switch( result )
                        {
                            case PacketEventArgs.Result.SUCCEEDED:
                            {
                                // Success reports PASS with an empty payload; nothing from
                                // replyResultArgs is passed on.
                                handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload(){} );
                                break;
                            }

                            case PacketEventArgs.Result.CANCELLED:
                            {
                                // Cancellation and timeout are told apart both by the result code
                                // and by which flag, Cancelled or Error, the payload sets.
                                handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload()
                                                                   {
                                                                        Cancelled = true,
                                                                        InfoString = "Get unit up time task cancelled"
                                                                   } );
                                break;
                            }

                            case PacketEventArgs.Result.TIMED_OUT:
                            {
                                // A timeout maps to FAIL, not CANCELED, with Error set and a
                                // message naming this task.
                                handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload()
                                                               {
                                                                   Error = true,
                                                                   InfoString = "Get unit up time task timed out"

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
                        // The handler removes itself first, so this request responds to the
                        // token's CanceledEvent at most once.
                        cancelToken.CanceledEvent -= cancelHandler;
                        // Cancelling the args is the only link from the queue's token to the
                        // pending write.
                        streamArgs.Cancel();
                    }
                );

                // Both handlers are hooked before the write starts, so a reply or cancellation
                // that arrives straight after the call is not missed.
                cancelToken.CanceledEvent += cancelHandler;

                // Add event handler to listen successful working result.
                streamArgs.ReplyHandlerEvent += replyHandler;
                // Returns as soon as the write is issued; the outcome is delivered later through
                // replyHandler.
                commsObject.CoreVbf.StreamCommands.WriteSingleStreamRequestAsync( streamData, TimeOut, streamArgs );
                
            }
        
        #endregion
    }
}
