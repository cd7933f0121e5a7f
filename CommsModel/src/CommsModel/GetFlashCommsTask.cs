/*
 * Requests flash table entries from the unit by key ID, merges the returned entries into
 * CommsObjectState and hands them to the queue callback in their own payload. The IDs given to the
 * constructor are only enumerated when ExecuteTask runs, where each becomes a BlackfinFlashEntry
 * with just KeyID set. The request is asynchronous. The reply handler later upserts each entry,
 * builds a FlashTableCommsTaskResultPayload and reports PASS, or reports CANCELED or FAIL with a
 * standard payload.
 */
using System;
using System.Collections.Generic;
using static DorlaTia.BlackfinCore.FlashTableCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetFlashCommsTask : ICommsTask
    {
        /// <summary>
        /// Kept as given, not copied, so a lazy or later-changed sequence is read at execution
        /// time. An empty one still sends a request with no entries.
        /// </summary>
        private readonly IEnumerable<ushort> flashIDs;

        /// <summary>
        /// Constructor
        /// </summary>
        internal GetFlashCommsTask(IEnumerable<ushort> flashIDs)
        {
            this.flashIDs = flashIDs;

            // initialise time out to a default value
            TimeOut = 10000;
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        #region ICommsTask Members

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var flashTablePacketEventArgs = new FlashTablePacketEventArgs();

            FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyResultArgs) =>
            {
                // Detaches through the reply args rather than the local flashTablePacketEventArgs.
                // The cancel handler is dropped too, so a late cancellation cannot reach a
                // finished request.
                replyResultArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    // Update the Flash entries in the CommsObjectState.
                    foreach (var flashEntry in replyResultArgs.FlashTable.FlashEntries)
                        commsObject.UpsertFlashEntry(flashEntry);

                    // add to the task result payload
                    var resultPayload = new FlashTableCommsTaskResultPayload();
                    // The same reply entries are walked a second time so the callback gets them in
                    // its own payload, separate from the upserts above; e.g. three returned
                    // entries give three upserts and three adds here.
                    foreach (var flashEntry in replyResultArgs.FlashTable.FlashEntries)
                        resultPayload.Entries.Add(flashEntry);

                    handler(CommsTaskResult.PASS, resultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get Flash task cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get flash task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            // Each requested ID becomes an entry carrying only KeyID; e.g. IDs {5, 9} send two
            // entries with KeyID 5 and 9.
            var flashEntries = new List<BlackfinFlashEntry>();
            foreach (var flashID in flashIDs)
                flashEntries.Add(new BlackfinFlashEntry { KeyID = flashID });
            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                flashTablePacketEventArgs.Cancel();
            };
            cancelToken.CanceledEvent += cancelHandler;
            flashTablePacketEventArgs.ReplyHandlerEvent += replyHandler;
            commsObject.CoreVbf.FlashTableCommands.WriteGetFlashTableEntriesAsync(flashEntries, TimeOut, flashTablePacketEventArgs);
        }

        #endregion
    }
}
