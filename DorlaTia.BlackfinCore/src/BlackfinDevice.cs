#region Using...
using System.Net.Sockets;
using Pritara.BlackfinAPI.Interfaces;

namespace DorlaTia.BlackfinCore
{
    #endregion

    #region Event Delegates...

    /// <summary>
    /// Events that carry only the originating VirtualBlackfin.
    /// </summary>
    internal delegate void BlackfinEventHandler(VirtualBlackfin sender);

    /// <summary>
    /// Typed-data events, where the payload travels in BlackfinEventArgs.
    /// </summary>
    internal delegate void BlackfinEventHandler<T>(object sender, BlackfinEventArgs<T> data);

    #endregion

    /// <summary>
    /// Values that describe a unit.
    /// </summary>
    internal static class BlackfinDevice
    {
        /// <summary>
        /// The Build number that marks the safe image (VirtualBlackfin.FirmwareVersion.IsSafeImage).
        /// </summary>
        internal const ushort SAFE_IMAGE_APPLICATION_ID = 0x29;
    }
}
