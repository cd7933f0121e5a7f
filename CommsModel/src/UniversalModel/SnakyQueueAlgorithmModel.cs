/*
 * A group model layer that takes no action on any notification: each override of the base class
 * hooks is empty. The group and comms manager go straight to the base constructor, and no state is
 * kept here, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    internal sealed class SnakyQueueAlgorithmModel : AlgorithmLayerBase
    {
        internal SnakyQueueAlgorithmModel(VirtualBlackfinGroupModel group,  CommsManager commsManager)
            : base(group, commsManager)
        {
        }

        internal override void ConnectionInterrupted()
        {
        }

        internal override void ConnectionReestablished()
        {
        }

        internal override void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
        }

        internal override void ConnectionDisconnected()
        {
        }

        /// <summary>
        /// Changed settings are ignored: neither list in any object's flash entry pair is read or
        /// stored.
        /// </summary>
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
