/*
 * Reads the list of video schedules from the unit and keeps them on the task in VideoSchedules
 * rather than in CommsObjectState. ExecuteTask attaches a self-removing reply handler and a cancel
 * handler to one VideoSchedulePacketEventArgs and starts WriteGetSchedulesAsync with TimeOut. On
 * success each returned schedule is appended and PASS is reported. Cancelled and timed-out replies
 * report CANCELED or FAIL and add nothing.
 */
using System;
using System.Collections.Generic;
using static DorlaTia.BlackfinCore.VideoCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetVideoSchedulesCommsTask : ICommsTask
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal GetVideoSchedulesCommsTask()
        {
            // Created once in the constructor and never cleared, so executing the same instance
            // twice appends the second reply's schedules after the first.
            VideoSchedules = new List<VideoSchedule>();

            // initialise time out to a default value
            TimeOut = 10000;
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        #region ICommsTask Members

        public List<VideoSchedule> VideoSchedules { get; private set; }

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new VideoSchedulePacketEventArgs();

            VideoSchedulePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                // Both handlers come off before reporting, so a cancellation raised after this
                // reply cannot cancel a finished packet.
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    // Appended one by one; e.g. a reply with two schedules after an earlier run
                    // with three leaves five in the list.
                    foreach (var schedule in replyResultArgs.Schedules)
                    {
                        VideoSchedules.Add(schedule);
                    }
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get video schedules task cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get video schedules task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                args.Cancel();
            };
            
            // Subscriptions are made before the write so a reply or cancel raised during the call
            // still reaches the handlers.
            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;
            commsObject.CoreVbf.VideoCommands.WriteGetSchedulesAsync(TimeOut, args);
        }

        #endregion
    }
}
