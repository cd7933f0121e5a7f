/*
 * Builds snaky-queue algorithm models for a device group and checks that the group can run them:
 * each non-tool device must pass the snaky-queue build-version check.
 */
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Runtime.CompilerServices;

using UniversalModel;

namespace UniversalModel
{
    sealed class SnakyQueueAlgorithmLayerFactory : AlgorithmLayerFactoryBase
    {

        internal override AlgorithmLayerBase CreateAlgorithmLayerObject(VirtualBlackfinGroupModel group, CommsManager commsManager)
        {
            return new SnakyQueueAlgorithmModel(group, commsManager);
        }

        internal override bool IsCompatibleWithGroupModel(VirtualBlackfinGroupModel group)
        {
            foreach (CommsObjectState state in group.AllVirtualBlackfins)
            {
                // Tools are skipped, so an empty group or a group of only tools is reported as
                // compatible.
                if (state.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL
                    && !BuildVersionValidator.VerifySnakyQueueNetworkUnitVersion(state.BuildVersion, 0))
                {
                    return false;
                }
            }
            return true;
        }
    }

}
