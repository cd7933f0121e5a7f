/*
 * A layer for a group model that accepts every base class callback and ignores it, since all seven
 * overrides have empty bodies. Its only work is the constructor passing the group and comms
 * manager to AlgorithmLayerBase.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    internal sealed class UnknownAlgorithmLayer : AlgorithmLayerBase
    {
        internal UnknownAlgorithmLayer(VirtualBlackfinGroupModel group, CommsManager commsManager)
            : base(group, commsManager)
        {
        }

        internal override void ConnectionInterrupted()
        {
            
        }

        internal override void ConnectionReestablished()
        {   
        }

        /// <summary>
        /// The added and removed object sequences are never enumerated, so any deferred sequence
        /// passed in is not evaluated here.
        /// </summary>
        internal override void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
            
        }

        internal override void ConnectionDisconnected()
        {
            
        }

        internal override void ExternalSettingsChanged(Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>> changedObjects)
        {
        }


        internal override void StartValidateAlgorithmLayer()
        {
            
        }

        internal override void ContinueValidateAlgorithmLayer()
        {
        }
    }
}
