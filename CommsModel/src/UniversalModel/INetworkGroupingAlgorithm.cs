using System;
using System.Collections.Generic;
using CommsModel;

namespace UniversalModel
{
    /// <summary>
    /// method for network groupings
    /// </summary>
    internal interface INetworkGroupingAlgorithm
    {
        /// <summary>
        /// gathers information about device groupings
        /// </summary>
        /// <param name="commsManager">the comms manager to use for grouping checks</param>
        /// <param name="commsObjects">the comms objects to gather groupings for</param>
        /// <param name="handler">handler to execute after the operation is complete</param>
        void GatherGroupingsInformation(CommsManager commsManager, IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>> handler);

        /// <summary>
        /// extracts device groupings after the operation is complete
        /// </summary>
        /// <returns>grouped device lists</returns>
        List<VirtualBlackfinGroupModel> ExtractGroupings();
    }
}
