using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    /* *******************************  Public API     ********************************* */
    // CommsConnectionPoints encapsulate the low-level unicast and broadcast connections
    // (either wired serial connections or IP-based connections).
    // The CommsManager is a GUI-focused high-level object that provides a simplified API
    // that aggregates a lot of the lower-level comms functionality.
    // See CommsManager_CommsTasks.cs and CommsManager_Discovery.cs for more worker functionality
    // on the CommsManager class.
    
    // In order to explain the various callbacks and comms objects states, it is best to 
    // explain what likely connection contexts the comms manager is in:

    // (1) No comms objects present: Only the connected unit is present (perhaps). For wired systems there
    // might not even be a unit present on the network. Lower level object can not be created in this state
    // at the moment, as the comms stack uses the concept of a 'connected unit'. This means there has to be
    // an exact match between a comms object and an actual bit of harware. Also much of the GUI needs there
    // to be at least one object to communicate with.
    
    //  In this state the CommsObjects and CommsObjectMinusTools lists are empty. The consumer may provide
    //  recovery code to allow the connection to be re-established (for instance a wired network may wait
    //  for a unit to be plugged in). Once connect occurs, the code to handle #(2) below can be used.

    // (2) One or more comms objects present: At this point the connection may be as small as just one unit
    // (or just the connected unit for wired cases), however this does not happen much in practice, as
    // systems are used in groups. When objects are present, the CommsObjects and CommsObjectsMinusTools
    // lists are populated with at least one unit (the connected unit, if no other units are present).
    //
    // In this state GUI interaction with some or all of the devices is possible. The consumer may force
    // broadcast pings and might send commands to the units at any time.

    internal sealed partial class CommsManager
    {
        internal delegate void ConnectionInterrupted();
        internal event ConnectionInterrupted ConnectionInterruptedEvent = null;

        internal delegate void ConnectionReestablished();
        internal event ConnectionReestablished ConnectionReestablishedEvent = null;

        internal delegate void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects);
        internal event ConnectionReestablishedWithChanges ConnectionReestablishedWithChangesEvent = null;

        // Should be called with the GUI thread
        internal delegate void ExternalSettingsChange(IEnumerable<CommsObjectState> changedObjects, Action complete);
        internal event ExternalSettingsChange ExternalSettingsChangeEvent = null;

        internal delegate void RediscoverOccured();
        internal event RediscoverOccured RediscoverOccuredEvent = null;

        /// <summary>
        /// Returns the live read-only view, so holding the lock only guards the shutdown check, not
        /// later enumeration.
        /// </summary>
        internal ReadOnlyCollection<CommsObjectState> CommsObjects { get { lock (connectionPointLock) { if (IsShutdown) { throw new InvalidOperationException("CommsManager has already been shutdown"); } return m_connectionPoint.CommsObjects; } } }
        internal ReadOnlyCollection<CommsObjectState> CommsObjectsMinusTools { get { lock (connectionPointLock) { if (IsShutdown) { throw new InvalidOperationException("CommsManager has already been shutdown"); } return m_connectionPoint.CommsObjectsMinusTools; } } }
        internal CommsObjectState FindCommsObject(byte commsId)
        {
            // Goes through CommsObjects, so it throws InvalidOperationException after shutdown;
            // returns null when no unit has this ID.
            foreach(var obj in this.CommsObjects)
            {
                if (obj.CanID == commsId)
                {
                    return obj;
                }
            }
            return null;
        }

        CommsConnectionPoint m_connectionPoint;
        private readonly object connectionPointLock = new object();
        /// <summary>
        /// Shutdown is marked solely by clearing m_connectionPoint.
        /// </summary>
        internal bool IsShutdown { get { return m_connectionPoint == null; } }

        internal CommsManager(CommsConnectionPoint connectionPoint)
        {
            if (connectionPoint == null)
            {
                throw new ArgumentNullException("connectionPoint");
            }
            m_connectionPoint = connectionPoint;
            m_taskQueues = new List<TaskQueueEntry>();
            m_connectionPoint.ConnectionInterruptedEvent += this.ConnectionInterruptedEventHandler;
            m_connectionPoint.ConnectionReestablishedEvent += this.ConnectionReestablishedEventHandler;
            m_connectionPoint.ConnectionReestablishedWithChangesEvent += this.ConnectionReestablishedWithChangesEventHandler;
            m_connectionPoint.ExternalSettingsChangeEvent += this.ExternalSettingsChangeEventHandler;
            // Setup a timer that is used to broadcast ping to the connected devices and verify that they are still there.
            // The timer is set to stopped by default, you have to call enable timer to ping at an every 5 second rate to the end devices
            // and reset this application if the ping doesn't come back in a reasonable time.
            checkUnitPresentTimer = new Timer(CheckUnitsPresentTimerCallback);
        }

        internal CommsConnectionPoint Shutdown()
        {
            // Shutdown is allowed once; a second call throws.
            lock (connectionPointLock)
            {
                if (IsShutdown)
                {
                    throw new InvalidOperationException("CommsManager has already been shutdown");
                }
                // Stopped before disposal so no further pings or rediscovery are started once
                // shutdown begins.
                checkUnitPresentTimer.Change(Timeout.Infinite, Timeout.Infinite);
                checkUnitPresentTimer.Dispose();
                // Pending queues are cancelled before the connection point is detached and
                // returned.
                CancelAllTaskQueues("Connection shutdown");
                m_connectionPoint.ConnectionInterruptedEvent -= this.ConnectionInterruptedEventHandler;
                m_connectionPoint.ConnectionReestablishedEvent -= this.ConnectionReestablishedEventHandler;
                m_connectionPoint.ConnectionReestablishedWithChangesEvent -= this.ConnectionReestablishedWithChangesEventHandler;
                m_connectionPoint.ExternalSettingsChangeEvent -= this.ExternalSettingsChangeEventHandler;

                var detachedConnectionPoint = m_connectionPoint;
                m_connectionPoint = null;
                return detachedConnectionPoint;
            }
        }

        // Returns whatever type of connection point this object is using
        internal CommsConnectionPoint.ConnectionType GetConnectionType()
        {
            // No null check here, so calling this after shutdown throws NullReferenceException,
            // unlike the guarded methods below.
            return m_connectionPoint.GetConnectionType();
        }

        // Returns the address used by the underlying comms connectionpoint
        internal int GetAddress()
        {
            return m_connectionPoint.GetAddress();
        }

        // This will force a rediscovery operation into place
        internal void ForceRediscovery()
        {
            if (m_connectionPoint != null)
            {
                m_connectionPoint.RediscoverUnits();
            }
        }

        internal void BroadcastPing()
        {
            if (m_connectionPoint != null)
            {
                m_connectionPoint.BroadcastPing();
            }
        }

        internal void BroadcastPong(byte subcommand)
        {
            if (m_connectionPoint != null)
            {
                m_connectionPoint.BroadcastPong(subcommand);
            }
        }

        internal void UpdateCommsObjectsList()
        {
            if (m_connectionPoint != null)
            {
                m_connectionPoint.UpdateCommsObjectList();
            }
        }

        /// <summary>
        /// Not locked, so this gate is meaningful only while every call and the completion callback
        /// run on the one UI thread.
        /// </summary>
        private bool inExternalSettings = false;
        private void ExternalSettingsChangeEventHandler(IEnumerable<CommsObjectState> changedObjects)
        {
            // While a previous change is still being handled, new changes are dropped rather than
            // queued until the subscriber calls the completion action.
            if (!inExternalSettings && ExternalSettingsChangeEvent != null)
            {
                // The flag is set only when a subscriber is present to clear it through the
                // completion action.
                inExternalSettings = true;
                // Lock the GUI thread and handle the read-modify-write event. See comments below regarding issues with multiple comms
                // tasks running at the same time...
                if (ExternalSettingsChangeEvent != null)
                {
                    ExternalSettingsChangeEvent(changedObjects, delegate()
                        {
                            inExternalSettings = false;
                        });
                }
            }
        }

        private void ConnectionReestablishedWithChangesEventHandler(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
            if (ConnectionReestablishedWithChangesEvent != null)
            {
                ConnectionReestablishedWithChangesEvent(newCommsObjects, removedCommsObjects);
            }
        }

        private void ConnectionReestablishedEventHandler()
        {
            if (ConnectionReestablishedEvent != null)
            {
                ConnectionReestablishedEvent();
            }
        }

        private void ConnectionInterruptedEventHandler()
        {
            if (ConnectionInterruptedEvent != null)
            {
                ConnectionInterruptedEvent();
            }
        }

        internal void StartUnitCheckTimer()
        {
            // Start a broadcast pulse, and enable a pulse that does a ping at 5 Sec.
            BroadcastPing();
            // Pings every 5000 ms, starting 5000 ms from now, after the immediate ping above.
            checkUnitPresentTimer.Change(5000, 5000);
            // Must reset the LastPingResponseTime, 
            // because otherwise if the unit was disconnected long enough, timer is reset.
            foreach (var commsObject in this.CommsObjects)
            {
                // Stamping now stops the first tick from treating a stale time from a long
                // disconnection as a 20-second silence and triggering rediscovery at once.
                commsObject.LastPingResponseTime = System.DateTime.UtcNow;
            }
        }

        internal void StopUnitCheckTimer()
        {
            // Swallows any exception, so stopping after the timer has been disposed by Shutdown
            // does nothing.
            try
            {
                checkUnitPresentTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch
            {

            }
        }
    }
}
