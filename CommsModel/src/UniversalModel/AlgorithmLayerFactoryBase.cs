using CommsModel;

namespace UniversalModel
{
    /// <summary>
    /// Makes one kind of algorithm layer for the groups it accepts; registered in AlgorithmLayerFactoryRegistry.
    /// </summary>
    internal abstract class AlgorithmLayerFactoryBase
    {
        /// <summary>
        /// Creates this factory's layer for a group.
        /// </summary>
        internal abstract AlgorithmLayerBase CreateAlgorithmLayerObject(VirtualBlackfinGroupModel group, CommsManager commsManager);

        /// <summary>
        /// Whether this factory's layer suits every unit of the group.
        /// </summary>
        internal abstract bool IsCompatibleWithGroupModel(VirtualBlackfinGroupModel group);
    }
}
