/*
 * Sends the flash write-table command to the device and reports the outcome to the handler with a
 * standard payload. It sends no entries of its own. ExecuteTask attaches reply and cancellation
 * listeners to a fresh packet-args object and issues the asynchronous write; the reply listener
 * detaches both before mapping SUCCEEDED, CANCELLED and TIMED_OUT to PASS, CANCELED and FAIL.
 */
using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   internal sealed class WriteFlashCommsTask : ICommsTask
   {
      public WriteFlashCommsTask()
      {
         // Fixed default timeout of 10000, which can be changed through TimeOut before execution.
         this.TimeOut = 10000;
      }

      public int TimeOut { get; set; }

      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs args =
            new DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs();

         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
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
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Write Flash task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Write Flash task timed out" } );
            }

         };

         // The cancel listener removes only itself; the reply listener is removed later, when
         // args.Cancel produces the CANCELLED reply.
         cancelHandler = ( reason ) =>
         {
            //stop listening
            cancelToken.CanceledEvent -= cancelHandler;
            //signal to our packet args that we need to cancel:
            //it will handle the task completed handler being called with the cancelled result
            args.Cancel();
         };

         // Listeners are attached before WriteFlashWriteTableAsync, so no reply raised during the
         // call is lost.
         args.ReplyHandlerEvent += replyHandler;
         cancelToken.CanceledEvent += cancelHandler;

         commsObject.CoreVbf.FlashTableCommands.WriteFlashWriteTableAsync( TimeOut, args );
      }
   }
}
