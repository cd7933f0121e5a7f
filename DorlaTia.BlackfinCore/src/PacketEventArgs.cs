/*
 * Base for a request that waits for one reply packet and completes by reply, timeout or
 * cancellation. ExecuteAsync records the command pair and registers a one-shot thread-pool wait,
 * with the timeout, on an auto-reset event. A derived class calls DataReceived when its reply
 * arrives, which signals that event and a separate manual-reset event used by BlockWait. The wait
 * callback or Cancel unregisters and closes the event under a lock on the instance, then posts
 * OpComplete or OpFailed through the captured AsyncOperation, and those call the derived
 * NotifyUser.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// PacketEventArgs
    /// </summary>
    /// <remarks> 
    /// This class is an abstract implementation of the Event-based Asynch. Pattern.
    /// It provides an abstract NotifyUser class whose value will be supplied by the Event-based
    /// Table Adapter Asynch. Client.
    /// </remarks>
    abstract internal class PacketEventArgs : EventArgs
    {
        #region Members
        private readonly object eventAsyncOpID = new object();
        private RegisteredWaitHandle m_WaitHandler;
        private AsyncOperation       m_AsyncOp;
        protected        PacketWaitData m_WaitData;
        private AutoResetEvent       m_AutoResetEvent;
        private readonly ManualResetEvent m_completedEvent = new ManualResetEvent(false);
        private int                  m_timeout;
        internal IPacketTransmitter  m_packetTransmitter;
        internal bool m_bSyncAPIOperation;
        /// <summary>
        /// Only the value -1 is checked here: it makes an expired wait complete as success instead
        /// of TIMED_OUT.
        /// </summary>
        internal int m_nPendingResponses = 1;

        /// <summary>
        /// Read before ExecuteAsync, m_WaitData is null and these throw NullReferenceException.
        /// </summary>
        internal byte Command { get { return m_WaitData.command; } }
        internal byte SubCommand { get { return m_WaitData.subcommand; } }

        internal VirtualBlackfin Device { get; private set; }
        internal object          UserState { get; set; }
        internal AutoResetEvent EventWaitHandle { get { return m_AutoResetEvent; } }


        /// <summary>
        /// SUCCESS is an alias with the same value as SUCCEEDED.
        /// </summary>
        internal enum Result { SUCCEEDED, TIMED_OUT, CANCELLED, SUCCESS = SUCCEEDED }

        protected PacketEventArgs()
        {}

        #endregion

        /// <summary>
        /// Implements an EAP Execution Method
        /// </summary>
        internal virtual void ExecuteAsync(VirtualBlackfin vbf, byte command, byte subcommand, int timeout)
        {
            this.m_timeout = timeout;
            Device = vbf;
            m_WaitData = new PacketWaitData(command, subcommand);
            m_AutoResetEvent = new AutoResetEvent(false);

            // When set, the operation and the wait are created on a thread-pool thread.
            // AsyncOperationManager then captures that thread's context, so completion callbacks
            // are not posted back to the calling thread, which may be blocked in BlockWait.
            if (m_bSyncAPIOperation)
            {
                ThreadPool.QueueUserWorkItem(
                    delegate(object done)
                        {
                            m_AsyncOp = AsyncOperationManager.CreateOperation(eventAsyncOpID);
                            m_WaitHandler = ThreadPool.RegisterWaitForSingleObject(
                                m_AutoResetEvent,
                                PacketWaitCallback,
                                null,
                                timeout,
                                true);
                        });
            }
            else
            {
                m_AsyncOp = AsyncOperationManager.CreateOperation(eventAsyncOpID);
                m_WaitHandler = ThreadPool.RegisterWaitForSingleObject(
                                m_AutoResetEvent,
                                PacketWaitCallback,
                                null,
                                timeout,
                                true);
            }
        }

        /// <summary>
        /// Waits on an event of its own, which DataReceived sets, so the registered wait on the
        /// auto-reset event still sees the same signal.
        /// </summary>
        internal bool BlockWait()
        {
            // The manual-reset event stays set once DataReceived runs, so later calls return true
            // at once; false means the timeout passed without a reply.
            return m_completedEvent.WaitOne(m_timeout);
        }

        internal virtual bool IsPacket(Packet pkt, byte command, byte subCommand)
        {
            return
                (m_WaitData.command == command) &&
                (m_WaitData.subcommand == subCommand) &&
                ValidatePacket(pkt, command, subCommand);
        }

        internal virtual bool ValidatePacket(Packet pkt, byte command, byte subCommand)
        {
            return true;
        }
        
        protected void DataReceived()
        {
            // The manual event is set first so BlockWait is released even if Cleanup already
            // closed the auto-reset event, which makes Set throw ObjectDisposedException.
            m_completedEvent.Set();
            try
            {
                m_AutoResetEvent.Set();
            }
            catch (System.ObjectDisposedException) // Due to timeout.
            {     }
        }

        internal void Cancel()
        {
            lock (this)
            {
                // The lock plus the null check make Cancel and PacketWaitCallback mutually
                // exclusive: whichever runs first clears m_WaitHandler, and the other does
                // nothing.
                if (m_WaitHandler != null /* != null implies not yet called complete */)
                {
                    Cleanup();
                    m_AsyncOp.PostOperationCompleted(OpFailed, PacketEventArgs.Result.CANCELLED);
                }
            }
        }


        private void Cleanup()
        {
            lock (this)
            {
                if (m_WaitHandler /* not null */ != null)
                {
                    m_WaitHandler.Unregister(null);
                    m_WaitHandler = null; // Can now only be referenced locally.
                }

                // Closes the auto-reset event on every call; a later DataReceived then hits the
                // ObjectDisposedException it catches.
                m_AutoResetEvent.Close();
            }
        }


        private void PacketWaitCallback(object state, bool timedOut)
        {
            lock (this)
            {
                if (m_WaitHandler != null /* == null implies it has been executed already */)
                {
                    Cleanup();                    

                    // A signal from DataReceived arrives with timedOut false and posts OpComplete.
                    if(timedOut && this.m_nPendingResponses != -1)
                    {
                        m_AsyncOp.PostOperationCompleted(OpFailed, Result.TIMED_OUT);
                    }
                    else
                    {
                        m_AsyncOp.PostOperationCompleted(OpComplete, null);
                    }
                }
            }
        }

       
        /// <summary>
        /// Asynch. Operation thread execution methods
        /// </summary>
        private void OpComplete(object obj)
        {
            NotifyUser(PacketEventArgs.Result.SUCCEEDED);
        }

        private void OpFailed(object result)
        {
            // Both timeout and cancellation report to the transmitter before the derived class is
            // notified.
            m_packetTransmitter.PacketTimedOut(this);
            NotifyUser((PacketEventArgs.Result)result);
        }


        /// <summary> This must be implemented in the derived type
        /// </summary>
        protected abstract void NotifyUser(PacketEventArgs.Result result);
    }
}
