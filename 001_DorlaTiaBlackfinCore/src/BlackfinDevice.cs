#region Using...
using System.Net.Sockets;
using Pritara.BlackfinAPI.Impl;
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
}
