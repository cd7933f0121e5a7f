/*
 * Requests the default flash entries for a chosen set of flash IDs and returns them in a
 * FlashTableCommsTaskResultPayload. The IDs are copied at construction and sent with the timeout
 * in one asynchronous request. A reply listener and a cancellation listener are attached before
 * sending. The reply listener detaches both, then maps SUCCEEDED to PASS with the entries,
 * CANCELLED to CANCELED and TIMED_OUT to FAIL, each with an info string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   /// <summary>
   /// Gets flash entries from the default table
   /// </summary>
   internal class GetFlashDefaultsCommsTask : ICommsTask
   {
      private readonly List<ushort> flashIDs;

      public GetFlashDefaultsCommsTask( IEnumerable<UInt16> flashIds, int timeout = 10000 )
      {
         // ToList takes a snapshot of the IDs, so later changes to the caller's sequence do not
         // alter the request, and a null sequence throws here rather than at execution.
         this.flashIDs = flashIds.ToList();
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
            cancelToken.CanceledEvent -= cancelHandler;

            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               // Entries are copied one by one into the payload's own list, so the handler gets a
               // new list rather than the reply's collection.
               FlashTableCommsTaskResultPayload result = new FlashTableCommsTaskResultPayload();
               foreach ( BlackfinFlashEntry entry in replyResultArgs.FlashTable.FlashEntries )
               {
                  result.Entries.Add( entry );
               }

               handler( CommsTaskResult.PASS, result );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Flash get default entries task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Flash get default entries task timed out" } );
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

         // Listeners are attached before the request is written, so a reply or cancellation raised
         // during or right after the call is not missed.
         cancelToken.CanceledEvent += cancelHandler;
         args.ReplyHandlerEvent += replyHandler;

         commsObject.CoreVbf.FlashTableCommands.WriteGetDefaultEntriesAsync( this.flashIDs, TimeOut, args );
      }
   }
}
