using System;
using System.Collections.Generic;
using System.Linq;
using UniversalModel;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    /// <summary>
    /// Builds a tree of connected comms objects from each device's per-interface neighbour lists,
    /// starting at a chosen root.
    /// </summary>
    internal class NetworkTopology
    {
        internal class NetworkTopologyNode
        {
            /// <summary>
            /// Indexed by interface id; the four lists are created up front so AddChild never meets
            /// a null list.
            /// </summary>
            private List<NetworkTopologyNode>[] m_children;    // child nodes for all 4 interfaces

            public CommsObjectState CommsObject { get; private set; } // the creating object
            public byte Interface { get; private set; }   // the interface connecting this node to its parent
            public List<NetworkTopologyNode>[] Children { get { return m_children; } } // Child Nodes

            // A node, not for public use
            internal NetworkTopologyNode(CommsObjectState commsObject, byte interfaceId)
            {
                CommsObject = commsObject;
                Interface = interfaceId;

                // AddChild accepts ids up to TopologyData.INTERFACE_MAX, so this fixed size of 4
                // must cover that range.
                m_children = new List<NetworkTopologyNode>[4];
                for (int i = 0; i < m_children.Length; i++)
                {
                    m_children[i] = new List<NetworkTopologyNode>();
                }
            }

            /// <summary>
            /// Depth-first search by CanID through all interfaces. It returns the first match, or
            /// null if none is found.
            /// </summary>
            public NetworkTopologyNode Find(byte commsId)
            {
                if (CommsObject.CanID == commsId)
                    return this;

                foreach (List<NetworkTopologyNode> childList in m_children)
                {
                    foreach (NetworkTopologyNode child in childList)
                    {
                        NetworkTopologyNode result = child.Find(commsId);

                        if (result != null)
                            return result;
                    }
                }

                return null;
            }

            internal void AddChild(byte interfaceId, NetworkTopologyNode child)
            {
                // Ids above INTERFACE_MAX are dropped silently, and the child is not recorded.
                if (interfaceId <= TopologyData.INTERFACE_MAX)
                    m_children[interfaceId].Add(child);
            }
        }
        
        /// <summary>
        /// Throws if root is null or has no topology data. Objects already placed in the tree are
        /// tracked so each one appears only once.
        /// </summary>
        public static NetworkTopologyNode CreateTree(CommsManager cm, CommsObjectState root)
        {
            if (root == null)
                throw new ArgumentNullException("root");

            if (root.Topology == null)
                throw new InvalidOperationException("Cannot create a topology tree for a root with no topology data!");

            List<CommsObjectState> processedObjects = new List<CommsObjectState>();

            // On IP Layer we can assume the parent terminates on interface UART1
            if (cm.GetConnectionType() == CommsConnectionPoint.ConnectionType.IP)
            {
                // Done recursively so we can easily prevent cycles.
                return CreateTree(cm, root, null, TopologyData.INTERFACE_UART1, processedObjects);
            }
            // Bare Metal Layer
            else
            {
                // Done recursively so we can easily prevent cycles.
                return CreateTree(cm, root, null, TopologyData.INTERFACE_UART0, processedObjects);
            }
        }

        /// <summary>
        /// Builds the node for root, reached from parentId over interfaceId, and then recurses into
        /// neighbours on every interface. Marking root as processed before recursing stops loops
        /// back to it.
        /// </summary>
        private static NetworkTopologyNode CreateTree(CommsManager cm, CommsObjectState root, byte? parentId, byte interfaceId, List<CommsObjectState> processedObjects)
        {
            NetworkTopologyNode result = new NetworkTopologyNode(root, interfaceId);

            processedObjects.Add(root);

            for (byte i = 0; i <= TopologyData.INTERFACE_MAX; i++)
            {
               // Interfaces are skipped only when the arrival interface is CAN0 or CAN1 and i is
               // that same interface. Neighbours on the CAN bus a node was reached from are not
               // expanded again from it.
               if ( i != interfaceId || ( interfaceId != TopologyData.INTERFACE_CAN0 && interfaceId != TopologyData.INTERFACE_CAN1 ) )
               {
                  foreach ( byte childId in root.Topology.GetDevices( i ) )
                  {
                     if ( childId == parentId )
                     {
                        // Skip the parent - We do not want cycles
                        continue;
                     }

                     // Search for the child
                     CommsObjectState childObject = cm.FindCommsObject( childId );

                     // Ensure we have not already considered this object to prevent cycles
                     if ( childObject != null && !processedObjects.Contains( childObject ) )
                     {
                        // Now look to see if there is a reciprocal interface
                        byte? reciprocalInterface = FindReciprocalInterface( root, childObject.Topology );

                        // A neighbour that does not list root back, or has no topology data, is
                        // left out of the tree.
                        if ( reciprocalInterface != null )
                        {
                           // Add the child to the node
                           result.AddChild( i, CreateTree( cm, childObject, root.CanID, reciprocalInterface.Value, processedObjects ) );
                        }
                     }
                  }
               }
            }

            return result;
        }

        /// <summary>
        /// Returns the interface on which the child lists root as a neighbour, or null if it does
        /// not. A root with the MajorSDIGateway build always gets CAN1.
        /// </summary>
        private static byte? FindReciprocalInterface(CommsObjectState root, TopologyData childTopologyData)
        {
            if (childTopologyData == null)
                return null;

            // The complexities of the MajorSDIGateway2.1 topology --> it's been designed as a terminating node on either physical interface, UART or CAN
            // instead of adding complexity to the overall topology we are going to do a special case expection here for MSDIG2.1
            // NOTE: This will work for 2.0 but we need the new hardware to do any network discovery on that object

            // Check that we are an MSDIGateway
            if ((root.MainImage != null) && (root.MainImage.Build == BuildVersionValidator.MajorSDIGatewayBuildVersion))
            {
                // return CAN1, this does not matter in this case because it is always a child, will get object later
                return TopologyData.INTERFACE_CAN1;
            }
            
            // Peform another loop to figure out what our reciprocal interface is with the child
            for (byte i = 0; i <= TopologyData.INTERFACE_MAX; i++)
            {
                // Interfaces are scanned from 0 upward, so if root appears on several of them the
                // lowest id wins.
                foreach (byte childId in childTopologyData.GetDevices(i))
                {
                    if (childId == root.CanID)
                    {
                        // Found our target, return this interface as our target
                        return i;
                    }
                }
            }

            return null;
        }
    }
}
