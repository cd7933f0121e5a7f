/*
 * Writes a set of flash default entries to a device and reports the outcome through the task
 * handler. ExecuteTask hooks a cancel handler to the shared token and a reply handler to fresh
 * packet args, then starts the asynchronous write. Each handler detaches its own subscriptions
 * when it runs, and the reply handler turns the reply result into a task result and payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.FlashTableCommands;

namespace CommsModel
{
    internal class SetFlashDefaultsCommsTask : ICommsTask
    {
        private readonly List<BlackfinFlashEntry> entries;

        /// <summary>
        /// The entries are copied into a new list here, so later changes to the caller's sequence
        /// do not change what is written; timeout defaults to 10000 and is passed to the write
        /// call.
        /// </summary>
        public SetFlashDefaultsCommsTask(IEnumerable<BlackfinFlashEntry> entries, int timeout = 10000)
        {
            this.entries = entries.ToList();
            this.TimeOut = timeout;
        }

        public int TimeOut { get; set; }

        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new FlashTablePacketEventArgs();

            // Both locals are declared as null first so each lambda can refer to itself and to the
            // other when unsubscribing.
            FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                // Removing both handlers first means a later cancel on the shared token no longer
                // reaches these args once their reply has been handled.
                replyResultArgs.ReplyHandlerEvent -= replyHandler;

                cancelToken.CanceledEvent -= cancelHandler;

                // SUCCEEDED maps to PASS with an empty payload, CANCELLED to CANCELED with
                // Cancelled set, and TIMED_OUT to FAIL with Error set.
                if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.SUCCEEDED)
                {
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.CANCELLED)
                {
                    handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Flash set defaults task cancelled" });
                }
                else if (replyResult == DorlaTia.BlackfinCore.PacketEventArgs.Result.TIMED_OUT)
                {
                    handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Flash set defaults task timed out" });
                }
            };

            cancelHandler = reason =>
            {
                cancelToken.CanceledEvent -= cancelHandler;

                args.Cancel();
            };

            // Both handlers are attached before the write starts, so a reply or cancel that
            // arrives straight away is still seen.
            cancelToken.CanceledEvent += cancelHandler;

            args.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.FlashTableCommands.WriteSetDefaultEntriesAsync(entries, this.TimeOut, args);
        }
    }
}
