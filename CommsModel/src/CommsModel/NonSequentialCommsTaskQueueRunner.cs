/*
 * Starts every queued task at once and reports one combined result after all of them have answered
 * or timed out. Each task gets its own state record and AutoResetEvent. The task's callback
 * records the outcome and signals the event, while MultiCommsWaiter watches all events and calls
 * the final handler when the last one finishes. That handler folds the records into one error list
 * and a payload per task, then picks CANCELED, PASS or FAIL.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CommsModel
{
    internal sealed class NonSequentialCommsTaskQueueRunnerFactory : CommsTaskQueueRunnerFactoryBase<NonSequentialCommsTaskQueueRunner>
    {
        internal override NonSequentialCommsTaskQueueRunner CreateQueueRunner(IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject)
        {
            return new NonSequentialCommsTaskQueueRunner(commsTasks, commsObject);
        }
    }
    
    /// <summary>
    /// Does not guarantee the execution order of the tasks
    /// </summary>
    internal sealed class NonSequentialCommsTaskQueueRunner : CommsTaskQueueRunnerBase
    {
        internal NonSequentialCommsTaskQueueRunner (IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject)
            :base(commsTasks, commsObject)
        {
        }

        public NonSequentialCommsTaskQueueRunner()
        {
            // Throws on every call; a usable runner needs the task list and comms object that only
            // the internal constructor takes.
            throw new InvalidOperationException("This constructor should not be used");
        }

        public override void ExecuteTasks(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            List<InternalState> internalState = new List<InternalState>();

            MultiCommsWaiter multiCommsWaiter = new MultiCommsWaiter();

            foreach (var task in m_commsTasks)
            {
                var state = new InternalState { CommsTask = task, ErrorString = String.Empty, Error = false, WaitHandle = new AutoResetEvent(false) };
                internalState.Add(state);

                // Registered before the task starts. The waiter adds 2000 ms of grace to each
                // finite TimeOut, so a 10000 ms task is waited on for 12000 ms.
                multiCommsWaiter.AddWaitHandleToWaitFor(state.WaitHandle, task.TimeOut);

                task.ExecuteTask(m_commsObject, (commsResult, payload) =>
                    {
                        if (commsResult == CommsTaskResult.FAIL)
                        {
                            state.ErrorString = payload.InfoString;
                            state.Error = true;
                        }
                        else if (commsResult == CommsTaskResult.CANCELED)
                        {
                            state.Canceled = true;
                        }
                        else
                        {
                            // Only a PASS stores a payload; failed and cancelled tasks keep a null
                            // Payload.
                            state.Payload = payload;
                        }

                        // Signal the wait handle
                        // The wait handle may have been closed so it could throw an exception
                        try
                        {
                            state.WaitHandle.Set();
                        }
                        catch
                        {
                        }

                    }, cancelToken);
            }

            if (handler != null)
            {
                multiCommsWaiter.SetHandler(() =>
                    {
                        Dictionary<CommsObjectState, List<string>> errors = new Dictionary<CommsObjectState, List<string>>();
                        Dictionary<ICommsTask, ICommsTaskResultPayload> payloads = new Dictionary<ICommsTask, ICommsTaskResultPayload>();
                        bool cancel = false;

                        // A task whose wait timed out before its callback ran still has Error and
                        // Canceled false and a null Payload, so it counts toward PASS.
                        foreach (var item in internalState)
                        {
                            if (item.Error)
                            {
                                List<string> errorList;
                                if (errors.TryGetValue(m_commsObject, out errorList))
                                {
                                    errorList.Add(item.ErrorString);
                                }
                                else
                                {
                                    // Every error goes under the one m_commsObject key, so errors
                                    // holds at most one entry. For example, two failed tasks give
                                    // one key with two strings.
                                    errors.Add(m_commsObject, new List<string> { item.ErrorString });
                                }
                            }

                            if (item.Canceled)
                            {
                                cancel = true;
                            }

                            // Keyed by task instance, so queuing the same instance twice makes Add
                            // throw.
                            payloads.Add(item.CommsTask, item.Payload);
                        }

                        // Cancellation outranks errors: one cancelled task or a cancelled token
                        // yields CANCELED even when other tasks failed, and the errors are still
                        // passed.
                        if (cancel || cancelToken.Canceled)
                        {
                            handler(CommsTaskResult.CANCELED, errors, payloads);
                        }
                        else if (errors.Count == 0)
                        {
                            handler(CommsTaskResult.PASS, null, payloads);
                        }
                        else
                        {
                            handler(CommsTaskResult.FAIL, errors, payloads);
                        }
                    });
            }

            // Called after all tasks have started and the handler is set. An event signalled
            // earlier stays set, so its wait completes as soon as it is registered. With no tasks
            // nothing is registered, and the final handler is never called.
            multiCommsWaiter.StartWaiting();
        }

        sealed class InternalState
        {
            internal InternalState()
            {
                WaitHandle = null;
                CommsTask = null;
                Payload = null;
                ErrorString = string.Empty;
                Error = false;
                Canceled = false;
            }

            internal AutoResetEvent WaitHandle
            {
                get;
                set;
            }

            internal ICommsTask CommsTask
            {
                get;
                set;
            }

            internal ICommsTaskResultPayload Payload
            {
                get;
                set;
            }

            internal string ErrorString
            {
                get;
                set;
            }

            internal bool Error
            {
                get;
                set;
            }

            internal bool Canceled
            {
                get;
                set;
            }

        }        
    }
}
