/*
 * Holds every unit of a group and sorts it into overlapping role views: master, counting nodes,
 * tools, video units, CAN I/O units and SDI gateways. Each AddVirtualBlackfin call runs
 * RefreshVirtualBlackfinGroup, which sorts all units by CanID and clears and rebuilds every view.
 * The refresh then links a ValCam to the master and has each unit detect its capabilities. The
 * read-only wrappers are created once over the private lists, so a caller holding one sees each
 * rebuild without getting a new collection. SetMastersNodeList and SetVideoIDs write the grouping
 * into flash entries and use Master, which stays null until a refresh finds a master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;
using System.Collections.ObjectModel;

namespace UniversalModel
{
    internal class VirtualBlackfinGroupModel
    {
        /// <summary>
        /// The source list; after each refresh it is sorted by CanID, and every other list is
        /// rebuilt from it.
        /// </summary>
        private readonly List<CommsObjectState> m_allVirtualBlackfins;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyAllVirtualBlackfins;
        internal ReadOnlyCollection<CommsObjectState> AllVirtualBlackfins
        {
            get
            {
                return m_readOnlyAllVirtualBlackfins;
            }
        }

        /// <summary>
        /// Set by a refresh to the last unit in CanID order that WorldInfo flags as master and is
        /// not a tool; a refresh never clears it, so an earlier master stays when no unit
        /// qualifies.
        /// </summary>
        internal CommsObjectState Master
        {
            get;
            private set;
        }

        /// <summary>
        /// Units that match none of the other categories; each is also in MasterAndCountingNodes.
        /// </summary>
        private readonly List<CommsObjectState> m_nodes;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyNodes;
        internal ReadOnlyCollection<CommsObjectState> Nodes
        {
            get
            {
                return m_readOnlyNodes;
            }
        }

        /// <summary>
        /// Tool-type units not already taken as a video unit; each is added to AllUnitsMinusTools
        /// and then removed from it.
        /// </summary>
        private readonly List<CommsObjectState> m_tools;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyTools;
        internal ReadOnlyCollection<CommsObjectState> Tools
        {
            get
            {
                return m_readOnlyTools;
            }
        }

        /// <summary>
        /// ValCam and Video IP Master boards, plus a master only when it is Gazelle generation with
        /// a Video IP Master board.
        /// </summary>
        private readonly List<CommsObjectState> m_videoUnits;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyVideoUnits;
        internal ReadOnlyCollection<CommsObjectState> VideoUnits
        {
            get
            {
                return m_readOnlyVideoUnits;
            }
        }

        /// <summary>
        /// Units whose main image build equals MajorCANIOBuildVersion.
        /// </summary>
        private readonly List<CommsObjectState> m_canIOUnits;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyCanIOUnits;
        internal ReadOnlyCollection<CommsObjectState> CANIOUnits
        { get { return m_readOnlyCanIOUnits; } }

        /// <summary>
        /// Every unit in CanID order except those placed in the tool list.
        /// </summary>
        private readonly List<CommsObjectState> m_allUnitsMinusTools;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyAllUnitsMinusTools;
        internal ReadOnlyCollection<CommsObjectState> AllUnitsMinusTools
        {
            get
            {
                return m_readOnlyAllUnitsMinusTools;
            }
        }

        /// <summary>
        /// Masters and plain nodes, in CanID order.
        /// </summary>
        private readonly List<CommsObjectState> m_masterAndCountingNodes;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlyMasterAndCountingNodes;
        internal ReadOnlyCollection<CommsObjectState> MasterAndCountingNodes
        {
            get
            {
                return m_readOnlyMasterAndCountingNodes;
            }
        }

        /// <summary>
        /// Units whose main image build equals MajorSDIGatewayBuildVersion.
        /// </summary>
        private readonly List<CommsObjectState> m_sdiGateways;
        private readonly ReadOnlyCollection<CommsObjectState> m_readOnlySdiGateways;
        internal ReadOnlyCollection<CommsObjectState> SDIGateways
        {
            get
            {
                return m_readOnlySdiGateways;
            }
        }

        internal VirtualBlackfinGroupModel()
        {
            Master = null;
            m_allVirtualBlackfins = new List<CommsObjectState>();
            m_canIOUnits = new List<CommsObjectState>();
            m_nodes = new List<CommsObjectState>();
            m_tools = new List<CommsObjectState>();
            m_videoUnits = new List<CommsObjectState>();
            m_allUnitsMinusTools = new List<CommsObjectState>();
            m_masterAndCountingNodes = new List<CommsObjectState>();
            m_sdiGateways = new List<CommsObjectState>();

            m_readOnlyAllVirtualBlackfins = new ReadOnlyCollection<CommsObjectState>(m_allVirtualBlackfins);
            m_readOnlyCanIOUnits = new ReadOnlyCollection<CommsObjectState>(m_canIOUnits);
            m_readOnlyNodes = new ReadOnlyCollection<CommsObjectState>(m_nodes);
            m_readOnlyTools = new ReadOnlyCollection<CommsObjectState>(m_tools);
            m_readOnlyVideoUnits = new ReadOnlyCollection<CommsObjectState>(m_videoUnits);
            m_readOnlyAllUnitsMinusTools = new ReadOnlyCollection<CommsObjectState>(m_allUnitsMinusTools);
            m_readOnlyMasterAndCountingNodes = new ReadOnlyCollection<CommsObjectState>(m_masterAndCountingNodes);
            m_readOnlySdiGateways = new ReadOnlyCollection<CommsObjectState>(m_sdiGateways);
        }

        internal void AddVirtualBlackfin(CommsObjectState vbf)
        {
            // Rejected before adding, so the comparer and the refresh loop never see a null unit.
            if (vbf == null)
            {
                throw new ArgumentNullException("vbf", "vbf can not be null");
            }

            m_allVirtualBlackfins.Add(vbf);
            // Refreshing after each add keeps the views current; adding n units sorts and rebuilds
            // n times.
            RefreshVirtualBlackfinGroup();
        }

        internal void RefreshVirtualBlackfinGroup()
        {
            // Through AddVirtualBlackfin the list is never empty here; only a direct call on a new
            // group reaches this throw.
            if (AllVirtualBlackfins.Count == 0)
            {
                throw new Exception("AllVirtualBlackfins can not be empty");
            }

            // Orders by ascending CanID: comparing 5 with 3 returns 1, so 3 sorts first.
            Comparison<CommsObjectState> compareCanID = delegate(CommsObjectState x, CommsObjectState y)
            {
                if (x.CanID > y.CanID)
                {
                    return 1;
                }
                else if (x.CanID == y.CanID)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            };
            m_allVirtualBlackfins.Sort(compareCanID);

            // Cleared so that a rebuild does not add units twice; Master is left as it was.
            m_nodes.Clear();
            m_videoUnits.Clear();
            m_tools.Clear();
            m_canIOUnits.Clear();
            m_allUnitsMinusTools.Clear();
            m_masterAndCountingNodes.Clear();
            m_sdiGateways.Clear();

            CommsObjectState valCam = null;
            foreach (CommsObjectState vbf in m_allVirtualBlackfins)
            {
                // Every unit goes in first, and tools are taken out again below.
                m_allUnitsMinusTools.Add(vbf);
                // The master test comes first, so a master with a ValCam board is grouped as
                // master and not as a video unit.
                if (vbf.WorldInfo.Master && (vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL))
                {
                    Master = vbf;
                    m_masterAndCountingNodes.Add(vbf);
                    if (vbf.UnitGen == CommsObjectState.UnitGeneration.Gazelle && vbf.Board == "Video IP Master")
                    {
                        m_videoUnits.Add(vbf);
                    }
                }
                else if (vbf.Board == "ValCam" || vbf.Board == "Video IP Master")
                {
                    m_videoUnits.Add(vbf);
                    if(vbf.Board == "ValCam" ) 
                    {
                        // Linked to the master once all units are grouped, so CanID order
                        // does not matter.
                        valCam = vbf;
                    }
                }
                else if (vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    m_tools.Add(vbf);
                    m_allUnitsMinusTools.Remove(vbf);
                }
                else if (vbf.MainImage.Build == BuildVersionValidator.MajorCANIOBuildVersion)
                {
                    m_canIOUnits.Add(vbf);
                }
                else if (vbf.MainImage.Build == BuildVersionValidator.MajorSDIGatewayBuildVersion)
                {
                    m_sdiGateways.Add(vbf);
                }
                else
                {
                    m_nodes.Add(vbf);
                    m_masterAndCountingNodes.Add(vbf);
                }
            }

            // No link is made when no ValCam was seen in this pass or no master was ever found; an
            // earlier link stays in place.
            if (valCam != null && Master != null)
            {
                Master.ValCam = valCam;
            }

            foreach (CommsObjectState node in m_allVirtualBlackfins)
            {
                // Runs after grouping, on every unit including tools.
                node.DetectCapabilities();
            }
        }

        internal void SetMastersNodeList()
        {
            // Writes the CanIDs of Nodes to entry 6149 on the master in CanID order, so nodes 3, 5
            // and 9 give the bytes {3, 5, 9}; CAN I/O units, gateways, video units and tools are
            // left out, and Master must be set.
            Master.UpsertFlashEntry(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry((ushort)6149, (new List<byte>(Nodes.Select(vbf => vbf.CanID))).ToArray()));
        }


        internal void SetVideoIDs()
        {
            if (VideoUnits != null && VideoUnits.Count > 0)
            {
                foreach (CommsObjectState node in VideoUnits)
                {
                    // Each video unit, including a master that is one, gets a one-byte entry
                    // holding the master's CanID.
                    node.UpsertFlashEntry(PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry(12296, Convert.ToByte(Master.CanID)));
                }
            }
        }

        internal void PrintDebugInfo()
        {
            CommsObjectState master = this.Master;
            foreach (CommsObjectState node in this.Nodes)
            {
            }
        }
    }
}
