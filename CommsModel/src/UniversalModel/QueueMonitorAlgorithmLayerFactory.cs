/*
 * Builds queue-monitor algorithm layers and decides whether a device group can host one. Every
 * non-tool device in the group must pass the queue-monitor build-version check, and tool devices
 * are ignored.
 */
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Runtime.CompilerServices;
using PeopleCounterModel;

using UniversalModel;

namespace UniversalModel
{
    sealed class QueueMonitorAlgorithmLayerFactory : AlgorithmLayerFactoryBase
    {
        internal override AlgorithmLayerBase CreateAlgorithmLayerObject(
            VirtualBlackfinGroupModel group,
            CommsManager commsManager)
        {
            return new QueueMonitorAlgorithmLayer(group, commsManager);
        }

        internal override bool IsCompatibleWithGroupModel(VirtualBlackfinGroupModel group)
        {
            foreach (CommsObjectState state in group.AllVirtualBlackfins)
            {
                // A single failing non-tool device rejects the group, while an empty group or one
                // made only of tools passes.
                if (state.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL
                    && !BuildVersionValidator.VerifyQueueMonitorNetworkUnitVersion(state.BuildVersion, 0))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
