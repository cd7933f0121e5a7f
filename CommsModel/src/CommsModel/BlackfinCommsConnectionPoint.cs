using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DetectorModel.Models.Capabilities;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    // This class is just a pass-through to the connection point in the low-level communications library,
    // with a little bit of translation code to convert from VirtualBlackfin objects to CommsObjectState
    // objects. This class should be very small, and should not do anything other than the above!
    internal sealed class BlackfinCommsConnectionPoint : CommsConnectionPoint
    {
        private readonly BlackfinConnectionPoint m_conPoint;
        /// <summary>
        /// Captured on the constructing thread, so every Post below runs the connection events in
        /// that thread's synchronization context (the UI thread when built from it).
        /// </summary>
        private readonly AsyncOperation m_asyncOp;

        internal BlackfinCommsConnectionPoint(BlackfinConnectionPoint conPoint)
        {
            m_conPoint = conPoint;

            // Hooked before the first list build so no connection event raised during construction
            // is missed.
            m_conPoint.ConnectionCompleteEvent += m_conPoint_ConnectionCompleteEvent;
            m_conPoint.ConnectionPausedEvent += m_conPoint_ConnectionPausedEvent;
            m_conPoint.ConnectionResetEvent += m_conPoint_ConnectionResetEvent;
            m_conPoint.ConnectionResumedEvent += m_conPoint_ConnectionResumedEvent;

            // Setup the stuff used to get back into the proper read-modify-write context
            m_asyncOp = AsyncOperationManager.CreateOperation(new object());

            // Builds the initial list in the constructor so CommsObjects is populated as soon as
            // the object exists.
            UpdateCommsObjectList();
        }

        /// <summary>
        /// Unhooks the per-unit FlashTableChanged handlers and hands back the low-level connection
        /// point so a caller can reuse or dispose it; the four connection events stay subscribed.
        /// </summary>
        internal override object Shutdown()
        {
            base.Shutdown();
            lock (commsObjectListLock)
            {
                foreach (var co in m_commsObjects)
                {
                    co.CoreVbf.FlashTableChanged -= CoreVbf_FlashTableChanged;
                }
            }
            return m_conPoint;
        }

        internal override int GetAddress()
        {
            // Returns 0 when there is no underlying connection point instead of throwing.
            if (m_conPoint != null)
            {
                return m_conPoint.Address;
            }
            return 0;
        }

        internal override ConnectionType GetConnectionType()
        {
            // Any connection type other than IP is reported as SERIAL.
            if (m_conPoint.GetConnectionType() == BlackfinConnectionPoint.ConnectionType.IP)
            {
                return ConnectionType.IP;
            }
            return ConnectionType.SERIAL;
        }

        internal override void BroadcastPing()
        {
            m_conPoint.BroadcastPing();
        }

        internal override void BroadcastPong(byte subcommand)
        {
            m_conPoint.BroadcastPong(subcommand);
        }

        internal override void RediscoverUnits()
        {
            m_conPoint.RediscoverUnits();
        }

        // This is the meat of the class. It removes any comms objects that are no longer present, adds any new objects, and
        // updates the commsObjectMinusTool list.
        internal override void UpdateCommsObjectList()
        {

            // Both passes and the rebuild of the minus-tools list run under one lock, so readers
            // never see the two lists out of step.
            lock (commsObjectListLock)
            {
                // Remove any comms objects that aren't currently in our connPoint's list
                for (var i = 0; i < m_commsObjects.Count; i++)
                {
                    // Entries are matched to units by reference, not by value.
                    var bFound = false;
                    foreach (var item in m_conPoint.VirtualBlackfins)
                    {
                        if (m_commsObjects[i].CoreVbf == item)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // Unhook the event handler
                        m_commsObjects[i].CoreVbf.FlashTableChanged -= CoreVbf_FlashTableChanged;
                        // The handler is unhooked before Cleanup and removal so a removed unit can
                        // no longer raise settings-change events into this list.
                        m_commsObjects[i].Cleanup();
                        m_commsObjects.RemoveAt(i);
                        // Now handle the case when the list got shorter by one and the index i is now past the end of the list.
                        i--;
                    }
                }
                // Add any comms objects that are in the current connPoint list, but not in ours
                foreach (var item in m_conPoint.VirtualBlackfins)
                {
                    var bFound = false;
                    foreach (var state in m_commsObjects)
                    {
                        if (state.CoreVbf == item)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // No matching comms object was found, so create a new one
                        var state = new CommsObjectState(item);
                        // Only the unit the low-level point reports as connected is flagged as
                        // local; all others keep the default.
                        if (ReferenceEquals(item, m_conPoint.ConnectedUnit))
                        {
                            state.IsLocalUnit = true;
                        }
                        // Hook up the event watcher for our version of FlashTableChanged (different signature as our
                        // event handler signature isn't compatible with the blackfindevent handler signature).
                        state.CoreVbf.FlashTableChanged += CoreVbf_FlashTableChanged;
                        // Hook up the event handlers
                        state.HookupHandlers();
                        // Add the object to our list
                        m_commsObjects.Add(state);
                    }
                }

                // Build up our list of comms objects that don't support the Tool capability
                var toolCapability = new Capability.Tool();
                // Deferred query; it is enumerated only by the AddRange below, while the lock is
                // still held.
                var commsObjectsMinusTools = from x in m_commsObjects
                                             where !toolCapability.IsSupportedBy(x)
                                             select x;
                // Cleared and refilled in place rather than replaced, because the read-only
                // wrapper handed out to callers wraps this same list instance.
                m_commsObjectsMinusTools.Clear();
                m_commsObjectsMinusTools.AddRange(commsObjectsMinusTools);
            }
        }

        // This is a wrapper to be called when a Flash Table Changed event is raised by one of the comms objects. We need
        // this since, in order to trigger the proper external settings change event, we need to find the right commsObjectState
        // to pass as part of the event. Only the core VBF can be discerned from the VBF objects, so we need to extract the
        // right commsObjectState so that the event watchers can directly identify which are changed.
        private void CoreVbf_FlashTableChanged(object sender, BlackfinEventArgs<bool> localChangeArgs)
        {
            // If this was a local change, ignore it as we don't want local changes to trigger the external changes event!
            if (localChangeArgs.m_Data)
            {
                // Local changes return here, so they never reach the external-settings path.
                return;
            }

            // If the sender is not a VirtualBlackfin, vbf is null and no entry matches.
            var vbf = sender as VirtualBlackfin;
            CommsObjectState changedState = null;
            // Find the matching CommsObjectState
            lock (commsObjectListLock)
            {
                // SingleOrDefault gives null if no entry holds this VirtualBlackfin, for example
                // when the event arrives after the unit was removed from the list.
                changedState = m_commsObjects.SingleOrDefault(cso =>
                {
                    if (ReferenceEquals(cso.CoreVbf, vbf))
                    {
                        return true;
                    }
                    return false;
                });
            }

            if (changedState == null)
            {
                return;
            }

            // Trigger the external CommsManager external settings change event and send along the vbf as the thing to be checked against
            var changedObjects = new List<CommsObjectState>() { changedState };
            // Raised outside the lock, so subscribers may read the comms object lists without
            // deadlocking on it.
            TriggerExternalSettingsChangeEvent(changedObjects);
        }

        // Re-declare the handler function to be re-entrant with the GUI thread (if requested by caller)
        private void m_conPoint_ConnectionResumedEvent()
        {
            // Moved onto a pool thread so the low-level event thread returns at once, then
            // marshalled back through the captured context.
            ThreadPool.QueueUserWorkItem(delegate(object wobj)
                {
                    if (m_asyncOp != null)
                    {
                        m_asyncOp.Post(delegate(object obj)
                            {
                                // Here we are back in the GUI thread in the standard read-modify-write context.
                                TriggerConnectionReestablishedEvent();
                            }, null);
                    }
                    else
                    {
                        // m_asyncOp is assigned in the constructor, so this direct path runs only
                        // if it was never set.
                        TriggerConnectionReestablishedEvent();
                    }
                });
        }

        // Re-declare the handler function to be re-entrant with the GUI thread (if requested by caller)
        private void m_conPoint_ConnectionResetEvent(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs)
        {
            ThreadPool.QueueUserWorkItem(delegate(object wobj)
                {
                    if (m_asyncOp != null)
                    {
                        m_asyncOp.Post(delegate(object obj)
                            {
                                // Here we are back in the GUI thread in the standard read-modify-write context.
                                ConnectionResetHandler(newVbfs, removedVbfs);
                            }, null);
                    }
                    else
                    {
                        ConnectionResetHandler(newVbfs, removedVbfs);
                    }
                });
        }

        // We got a connection reset. It is caused because one of the connPoint objects has shutdown itself due to
        // too may send failures. This likely means either the unit went away or the comms stack had too much stuff
        // fail and we can not safely resend the packets as it would not have the same behavior as the first time.
        //
        // Note that due to the way the lowest levels of Pritara old codes works, the connpoint object will remain in place
        // but be in a reset state forever (and ignore all packets that are sent to it forever). However a new connpoint
        // will have been created that contains the units visible to the machine when this event was generated. That is why in
        // the above code we have the 'removedVbfs' and 'newVbfs' lists, so that when those changes are pushed all the way up
        // to the GUI, it properly understands how the real world changed for these devices.
        private void ConnectionResetHandler(List<VirtualBlackfin> newVbfs, List<VirtualBlackfin> removedVbfs)
        {
            // These are new wrapper objects, separate from the entries in m_commsObjects, so
            // subscribers must match them to the list by CoreVbf rather than by reference.
            var newCSOs = new List<CommsObjectState>();
            var removedCSOs = new List<CommsObjectState>();
            foreach (var item in newVbfs)
            {
                newCSOs.Add(new CommsObjectState(item));
            }
            foreach (var item in removedVbfs)
            {
                removedCSOs.Add(new CommsObjectState(item));
            }
            // The list is rebuilt before the event is raised so handlers already see the new set
            // of units.
            UpdateCommsObjectList();

            // Now bubble things up the call stack
            TriggerConnectionReestablishedWithChangesEvent(newCSOs, removedCSOs);
        }

        // Re-declare the handler function to be re-entrant with the GUI thread (if requested by caller)
        private void m_conPoint_ConnectionPausedEvent()
        {
            // Same pattern as the resumed handler: pool thread first, then Post back to the
            // captured context.
            ThreadPool.QueueUserWorkItem(delegate(object wobj)
                {
                    if (m_asyncOp != null)
                    {
                        m_asyncOp.Post(delegate(object obj)
                            {
                                // Here we are back in the GUI thread in the standard read-modify-write context.
                                TriggerConnectionInterrupted();
                            }, null);
                    }
                    else
                    {
                        TriggerConnectionInterrupted();
                    }
                });
        }

        // Re-declare the handler function to be re-entrant with the GUI thread (if requested by caller)
        private void m_conPoint_ConnectionCompleteEvent()
        {
            // A completed connection is reported through the same reestablished event as a resumed
            // one, so subscribers cannot tell the two apart.
            ThreadPool.QueueUserWorkItem(delegate(object wobj)
                {
                    if (m_asyncOp != null)
                    {
                        m_asyncOp.Post(delegate(object obj)
                            {
                                // Here we are back in the GUI thread in the standard read-modify-write context.
                                TriggerConnectionReestablishedEvent();
                            }, null);
                    }
                    else
                    {
                        TriggerConnectionReestablishedEvent();
                    }
                });
        }
    }
}
