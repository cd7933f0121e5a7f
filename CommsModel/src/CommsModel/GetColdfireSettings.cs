/*
 * Queued comms task that asks the device for its Coldfire network configuration and stores the
 * reply on the comms object. ExecuteTask creates a packet-args object, attaches a reply listener
 * and a cancellation listener, then issues the asynchronous request; whichever fires first
 * detaches the listeners. On success the settings are written to commsObject.ColdfireSettings and
 * the handler gets an empty PASS payload, so callers read the data from the comms object rather
 * than from the payload. Cancellation goes through args.Cancel, which comes back as a CANCELLED
 * reply.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   internal sealed class GetColdfireSettings : ICommsTask
   {
      internal GetColdfireSettings()
      {
         // Default timeout handed to the request; callers may change it before ExecuteTask runs.
         TimeOut = 10000;
      }
      public int TimeOut { get; set; }

      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.ColdfireCommands.ColdfirePacketEventArgs args =
            new DorlaTia.BlackfinCore.ColdfireCommands.ColdfirePacketEventArgs();

         // Both delegates are declared as null before they are assigned, so each lambda can refer
         // to itself and to the other when it unsubscribes.
         DorlaTia.BlackfinCore.ColdfireCommands.ColdfirePacketEventArgs.ReplyHandler replyHandler = null;
         CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

         replyHandler = ( replyResult, replyResultArgs ) =>
         {
            //always be careful to remove the event listeners when exiting the task!
            replyResultArgs.ReplyHandlerEvent -= replyHandler;
            cancelToken.CanceledEvent -= cancelHandler;

            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               commsObject.ColdfireSettings = replyResultArgs.ColdfireData;

               handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload() );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get coldfire settings task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get coldfire settings task timed out" } );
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


         cancelToken.CanceledEvent += cancelHandler;
         args.ReplyHandlerEvent += replyHandler;

         commsObject.CoreVbf.ColdfireCommands.WriteGetColdfireNetConfigAsync( TimeOut, args );
      }
   }
}
