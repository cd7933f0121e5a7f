/*
 * Runs one shared task list against every supplied comms object and reports a single combined
 * result. For each object it creates a runner from QueueRunnerFactory and a QueueState with its
 * own AutoResetEvent, and registers that handle with a MultiCommsWaiter under the summed task
 * timeout. Each runner's callback copies payloads and errors into its QueueState, unsubscribes
 * from cancellation, marks the state completed and sets the handle. When the waiter fires its
 * handler, the states are merged into per-object error and payload dictionaries, and one CANCELED,
 * PASS or FAIL result is posted through PostQueueCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PeopleCounterModel;

namespace CommsModel
{
  internal class PerTaskCommsTaskQueue<QueueRunner, QueueRunnerFactory> : CommsTaskQueue<QueueRunner, QueueRunnerFactory> 
    where QueueRunner : CommsTaskQueueRunnerBase, new() where QueueRunnerFactory : CommsTaskQueueRunnerFactoryBase<QueueRunner>, new()
  {
    #region Public functions
    
    /// <summary>
    /// Execute the contained queue on the CommsObjects provided.
    /// </summary>
    /// <param name="commsObjects">The Comms objects to run the queue on</param>
    public override void ExecuteQueue(IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      if (commsObjects == null)
      {
        throw new ArgumentNullException("commsObjects");
      }
      if (handler == null)
      {
        throw new ArgumentNullException("handler");
      }
      if (cancelToken == null)
      {
        throw new ArgumentNullException("cancelToken");
      }
      // Count() enumerates the sequence once here, and the sequence is then copied into a list so
      // that later steps work on a fixed set.
      if (commsObjects.Count() == 0)
      {
        throw new ArgumentException("No comms objects were provided", "commsObjects");
      }
      if (AsyncOp == null)
      {
        throw new InvalidOperationException("Cannot execute a comms task queue outside of the CommsManager!");
      }

      // Create a task list from the queue
      List<CommsObjectState> commsObjectList = new List<CommsObjectState>();
      commsObjectList.AddRange(commsObjects);

      // The per-handle timeout is the plain sum of task timeouts, or -1 if any task has no limit.
      // For example, tasks of 500 and 1500 give 2000, and unlike TotalTimeout no overhead is
      // added.
      int timeoutMilliseconds = 0;
      foreach (ICommsTask task in this.m_taskQueue)
      {
        if (task.TimeOut == -1)
        {
          timeoutMilliseconds = -1;
          break;
        }
        else
        {
          timeoutMilliseconds += task.TimeOut;
        }
      }

      // Locally track the state of each Comms Task we process
      List<QueueState> queueState = new List<QueueState>();
      QueueRunnerFactory queueRunnerFactory = new QueueRunnerFactory();
      MultiCommsWaiter waiter = new MultiCommsWaiter();
      foreach(CommsObjectState commsObject in commsObjectList)
      {
        // Every runner receives the same m_taskQueue list along with its own comms object.
        QueueRunner runner = queueRunnerFactory.CreateQueueRunner(this.m_taskQueue, commsObject);
        // The initializer gives each object a fresh, empty payload dictionary, so an object that
        // times out still reports one.
        QueueState newQueueState = new QueueState(cancelToken)
        {
          CommsObject = commsObject,
          Error = false,
          ErrorStrings = new List<string>(),
          Payloads = new Dictionary<ICommsTask, ICommsTaskResultPayload>(),
          WaitHandle = new AutoResetEvent(false)
        };
        queueState.Add(newQueueState);
        waiter.AddWaitHandleToWaitFor(newQueueState.WaitHandle, timeoutMilliseconds);
        runner.ExecuteTasks((CommsTaskResult commsResult, Dictionary<CommsObjectState, 
                                                         List<string>> results,
                                                         Dictionary<ICommsTask, ICommsTaskResultPayload> taskPayloads) =>
        {
          // The runner's dictionary replaces the empty one created above.
          newQueueState.Payloads = taskPayloads;
          // FAIL sets Error and flattens the error strings from every entry in results into this
          // object's list.
          if (commsResult == CommsTaskResult.FAIL)
          {
            newQueueState.Error = true;
            foreach (KeyValuePair<CommsObjectState, List<string>> thisTaskResult in results)
            {
              foreach (string thisTaskError in thisTaskResult.Value)
              {
                newQueueState.ErrorStrings.Add(thisTaskError);
              }
            }
          }
          // CANCELED only marks the state and keeps the messages, because the overall result later
          // comes from the token itself.
          if (commsResult == CommsTaskResult.CANCELED)
          {
            // we set this ourselves in response to a cancel, it's just to unblock the wait.
            newQueueState.Canceled = true;
            foreach (KeyValuePair<CommsObjectState, List<string>> thisTaskResult in results)
            {
              foreach (string thisTaskError in thisTaskResult.Value)
              {
                newQueueState.ErrorStrings.Add(thisTaskError);
              }
            }
          }

          // we are done executing, no longer need to be canceled.
          newQueueState.RemoveCancellationHandler();
          // Completed is set before the handle is signalled, so once the wait for this handle ends
          // the state already reads as finished.
          newQueueState.Completed = true;

          try
          {
            newQueueState.WaitHandle.Set();

          }
          catch (ObjectDisposedException)
          {
            // OK, this happens when the queue has timed out
            // just ignore it...
          }
        }, cancelToken);
      }

      // Runs once every handle is set or has timed out; a timed-out object contributes its state
      // as it stood at that moment, marked as an error unless it was cancelled.
      waiter.SetHandler(() =>
      {
        Dictionary<CommsObjectState, List<string>> overallErrors = new Dictionary<CommsObjectState, List<string>>();
        Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> payloads = new Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>();
        foreach (QueueState state in queueState)
        {
          // A state that is neither completed nor cancelled means the wait ran out, so the object
          // is marked with a timeout error.
          if (!state.Completed && !state.Canceled)
          {
            state.Error = true;
            state.ErrorStrings.Add("Timed out waiting for the comms tasks to complete");
          }
          // Every object gets a payload entry, even after errors. An object listed twice in
          // commsObjects makes this Add throw, while its errors would be merged below.
          payloads.Add(state.CommsObject, state.Payloads);
          if (state.Error || state.Canceled)
          {
            if (!overallErrors.ContainsKey(state.CommsObject))
            {
              overallErrors.Add(state.CommsObject, state.ErrorStrings);
            }
            else
            {
              overallErrors[state.CommsObject].AddRange(state.ErrorStrings);
            }
          }
        }

        // A cancelled token gives CANCELED even if some objects passed. PASS requires no errors
        // and posts null for them, and otherwise FAIL carries the per-object error lists.
        if (cancelToken.Canceled == true)
        {
          PostQueueCompleted(handler, CommsTaskResult.CANCELED, overallErrors, payloads);
        }
        else
        {
          if (overallErrors.Count() == 0)
          {
            PostQueueCompleted(handler, CommsTaskResult.PASS, null, payloads);
          }
          else
          {
            PostQueueCompleted(handler, CommsTaskResult.FAIL, overallErrors, payloads);
          }
        }
      });
      // Waiting starts only after every handle is registered and the handler is set.
      waiter.StartWaiting();
    }
    #endregion Public functions
  }
}
