/*
 * Switches a device's LEDs between flashing and off by sending one of two debug commands, chosen
 * by the flag given at construction, and maps the asynchronous reply to a pass, cancel or fail
 * result for the handler. A cancellation from the queue's token calls Cancel on the pending
 * request's event args, while the handler itself is called only from the reply handler.
 */
using System;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.DebugCommands;
using UniversalModel;

namespace CommsModel
{
    /// <summary>
    /// Comms task used to control the flashing of the LEDs - the task either turns the flashing LEDs on or turns the LEDs off
    /// </summary>
    internal sealed class FlashLEDsCommsTask : ICommsTask
    {
        /// <summary>
        /// The true initializer is always replaced by the constructor argument: true selects the
        /// flash command, false the LED-off command.
        /// </summary>
        private readonly bool onOff = true;

        internal FlashLEDsCommsTask(bool on)
        {
            onOff = on;
            // Default wait given to either LED command; TimeOut can be changed before ExecuteTask
            // runs.
            TimeOut = 10000;
        }

        public int TimeOut { get; set; }
        
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var debugResults = new DebugPacketEventArgs();
            DebugPacketEventArgs.ReplyHandler reply = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            reply = (PacketEventArgs.Result result, DebugPacketEventArgs resultArgs) =>
            {
                // Each handler removes itself, and the reply also removes the cancel handler, so a
                // late cancellation cannot act on a request that has already answered.
                debugResults.ReplyHandlerEvent -= reply;
                cancelToken.CanceledEvent -= cancelHandler;

                switch (result)
                {
                    case PacketEventArgs.Result.SUCCEEDED:
                        handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                        break;
                    case PacketEventArgs.Result.CANCELLED:
                        handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "flash LEDs task cancelled" });
                        break;
                    case PacketEventArgs.Result.TIMED_OUT:
                        handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "flash LEDs task timed out" });
                        break;
                }
            };

            cancelHandler = (string reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                debugResults.Cancel();
            };

            cancelToken.CanceledEvent += cancelHandler;
            debugResults.ReplyHandlerEvent += reply;
            if (onOff == true)
            {
                commsObject.CoreVbf.DebugCommands.WriteFlashLEDsAsync(TimeOut, debugResults);
            }
            else
            {
                commsObject.CoreVbf.DebugCommands.WriteTurnOffLEDsAsync(TimeOut, debugResults);
            }
        }
    }
}
