/*
 * Sends a flash reset command to the device and reports the outcome to the handler with a standard
 * payload. ExecuteTask attaches reply and cancellation listeners to a new packet-args object
 * before writing the command; the reply listener removes both and maps SUCCEEDED, CANCELLED and
 * TIMED_OUT to PASS, CANCELED and FAIL. No state on the comms object is changed.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   class ResetFlashCommsTask : ICommsTask
   {
      /// <summary>
      /// Optional timeout, 10000 unless one is given, passed to the reset write.
      /// </summary>
      public ResetFlashCommsTask(int timeout = 10000)
      {
         TimeOut = timeout;
      }

      public int TimeOut { get; set; }

      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs args =
            new DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs ();
         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
         CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null; 
         
         // Both listeners are removed first, so the task holds no subscription on the shared
         // cancellation token once it has a result.
         replyHandler = ( replyResult, replyResultArgs ) =>
         {
            //always be careful to remove the event listeners when exiting the task!
            replyResultArgs.ReplyHandlerEvent -= replyHandler;
            cancelToken.CanceledEvent -= cancelHandler;

            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload() );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Reset flash task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Reset flash task timed out" } );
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

         // Subscribing before WriteFlashResetAsync means an immediate reply still reaches
         // replyHandler.
         cancelToken.CanceledEvent += cancelHandler;
         args.ReplyHandlerEvent += replyHandler;

         commsObject.CoreVbf.FlashTableCommands.WriteFlashResetAsync( TimeOut, args );
      }
   }
}
