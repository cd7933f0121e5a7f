/*
 * Sends one single-shot stream request, given at construction, to the device and reports the
 * outcome to the handler with a standard payload. ExecuteTask attaches reply and cancellation
 * listeners to a new packet-args object, then passes the stored request and the timeout to the
 * asynchronous stream write. The reply listener detaches both listeners and maps SUCCEEDED to
 * PASS, CANCELLED to CANCELED and TIMED_OUT to FAIL; nothing is stored on the comms object.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   internal sealed class WriteSingleShotStreamRequestCommsTask : ICommsTask
   {
      /// <summary>
      /// Held by reference and sent unchanged each time ExecuteTask runs.
      /// </summary>
      private readonly StreamData streamRequest;
      
      internal WriteSingleShotStreamRequestCommsTask( StreamData streamRequest )
      {
         this.streamRequest = streamRequest;
         this.TimeOut = 10000;
      }
      public int TimeOut { get; set; }

      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.StreamCommands.SingleShotStreamPacketEventArgs args =
            new DorlaTia.BlackfinCore.StreamCommands.SingleShotStreamPacketEventArgs();

         // Assigned null first, so the lambda below can unsubscribe itself by name.
         DorlaTia.BlackfinCore.StreamCommands.SingleShotStreamPacketEventArgs.ReplyHandler replyHandler = null;
         CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

         replyHandler = ( replyResult, replyArgs ) =>
         {
            //always be careful to remove the event listeners when exiting the task!
            replyArgs.ReplyHandlerEvent -= replyHandler;
            cancelToken.CanceledEvent -= cancelHandler;

            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload() );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true,  InfoString = "Write single shot stream request task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Write single shot stream request task task timed out" });
            }

         };

         cancelHandler = ( reason ) =>
         {
            //stop listening
            cancelToken.CanceledEvent -= cancelHandler;
            //signal to our packet args that we need to cancel:
            //it will handle the task completed handler being called with the cancelled result
            args.Cancel();
         };

         // Attached before the stream write, so a reply raised during the call still finds its
         // listener.
         args.ReplyHandlerEvent += replyHandler;
         cancelToken.CanceledEvent += cancelHandler;

         commsObject.CoreVbf.StreamCommands.WriteSingleStreamRequestAsync( this.streamRequest, this.TimeOut, args );
      }
   }
}
