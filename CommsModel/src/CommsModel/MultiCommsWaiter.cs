using System;
using System.Collections.Generic;
using System.Threading;

namespace CommsModel
{
    /// <summary>
    /// Used to start a number of waiters, which will produce a response when all waiters have finished.
    /// </summary>
    internal sealed class MultiCommsWaiter
    {
        public MultiCommsWaiter()
        {
        }

        /// <summary>
        /// Adds 2000 ms to the task's own timeout so the task can report its own timeout before the
        /// waiter gives up; Infinite is left as it is.
        /// </summary>
        internal void AddWaitHandleToWaitFor(WaitHandle handle, int timeout)
        {
            lock (waitHandlesLock)
            {
                waitHandles.Add(handle, new WaiterData { TimeOut = timeout == Timeout.Infinite ? Timeout.Infinite : timeout + 2000 });
            }
        }

        /// <summary>
        /// Must be set before StartWaiting, because the last callback reads it under the lock.
        /// </summary>
        internal void SetHandler(Action handler)
        {
            finalHandler = handler;
        }

        internal void StartWaiting()
        {
           
            lock (waitHandlesLock)
            {
                // The keys are copied out because the loop writes back into the dictionary, and
                // that would break a live enumeration.
                WaitHandle[] waitHandleArray = new WaitHandle[waitHandles.Count];
                waitHandles.Keys.CopyTo(waitHandleArray, 0);

                foreach (var waitHandle in waitHandleArray)
                {
                    var regWaitData = waitHandles[waitHandle];

                    // Handle callbacks when the items we are waiting for return or time out
                    RegisteredWaitHandle reghandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, WaitHandlerCallback, waitHandle, regWaitData.TimeOut, true);
                    regWaitData.RegWaitHandle = reghandle;
                    waitHandles[waitHandle] = regWaitData;
                }
            }
        }

        /// <summary>
        /// Call back function for when we have finished waiting on a handle
        /// If all of the handles have expired and we have a handler, call it
        /// </summary>
        /// <param name="state">Handle we have finished waiting  for</param>
        /// <param name="timedOut">True if we waited for the requested time and didn't get a response</param>
        private void WaitHandlerCallback(Object state, Boolean timedOut)
        {
            // Signalled and timed-out handles are handled the same way; timedOut is not looked at.
            WaitHandle handle = state as WaitHandle;

            lock (waitHandlesLock)
            {
                if (waitHandles.ContainsKey(handle))
                {
                    // Unregistered with no handle to signal, as this one is closed below; a task
                    // that reports late can find Set throwing.
                    waitHandles[handle].RegWaitHandle.Unregister(null);

                    waitHandles.Remove(handle);
                    handle.Close();
                }
                else
                {
                    throw new Exception("Handle should be in the dictionary");
                }

                // Call the finished handler
                if (waitHandles.Count == 0 && finalHandler != null)
                {
                    finalHandler.Invoke();
                }
            }
        }            

        readonly Dictionary<WaitHandle, WaiterData> waitHandles = new Dictionary<WaitHandle, WaiterData>();
        readonly Object waitHandlesLock = new Object();
        Action finalHandler;

        private class WaiterData
        {
            internal int TimeOut;
            internal RegisteredWaitHandle RegWaitHandle;
        }
    }
}
