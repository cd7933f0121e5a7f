/*
 * Asks the device for its recorded video sessions and storage figures, and keeps them on the task
 * for the caller to read once it completes. ExecuteTask attaches two handlers that each remove
 * themselves: one on the request's event args for the reply, and one on the queue's cancellation
 * token. Only then does it issue the asynchronous write. A successful reply fills the storage
 * properties and appends the sessions before the runner's handler is told PASS. A cancelled or
 * timed-out reply is reported as CANCELED or FAIL with a message.
 */
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VideoCommands;

namespace CommsModel
{
    internal sealed class GetVideoSessionsCommsTask : ICommsTask
    {
        internal GetVideoSessionsCommsTask()
        {
            VideoSessions = new List<VideoSession>();
            DeviceStorageCapacityKB = 0;
            DeviceStorageFreeCapacityKB = 0;

            // In milliseconds. It is passed to the request, and the non-sequential runner also
            // uses it as its wait limit plus a grace period.
            TimeOut = 10000;
        }

        public int TimeOut
        {
            get;
            set;
        }

        public List<VideoSession> VideoSessions
        {
            get;
            private set;
        }

        public uint DeviceStorageCapacityKB
        {
            get;
            private set;
        }

        public uint DeviceStorageFreeCapacityKB
        {
            get;
            private set;
        }

        /// <summary>
        /// Worked out on each read: a capacity of 1000 and free space of 250 give 750. Both inputs
        /// stay 0 until a reply succeeds, so this reads 0 before then.
        /// </summary>
        public uint DeviceStorageUsedCapacityKB
        {
            get
            {
                return DeviceStorageCapacityKB - DeviceStorageFreeCapacityKB;
            }
        }

        public void ExecuteTask(CommsObjectState commsObject, System.Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {

            var args = new VideoSessionPacketEventArgs();
            VideoSessionPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            // Removes itself and the cancel handler first, so a later cancellation of the shared
            // token no longer reaches this finished request.
            replyHandler = (replyResult, replyResultArgs) =>
                {
                    replyResultArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {
                        DeviceStorageCapacityKB = replyResultArgs.StorageCapacityKB;
                        DeviceStorageFreeCapacityKB = replyResultArgs.StorageFreeCapacityKB;

                        // Sessions are appended without clearing, so running the same instance
                        // twice keeps the sessions from both replies.
                        foreach (var session in replyResultArgs.Sessions)
                        {
                            VideoSessions.Add(session);
                        }

                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {                        
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Get video sessions task cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {                        
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Get video sessions task timed out" });
                    }
                };

            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.VideoCommands.WriteGetSessionsAsync(TimeOut, args);
        }

    }
}
