using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
   class PeopleCounterAlgorithmLayerFactory : AlgorithmLayerFactoryBase
   {
      #region Method: CreateAlgorithmLayerObject
      /// <summary>
      /// Factory method for creating a PeopleCounter Algorithm Layer for a specified standard 
      /// blackfin group.
      /// </summary>
      internal override AlgorithmLayerBase CreateAlgorithmLayerObject(VirtualBlackfinGroupModel group, CommsManager commsManager)
      {
         return new PeopleCounterAlgorithmLayer(group, commsManager);
      }
      #endregion // Method: CreateAlgorithmLayerObject

      #region Method: IsCompatibleWithGroupModel
      /// <summary>
      /// Spec requires that the build version of the VBF be marked for people counter.
      /// </summary>
      internal override bool IsCompatibleWithGroupModel(VirtualBlackfinGroupModel group)
      {
         // One incompatible device makes the whole group incompatible. An empty group has nothing
         // to reject, so it returns true.
         foreach (CommsObjectState vbf in group.AllVirtualBlackfins)
         {
            // Devices of type 2 skip the build checks entirely.
            if (vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL) // if it's not an SDI kit, it must have the correct peopleCounter build version
            {
               // A device passes if its main image is the SDI gateway build or its build version
               // verifies as a people-counter unit; it fails only when both checks fail.
               if ((vbf.MainImage.Build != BuildVersionValidator.MajorSDIGatewayBuildVersion) && 
                  (!BuildVersionValidator.VerifyPeopleCounterNetworkUnitVersion(vbf.BuildVersion, 0))) 
               {
                  return false;
               }
            }
         }
         
         return true;
      }
      #endregion // Method: IsCompatibleWithGroupModel

   }
}
