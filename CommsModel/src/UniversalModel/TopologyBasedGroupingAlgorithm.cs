/*
 * Discovers how networked devices are grouped under masters. GatherGroupingsInformation runs a
 * topology task on all devices and, when that passes, a world-info task on the devices that need
 * it, reporting through the caller's handler. It also records the device set for later use.
 * ExtractGroupings must be called afterwards: it builds a tree rooted at the local unit, walks it
 * while splitting devices into groups at master units, and checks the result against the non-tool
 * device count gathered earlier.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CommsModel;
using DorlaTia.BlackfinCore;
using System.Runtime.CompilerServices;

namespace UniversalModel
{
    /// <summary>
    /// Algorithm that uses topology to generate causal connections between Blackfin devices,
    /// and organizes those devices into VirtualBlackfinGroups
    /// </summary>
    sealed class TopologyBasedGroupingAlgorithm : INetworkGroupingAlgorithm
    {
        /// <summary>
        /// Set by each GatherGroupingsInformation call and read by ExtractGroupings, so extraction
        /// reflects the most recent gather.
        /// </summary>
        private IEnumerable<CommsObjectState> m_commsObjects;
        private CommsManager m_commsManager;

        #region Public functions

        public void GatherGroupingsInformation(CommsManager commsManager,
            IEnumerable<CommsObjectState> commsObjects,
            Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>> > handler)
        {
            m_commsObjects = commsObjects;
            m_commsManager = commsManager;

            // The list is reused across calls, so it is cleared before being refilled;
            // ExtractGroupings compares the group totals against its count.
            commsObjectsMinusTools.Clear();

            foreach (CommsObjectState cos in m_commsObjects)
            {
                if (cos.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    commsObjectsMinusTools.Add(cos);
                }
            }

            // Setup the queue
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> queue =
                new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            

            // Beofre using each commsobject, make the data structure is loaded

            foreach (CommsObjectState cos in commsObjects)
            {
                // reset their data blocks
                cos.Topology = new TopologyData();
                // The reset runs over every object, tools included, so results from an earlier
                // gather are not mixed into this one.
                cos.CoreVbf.PrepareForTopology();
            }

            // Gather topology

            queue.AddTask(new GetTopologyCommsTask());

            try
            {
                // The callback chains the second stage. The handler receives either the world-info
                // outcome or, when that stage is skipped or topology did not pass, the topology
                // outcome.
                m_commsManager.ExecuteCommsTaskQueue(queue, m_commsObjects,
                    delegate(CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> resultData)
                    {
                        if (commsResult == CommsTaskResult.PASS)
                        {
                            // Setup the queue
                            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> worldInfoQueue =
                                new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();

                            // Gather world info

                            worldInfoQueue.AddTask(new GetWorldInfoCommsTask());

                            List<CommsObjectState> filteredObjects = new List<CommsObjectState>();

                            try
                            {
                                foreach (CommsObjectState cos in commsObjects)
                                {
                                    // World info is gathered only from non-tool devices that are
                                    // neither CAN IO modules nor SDI gateways.
                                    if (cos.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL &&
                                        !BuildVersionValidator.IsCANIOModule(cos.BuildVersion) &&
                                        !BuildVersionValidator.VerifySDIGatewayNetworkUnitVersion(cos.BuildVersion, 0))
                                    {
                                        filteredObjects.Add(cos);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // A failure while filtering is reported as FAIL, with the same
                                // message attached to every gathered object, and the world-info
                                // stage is not run.
                                Dictionary<CommsObjectState, List<string>> processException = new Dictionary<CommsObjectState, List<string>>();

                                foreach (CommsObjectState cos in m_commsObjects)
                                {
                                    processException.Add(cos, new List<string> { "Exception on Topology filtering" });
                                }

                                handler(CommsTaskResult.FAIL, processException);
                                return;
                            }

                            if (filteredObjects.Count > 0)
                            {
                                try
                                {
                                    // The caller's handler is passed straight through, so this
                                    // queue calls it with the world-info results.
                                    m_commsManager.ExecuteCommsTaskQueue(worldInfoQueue, filteredObjects, handler);
                                }
                                catch (Exception)
                                {
                                    // Same reporting shape as the filtering failure, with a
                                    // message naming the world-info stage.
                                    Dictionary<CommsObjectState, List<string>> processException = new Dictionary<CommsObjectState, List<string>>();

                                    foreach (CommsObjectState cos in m_commsObjects)
                                    {
                                        processException.Add(cos, new List<string> { "Exception on Topology World info" });
                                    }

                                    handler(CommsTaskResult.FAIL, processException);
                                }
                            }
                            else
                            {
                                // In the weird case that the network is just Tools, create the same "result" the world info task would and pass that info along

                                handler(commsResult, resultData);
                                return;
                            }
                        }
                        else
                        {
                            // A topology result other than PASS goes to the handler unchanged, and
                            // no world-info task runs.
                            handler(commsResult, resultData);
                        }

                    });
            }
            catch (Exception)
            {
                // Covers exceptions thrown out of the outer ExecuteCommsTaskQueue call; each
                // object gets one message and the handler sees FAIL.
                Dictionary<CommsObjectState, List<string>> processException = new Dictionary<CommsObjectState, List<string>>();

                foreach (CommsObjectState cos in m_commsObjects)
                {
                    processException.Add(cos, new List<string> { "Exception on Topology" });
                }

                handler(CommsTaskResult.FAIL, processException);
            }

        }


        public List<VirtualBlackfinGroupModel> ExtractGroupings()
        {
            // The tree is rooted at the unit flagged as local, and without such a unit extraction
            // cannot start. If GatherGroupingsInformation has never run, m_commsObjects is null
            // and FirstOrDefault throws ArgumentNullException.
            CommsObjectState localBlackfin = m_commsObjects.FirstOrDefault(obj => obj.IsLocalUnit);

            if (localBlackfin == null) throw new InvalidOperationException("No local device found");

            NetworkTopology.NetworkTopologyNode firstNode = NetworkTopology.CreateTree(m_commsManager, localBlackfin);

            return ExtractGroupings(firstNode, m_commsObjects);
        }

        #endregion Public functions
        #region Private functions

        /// <summary>
        /// Extract a groupings of virtual blackfins using the given tree of network nodes.
        /// </summary>
        /// <param name="commsObjects">the comms object states associated with the networknodes in the tree</param>
        /// <returns>the list of virtual blackfin groups</returns>
        private List<VirtualBlackfinGroupModel> ExtractGroupings(NetworkTopology.NetworkTopologyNode firstNode,
                                                                 IEnumerable<CommsObjectState> commsObjects)
        {
            // Returns null, not an empty list, whenever a check fails: a group without a master,
            // or a mismatch between the grouped non-tool units and the gathered non-tool count.
            List<VirtualBlackfinGroupModel> groups = new List<VirtualBlackfinGroupModel>();

            VirtualBlackfinGroupModel group = new VirtualBlackfinGroupModel();
            // The walk appends every group it splits off as it goes. The root group is appended
            // last, after the recursion finishes, so the list order has no meaning until the sort
            // below.
            ExtractGroups(firstNode, group, groups);

            groups.Add(group);

            // Check to make sure that each group has a Master

            if (groups.Any(vbg => vbg.Master == null)) return null;

            // Groups are ordered by their master's CAN ID; the null-master check above ensures
            // Master is set here.
            groups.Sort(delegate(VirtualBlackfinGroupModel x, VirtualBlackfinGroupModel y)
            {
                return x.Master.CanID.CompareTo(y.Master.CanID);
            });

            foreach (VirtualBlackfinGroupModel cgm in groups)
            {
                cgm.PrintDebugInfo();
            }



            // This is an important check.  If the network is all Tools, we won't find any groups, and we should return null.
            if (groups.Count == 0)
            {
                return null;
            }

            // Check to make sure that the sum of all VBFs in the groups is equal to the number of connected units.

            if (groups.Sum(o => o.AllUnitsMinusTools.Count) != commsObjectsMinusTools.Count())
            {
                // Example: five gathered objects with one tool give an expected count of four; if
                // the tree reaches only three non-tool units across all groups, the result is
                // null.
                return null;
            }

            return groups;
        }

        // Groups should be flat
        private void ExtractGroups(NetworkTopology.NetworkTopologyNode topology,
            VirtualBlackfinGroupModel group,
            List<VirtualBlackfinGroupModel> groups)
        {
            CommsObjectState currentCos = topology.CommsObject;

            // Every visited node joins the group passed in, so group membership follows the path
            // of the recursion.
            group.AddVirtualBlackfin(currentCos);

            // Run through children and check for masters.  if There is an uncoupled master make it the master of the current group

            foreach (List<NetworkTopology.NetworkTopologyNode> childSet in topology.Children)
            {
                foreach (NetworkTopology.NetworkTopologyNode node in childSet)
                {
                    // Child nodes with no comms object are skipped together with their whole
                    // subtree.
                    if (node.CommsObject != null)
                    {
                        if (node.CommsObject.WorldInfo.Master)
                        {
                            // this device is a master

                            if (group.Master == null)
                            {
                                // A master child joins the current group while that group still
                                // has no master. Otherwise it starts a new group, which is filled
                                // recursively from that child and then appended to groups.
                                ExtractGroups(node, group, groups);
                            }
                            else
                            {
                                VirtualBlackfinGroupModel cgm = new VirtualBlackfinGroupModel();
                                ExtractGroups(node, cgm, groups);
                                groups.Add(cgm);
                            }
                        }
                        else
                        {
                            // Non-master children always stay in the caller's group, whatever
                            // depth they sit at.
                            ExtractGroups(node, group, groups);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-tool objects from the last gather; its count is the expected total for the sum check
        /// in ExtractGroupings.
        /// </summary>
        private List<CommsObjectState> commsObjectsMinusTools = new List<CommsObjectState>();

        #endregion Private functions
    }
}
