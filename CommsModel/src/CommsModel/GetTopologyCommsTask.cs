/*
 * Fetches the unit's topology and merges it into CommsObjectState.Topology, adding only links not
 * already present. The TimeOut property is split: writes go to actualTimeout, which ExecuteTask
 * passes to WriteGetTopology, while reads return -1. The reply handler checks cancellation before
 * success, so a reply that arrives after the token was cancelled is reported as CANCELED and
 * merges nothing.
 */
using System;
using static DorlaTia.BlackfinCore.TopologyCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    internal sealed class GetTopologyCommsTask : ICommsTask
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GetTopologyCommsTask()
        {
            TimeOut = 5000;
        }

        /// <summary>
        /// Holds the timeout actually sent with the request: 5000 unless changed through the
        /// TimeOut setter.
        /// </summary>
        private int actualTimeout;
        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut
        {
            get
            {
                // Reads always return -1 whatever was set, so code reading TimeOut through
                // ICommsTask never sees actualTimeout.
                return -1;
            }
            set
            {
                actualTimeout = value;
            }
        }

        #region ICommsTask Members

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, 
            CommsTaskQueueCancellationToken cancelToken)
        {
            var args = new TopologyPacketEventArgs();

            TopologyPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            replyHandler = (replyResult, replyArgs) =>
            {
                replyArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                // Checking cancelToken.Canceled too means a SUCCEEDED reply that races a
                // cancellation is still reported as CANCELED.
                if (replyResult == PacketEventArgs.Result.CANCELLED || cancelToken.Canceled)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get Topology cancelled"
                    };
                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (replyResult == PacketEventArgs.Result.SUCCEEDED)
                {
                    if (commsObject.Topology == null)
                    {
                        // Created on the first successful reply when none exists, so the merge
                        // below has a target.
                        commsObject.Topology = new DorlaTia.BlackfinCore.TopologyData();
                    }

                    foreach(var kvp in replyArgs.Topology.m_data)
                    {
                        foreach (var to in kvp.Value)
                        {
                            // Contains makes the merge a union per key: with existing [2] and
                            // reply [2, 3], the list becomes [2, 3], so repeated runs add no
                            // duplicates.
                            if (!commsObject.Topology.m_data[kvp.Key].Contains(to))
                                commsObject.Topology.m_data[kvp.Key].Add(to);
                        }
                    }

                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get Topology timed out"
                    };
                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            };

            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                args.Cancel();
            };

            args.ReplyHandlerEvent += replyHandler;
            cancelToken.CanceledEvent += cancelHandler;

            commsObject.CoreVbf.TopologyCommands.WriteGetTopology(actualTimeout, args);
        }

        #endregion
    }
}
