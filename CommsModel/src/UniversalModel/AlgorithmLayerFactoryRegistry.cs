/*
 * Holds one shared, read-only list of three algorithm layer factories, built once in the private
 * constructor and handed out through GetInstance and Factories.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniversalModel
{
    /// <summary>
    /// The algorithm layer factories the network layer tries for each group; a group none accepts
    /// gets an UnknownAlgorithmLayer.
    /// </summary>
    internal sealed class AlgorithmLayerFactoryRegistry
    {
        /// <summary>
        /// Created by the static initializer when the type is first used; the private constructor
        /// prevents any other instance.
        /// </summary>
        private static readonly AlgorithmLayerFactoryRegistry instance = new AlgorithmLayerFactoryRegistry();

        private readonly ReadOnlyCollection<AlgorithmLayerFactoryBase> factories;

        private AlgorithmLayerFactoryRegistry()
        {
            // AsReadOnly stops callers of Factories from adding or removing factories, so the set
            // can only be changed by editing this list.
            this.factories = new List<AlgorithmLayerFactoryBase>
            {
                new PeopleCounterAlgorithmLayerFactory(),
                new QueueMonitorAlgorithmLayerFactory(),
                new SnakyQueueAlgorithmLayerFactory(),
            }.AsReadOnly();
        }

        internal static AlgorithmLayerFactoryRegistry GetInstance()
        {
            return instance;
        }

        internal ReadOnlyCollection<AlgorithmLayerFactoryBase> Factories
        {
            get { return this.factories; }
        }
    }
}
