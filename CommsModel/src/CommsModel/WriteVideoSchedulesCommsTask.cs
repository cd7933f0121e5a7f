using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   /// <summary>
   /// Sends every schedule in a single packet. Schedules are enumerated each time the task runs.
   /// </summary>
   internal sealed class WriteVideoSchedulesCommsTask : ICommsTask
   {
      internal WriteVideoSchedulesCommsTask( IEnumerable<VideoSchedule> schedules )
      {
         this.VideoSchedules = schedules;
         // Reply timeout in milliseconds.
         this.TimeOut = 10000; 
      }
      public int TimeOut { get; set; }
      public IEnumerable<VideoSchedule> VideoSchedules { get; private set; }

      /// <summary>
      /// This function attempts to write all schedule entries in one communications packet.
      /// </summary>
      public void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         DorlaTia.BlackfinCore.VideoCommands.VideoSchedulePacketEventArgs args =
            new DorlaTia.BlackfinCore.VideoCommands.VideoSchedulePacketEventArgs();
         
         DorlaTia.BlackfinCore.VideoCommands.VideoSchedulePacketEventArgs.ReplyHandler replyHandler = null;
         CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;         

         // Detaches both listeners first, so a later cancel cannot call args.Cancel on a completed
         // request.
         replyHandler = ( replyResult, replyResultArgs ) =>
         {
            //always be careful to remove the event listeners when exiting the task!
            replyResultArgs.ReplyHandlerEvent -= replyHandler;
            cancelToken.CanceledEvent -= cancelHandler;
            
            // A result other than success, cancel or timeout leaves the handler uncalled.
            if ( replyResult == PacketEventArgs.Result.SUCCEEDED )
            {
               // Call back to inform caller that the schedules have been set
               handler( CommsTaskResult.PASS, new StandardCommsTaskResultPayload() );
            }
            else if ( replyResult == PacketEventArgs.Result.CANCELLED )
            {
               handler( CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "write video schedules task cancelled" } );
            }
            else if ( replyResult == PacketEventArgs.Result.TIMED_OUT )
            {
               handler( CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "write video schedules task timed out" } );
            }

         };

         // Cancelling args makes replyHandler report the cancelled outcome.
         cancelHandler = ( reason ) =>
         {
            //stop listening
            cancelToken.CanceledEvent -= cancelHandler;
            //signal to our packet args that we need to cancel:
            //it will handle the task completed handler being called with the cancelled result
            args.Cancel();
         };


         // Listeners are attached before the packet is filled and sent, so no reply can come in
         // unobserved.
         cancelToken.CanceledEvent += cancelHandler;
         args.ReplyHandlerEvent += replyHandler;

         // The schedules are copied into the packet args, so an empty sequence sends an empty
         // schedule list.
         args.Schedules.AddRange( this.VideoSchedules );

         commsObject.CoreVbf.VideoCommands.WriteSetSchedulesAsync( this.TimeOut, args );
      }
   }
}
