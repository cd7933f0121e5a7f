using System.Collections.Generic;

namespace DetectorModel.Models.Capabilities
{
    /// <summary>
    /// The capabilities found on a unit.
    /// </summary>
    internal class CapabilityList : List<Capability>
    {
    }
}
