/*
 * Reads the default flash table from the device, with no ID filter, and returns its entries in a
 * FlashTableCommsTaskResultPayload. ExecuteTask wires a reply listener and a cancellation listener
 * to a fresh packet-args object, then issues the asynchronous read; the reply listener detaches
 * both before mapping the outcome. SUCCEEDED yields PASS with every entry copied from the reply's
 * flash table, CANCELLED yields CANCELED and TIMED_OUT yields FAIL.
 */
using System;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   /// <summary>
   /// Gets flash entries from the default table
   /// </summary>
   class GetFlashDefaultsTableCommsTask : ICommsTask
   {
      /// <summary>
      /// The timeout defaults to 10000 and is passed unchanged to the read request.
      /// </summary>
      public GetFlashDefaultsTableCommsTask( int timeout = 10000 )
      {
         this.TimeOut = timeout;
      }
      public int TimeOut { get; set; }
      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs args =
            new DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs();

         DorlaTia.BlackfinCore.FlashTableCommands.FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
         CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

         replyHandler = ( replyResult, replyResultArgs ) =>
         {
            //always be careful to remove the event listeners when exiting the task!
            replyResultArgs.ReplyHandlerEvent -= replyHandler;
            // Removing the cancel listener here stops a late cancellation from calling args.Cancel
            // on a task that already has its result.
            cancelToken.CanceledEvent -= cancelHandler;

            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               FlashTableCommsTaskResultPayload result = new FlashTableCommsTaskResultPayload();
               foreach ( BlackfinFlashEntry entry in replyResultArgs.FlashTable.FlashEntries )
               {
                  result.Entries.Add( entry );
               }

               handler( CommsTaskResult.PASS, result );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Flash get default table task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Flash get default table task timed out" } );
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

         // Unlike GetFlashDefaultsCommsTask, no ID list is passed, so the request is not limited
         // to chosen entries.
         commsObject.CoreVbf.FlashTableCommands.WriteGetDefaultIndiciesAsync( TimeOut, args );
      }
   }
}
