/*
 * Writes a set of flash table entries to the device and, once the device confirms, copies them
 * into the comms object's local flash entries. It derives from SingleAllowableCallCommsTask, so
 * each instance may run only once unless ResetCalledState is called between runs. The entries are
 * turned into a list for the asynchronous write; on success the reply listener upserts each one,
 * and otherwise it reports CANCELED or FAIL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   internal sealed class SetFlashCommsTask : SingleAllowableCallCommsTask
   {
      /// <summary>
      /// Stored as given, not copied, and enumerated again on success, so a lazily built or
      /// later-changed sequence can differ between what was sent and what is upserted.
      /// </summary>
      private readonly IEnumerable<BlackfinFlashEntry> flashEntries;

      internal SetFlashCommsTask( IEnumerable<BlackfinFlashEntry> flashEntries )
      {
         this.flashEntries = flashEntries;
         this.TimeOut = 10000;
      }

      public override int TimeOut { get; set; }

      public override void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         //this checks the alreadyCalled flag and throws if this is not the first call
         base.ExecuteTask( commsObject, handler, cancelToken );

         // Because the base call throws InvalidOperationException on a repeat run, a second call
         // fails before any listener is attached or any packet is sent.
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
               // Local state is updated only after SUCCEEDED, so a cancelled or timed-out write
               // leaves the comms object's flash entries unchanged.
               foreach ( BlackfinFlashEntry e in flashEntries )
               {
                  commsObject.UpsertFlashEntry( e );
               }

               handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload() );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Set Flash comms task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Set flash comms task timed out" } );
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

         args.ReplyHandlerEvent += replyHandler;
         cancelToken.CanceledEvent += cancelHandler;

         commsObject.CoreVbf.FlashTableCommands.WriteSetFlashTableEntriesAsync( flashEntries.ToList(), this.TimeOut, args );
      }
   }
}
