/*
 * Holds the state shared by every connection point: a list of comms objects and a second list of
 * those without the Tool capability, both guarded by one lock. Callers read the lists only through
 * read-only wrappers built once over the same lists. Subclasses rebuild the lists in
 * UpdateCommsObjectList and report connection changes through the protected Trigger methods, which
 * raise the four events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CommsModel
{
    // This is an abstract class that handles low-level communications. It is implemented by 
    // BlackfinCommsConnectionPoint (for BLACKFIN-based connections).
    internal abstract class CommsConnectionPoint
    {
        /// <summary>
        /// SERIAL is pinned to 0, so IP is 1.
        /// </summary>
        internal enum ConnectionType { SERIAL = 0, IP }

        /// <summary>
        /// Guards both lists; the subclass holds it while rebuilding them and while searching them
        /// from event handlers.
        /// </summary>
        protected readonly object commsObjectListLock = new object();
        protected readonly List<CommsObjectState> m_commsObjects;
        /// <summary>
        /// Wraps m_commsObjects itself rather than a copy, so it shows every later add or remove
        /// without being recreated.
        /// </summary>
        protected readonly ReadOnlyCollection<CommsObjectState> m_readOnlyCommsObjects;
        protected readonly List<CommsObjectState> m_commsObjectsMinusTools;
        /// <summary>
        /// Also a live view, of the list the subclass clears and refills at the end of each
        /// rebuild.
        /// </summary>
        protected readonly ReadOnlyCollection<CommsObjectState> m_readOnlyCommsObjectsMinusTools;

        internal delegate void ConnectionInterrupted();
        internal event ConnectionInterrupted ConnectionInterruptedEvent;

        internal delegate void ConnectionReestablished();
        internal event ConnectionReestablished ConnectionReestablishedEvent;

        internal delegate void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects);
        internal event ConnectionReestablishedWithChanges ConnectionReestablishedWithChangesEvent;

        internal delegate void ExternalSettingsChange(IEnumerable<CommsObjectState> changedObjects);
        internal event ExternalSettingsChange ExternalSettingsChangeEvent;

        // THESE ARE THE INTERFACE API
        internal ReadOnlyCollection<CommsObjectState> CommsObjects { get { return m_readOnlyCommsObjects; } }
        internal ReadOnlyCollection<CommsObjectState> CommsObjectsMinusTools { get { return m_readOnlyCommsObjectsMinusTools; } }
        internal CommsConnectionPoint()
        {
            m_commsObjects = new List<CommsObjectState>();
            m_commsObjectsMinusTools = new List<CommsObjectState>();

            m_readOnlyCommsObjects = new ReadOnlyCollection<CommsObjectState>(m_commsObjects);
            m_readOnlyCommsObjectsMinusTools = new ReadOnlyCollection<CommsObjectState>(m_commsObjectsMinusTools);
        }
        /// <summary>
        /// The base version has nothing to detach and returns null; an override can return its
        /// underlying low-level connection point.
        /// </summary>
        internal virtual Object Shutdown()
        {
            return null;
        }
        internal abstract int GetAddress();

        /// <summary>
        /// Must reconcile m_commsObjects with the units currently seen and then rebuild
        /// m_commsObjectsMinusTools from it.
        /// </summary>
        internal abstract void UpdateCommsObjectList();
        internal abstract ConnectionType GetConnectionType();
        internal abstract void BroadcastPing();
        internal abstract void BroadcastPong(byte subcommand);
        internal abstract void RediscoverUnits();


        // PROTECTED METHODS
        protected void TriggerConnectionInterrupted()
        {
            // Each Trigger method raises its event only when at least one handler is attached;
            // with none, the call does nothing.
            if (ConnectionInterruptedEvent != null)
            {
                ConnectionInterruptedEvent();
            }
        }
        protected void TriggerConnectionReestablishedEvent()
        {
            if (ConnectionReestablishedEvent != null)
            {
                ConnectionReestablishedEvent();
            }
        }
        protected void TriggerConnectionReestablishedWithChangesEvent(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
            if (ConnectionReestablishedWithChangesEvent != null)
            {
                ConnectionReestablishedWithChangesEvent(newCommsObjects, removedCommsObjects);
            }
        }
        /// <summary>
        /// The list is passed on unchanged; the subclass sends a one-element list holding the
        /// object whose flash table changed.
        /// </summary>
        protected void TriggerExternalSettingsChangeEvent(IEnumerable<CommsObjectState> changedObjects)
        {
            if (ExternalSettingsChangeEvent != null)
            {
                ExternalSettingsChangeEvent(changedObjects);
            }
        }
    }
}
