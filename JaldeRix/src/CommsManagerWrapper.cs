using CommsModel;

namespace JaldeRix
{
    /// <summary>
    /// An anemic wrapper around CommsManager.
    /// </summary>
    public class CommsManagerWrapper
    {
        CommsManager commsManager;

        /// <summary>
        /// sets commsManager
        /// </summary>
        /// <param name="commsManager">commsManager</param>
        internal CommsManagerWrapper(CommsManager commsManager)
        {
            this.commsManager = commsManager;
        }

        /// <summary>
        /// Internal, so only this assembly reaches the wrapped manager. The public type exposes
        /// nothing of it.
        /// </summary>
        internal CommsManager CommsManager
        {
            get { return commsManager; }
        }
    }
}
