/*
 * A layer for a group model whose overrides of every connection, settings and validation hook from
 * AlgorithmLayerBase have empty bodies, so each call returns at once. The constructor only passes
 * the group model and comms manager to the base class, and this type declares no fields of its
 * own.
 */
using System;
using System.Collections.Generic;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    internal sealed class QueueMonitorAlgorithmLayer : AlgorithmLayerBase
    {
        internal QueueMonitorAlgorithmLayer(VirtualBlackfinGroupModel groupModel, CommsManager commsManager)
            : base(groupModel, commsManager)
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

        internal override void ExternalSettingsChanged(Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>> changedObjects)
        {
        }


        /// <summary>
        /// Starting and continuing validation both do no work here.
        /// </summary>
        internal override void StartValidateAlgorithmLayer()
        {
            
        }

        internal override void ContinueValidateAlgorithmLayer()
        {   
        }
    }
}
