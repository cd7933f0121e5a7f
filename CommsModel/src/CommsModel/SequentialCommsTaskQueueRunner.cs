/*
 * Runs queued tasks one after another, starting the next only from the callback of the previous
 * one, and stops at the first task that does not pass. One enumerator and one payload dictionary
 * are shared by every step. Each step stores its task's payload, moves the enumerator on and
 * starts the next task, and the last step hands the collected payloads to the final handler. A
 * failure, a cancellation or a cancelled token ends the run at once with the failing task's
 * message.
 */
using System;
using System.Collections.Generic;


namespace CommsModel
{
    internal sealed class SequentialCommsTaskQueueRunnerFactory : CommsTaskQueueRunnerFactoryBase<SequentialCommsTaskQueueRunner>
    {
        internal override SequentialCommsTaskQueueRunner CreateQueueRunner(IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject)
        {
            return new SequentialCommsTaskQueueRunner(commsTasks, commsObject);
        }
    }

    /// <summary>
    /// Handles a queue of comms tasks.
    /// Does not execute the next task until the last one has finished
    /// </summary>
    internal sealed class SequentialCommsTaskQueueRunner : CommsTaskQueueRunnerBase
    {
        internal SequentialCommsTaskQueueRunner(IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject)
            : base(commsTasks, commsObject)
        {
        }

        public SequentialCommsTaskQueueRunner()
        {
            throw new InvalidOperationException("This constructor should not be used");
        }

        public override void ExecuteTasks(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            IEnumerator<ICommsTask> currentTask = m_commsTasks.GetEnumerator();
            // The result is not checked, so the queue needs at least one task.
            currentTask.MoveNext();

            var internalState = new InternalState(handler, currentTask);

            ExecuteTask(internalState, cancelToken);
        }    

        sealed class InternalState
        {
            internal Dictionary<ICommsTask, ICommsTaskResultPayload> Payloads;

            internal InternalState(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> handler, IEnumerator<ICommsTask> currentTask)
            {
                FinalHandler = handler;                
                CurrentTask = currentTask;
                Payloads = new Dictionary<ICommsTask, ICommsTaskResultPayload>();
            }

            internal Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> FinalHandler
            {
                get;
                private set;
            }

            internal IEnumerator<ICommsTask> CurrentTask
            {
                get;
                private set;
            }
        }

        #region PrivateMethods

        private void ExecuteTask(InternalState state, CommsTaskQueueCancellationToken cancelToken)
        {
            ICommsTask taskToExecute = state.CurrentTask.Current;

            taskToExecute.ExecuteTask(m_commsObject, (commsResult, payload) => 
            {
                // Checking the token here stops the chain even when the task itself reported PASS.
                if (commsResult == CommsTaskResult.PASS && !cancelToken.Canceled)
                {
                    state.Payloads.Add(taskToExecute, payload);

                    if (state.CurrentTask.MoveNext())
                    {
                        // A fresh state object, but with the same enumerator and Payloads
                        // dictionary, so payloads accumulate across steps.
                        InternalState newState = new InternalState(state.FinalHandler, state.CurrentTask) { Payloads = state.Payloads };
                        ExecuteTask(newState, cancelToken);
                    }
                    else if (state.FinalHandler != null)
                    {
                        state.FinalHandler(CommsTaskResult.PASS, null, state.Payloads);
                    }
                }
                else
                {
                    if (state.FinalHandler != null)
                    {
                        Dictionary<CommsObjectState, List<string>> errors = new Dictionary<CommsObjectState, List<string>>();
                        // Holds only the stopping task's InfoString; that task's payload is not
                        // added to Payloads.
                        errors.Add(m_commsObject, new List<string> { payload.InfoString });

                        // If the token was cancelled while a task passed, the run still ends here
                        // and reports CANCELED, with the standard payload's empty message.
                        // Example: for tasks A, B and C where B times out, the result is FAIL with
                        // B's timeout text and only A's payload, and C never starts.
                        state.FinalHandler(cancelToken.Canceled ? CommsTaskResult.CANCELED : commsResult, errors, state.Payloads);
                    }                    
                }            
            }, cancelToken);

                

        }

        #endregion

    }
}
