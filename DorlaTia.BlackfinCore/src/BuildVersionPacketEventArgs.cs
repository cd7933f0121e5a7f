/*
 * Reply arguments for a build-version request. Assigning BuildVersion stores the text and calls
 * the base DataReceived, which releases the wait. When the base class finishes the operation,
 * NotifyUser passes the result and these arguments to any ReplyHandlerEvent subscribers.
 */
using DorlaTia.BlackfinCore;


namespace DorlaTia.BlackfinCore
{
    internal class BuildVersionPacketEventArgs : PacketEventArgs
    {
        #region Members
        private string m_buildVersion = string.Empty;

        internal delegate void ReplyHandler(PacketEventArgs.Result result, BuildVersionPacketEventArgs args);
        internal event ReplyHandler ReplyHandlerEvent;
        #endregion

        internal string BuildVersion
        {
            get { return m_buildVersion; }
            set { m_buildVersion = value; DataReceived(); }
        }

        /// <summary>
        /// Called by the implementation of the EAP to notify the user of result. 
        /// </summary>
        protected override void NotifyUser(PacketEventArgs.Result result)
        {
            if (ReplyHandlerEvent != null)
            {
                ReplyHandlerEvent(result, this);
            }
        }
    }
}
