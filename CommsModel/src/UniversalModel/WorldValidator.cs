using System;
using System.Collections.Generic;
using System.Linq;

namespace UniversalModel
{
    internal class WorldValidator
    {
        /// <summary>
        /// Order is ignored. With equal counts, every master entry must appear in nodes, so {1,2}
        /// against {2,1} passes. A duplicate can still pass, e.g. {1,1} against {1,2}.
        /// </summary>
        public static bool VerifyNodeList(IEnumerable<byte> masterNodeList, IEnumerable<byte> nodes)
        {
            //first condition is that the counts must be the same
            if (masterNodeList.Count() != nodes.Count())
            {
                return false;
            }
            else
            {
                //loop through and verify that all the nodes we have in the node list are in the master node list
                bool canIdsMatch = true;
                foreach (byte nodeID in masterNodeList)
                {
                    if (!nodes.Any(v => v == nodeID))
                    {
                        canIdsMatch = false;
                        break;
                    }
                }

                if (!canIdsMatch)
                {
                    //sent nodes do not match master node list
                    return false;
                }
            }
            return true;
        }
    }
}
