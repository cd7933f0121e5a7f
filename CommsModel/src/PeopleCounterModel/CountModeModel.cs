using System;
using UniversalModel;

namespace PeopleCounterModel {
    /// <summary>
    /// Object that stores the available options for count modes
    /// </summary>
    internal class CountModeModel {
        /// <summary>
        /// A bool that informs the code if this count mode is selectable
        /// </summary>
        public bool Immediate { get; set; } = false;

        /// <summary>
        /// A bool that informs the code if this count mode is selectable
        /// </summary>
        public bool AntiDither { get; set; } = false;

        /// <summary>
        /// A bool that informs the code if this count mode is selectable
        /// </summary>
        public bool Deferred { get; set; } = false;

        /// <summary>
        /// A bool that informs the code if all count modes are disabled or not
        /// </summary>
        public bool SubModesDisabled { get; set; } = false;

        /// <summary>
        /// Should the node count u-turns
        /// </summary>
        public bool CountUTurns { get; set; } = false;

        /// <summary>
        /// Test for deferred and anti-dither that the hardware has support for the u-turn technology.
        /// </summary>
        public bool CountUTurnsOnly { get; set; } = false;
    }
}
