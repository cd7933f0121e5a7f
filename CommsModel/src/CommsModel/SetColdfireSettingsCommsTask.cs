/*
 * Sends new Coldfire network settings to the device and, after the device accepts them, records
 * them as the comms object's current settings. The settings are given at construction and held
 * until ExecuteTask writes them. Reply and cancel handlers are attached first and each removes
 * itself when it fires, while cancelling the queue token cancels the pending request.
 */
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.ColdfireCommands;

namespace CommsModel
{
    internal sealed class SetColdfireSettingsCommsTask : ICommsTask
    {
        /// <summary>
        /// The same value is both written to the device and stored on success.
        /// </summary>
        readonly ColdfireData dataToSet;
        internal SetColdfireSettingsCommsTask(ColdfireData dataToSet)
        {
            this.dataToSet = dataToSet;
            TimeOut = 10000;
        }

        public int TimeOut
        {
            get;
            set;
        }

        public void ExecuteTask(CommsObjectState commsObject, System.Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {

            var args = new ColdfirePacketEventArgs();
            ColdfirePacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

            replyHandler = (replyResult, replyResultArgs) =>
                {
                    replyResultArgs.ReplyHandlerEvent -= replyHandler;
                    cancelToken.CanceledEvent -= cancelHandler;

                    if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                    {
                        // Updated only after SUCCEEDED, so the cached settings never show values
                        // the device has not accepted.
                        commsObject.ColdfireSettings = dataToSet;
                        handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else if (replyResult == PacketEventArgs.Result.CANCELLED)
                    {
                        handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload { Cancelled = true, InfoString = "Set coldfire settings task cancelled" });
                    }
                    else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                    {
                        handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload { Error = true, InfoString = "Set coldfire settings task timed out" });
                    }
                };

            cancelHandler = (reason) =>
                {
                    cancelToken.CanceledEvent -= cancelHandler;

                    args.Cancel();
                };

            cancelToken.CanceledEvent += cancelHandler;
            args.ReplyHandlerEvent += replyHandler;

            // The data is passed straight through; this task does not check it.
            commsObject.CoreVbf.ColdfireCommands.WriteSetColdfireNetConfigAsync(dataToSet, TimeOut, args);            
        }
    }
}
