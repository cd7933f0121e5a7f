/*
 * Base for queues that hold a list of comms tasks and run them against one or more comms objects,
 * reporting one completion to a handler the caller supplies. Tasks are added under
 * m_taskQueueLock. Subclasses implement ExecuteQueue and finish by calling PostQueueCompleted,
 * which routes the result through AsyncOp so the handler runs in the context that AsyncOperation
 * captured. AsyncOp must therefore be set before a queue completes. QueueState is the per-object
 * record a subclass fills in while runners execute, and it stays subscribed to the cancellation
 * token until it is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace CommsModel
{
  internal abstract class CommsTaskQueue<QueueRunner, QueueRunnerFactory> : ICommsTaskQueue
    where QueueRunner : CommsTaskQueueRunnerBase, new() where QueueRunnerFactory : CommsTaskQueueRunnerFactoryBase<QueueRunner>, new()
  {
    #region Abstract Functions

    /// <summary>
    /// Implementations report the overall result, error strings keyed by comms object, and each
    /// object's payloads keyed by task.
    /// </summary>
    public abstract void ExecuteQueue(IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler, CommsTaskQueueCancellationToken cancelToken);

    #endregion Abstract Functions

    #region private variables
    /// <summary>
    /// The container of tasks to execute.
    /// </summary>
    protected readonly List<ICommsTask> m_taskQueue;
    #endregion private variables

    #region public tasks

    // Implementing Task interface
    public uint Count { get { return ((uint)m_taskQueue.Count); } }

    /// <summary>
    /// Used for thread safety.
    /// </summary>
    protected readonly object m_taskQueueLock = new object();

    /// <summary>
    /// Constructor
    /// </summary>
    internal CommsTaskQueue()
    {
      m_taskQueue = new List<ICommsTask>();
    }

    // Interface Implementation
    public void AddTask(ICommsTask task)
    {
      // Null is rejected here, so every stored task can be dereferenced when timeouts are summed.
      if (task == null)
      {
        throw new ArgumentNullException("task");
      }

      lock (m_taskQueueLock)
      {
        m_taskQueue.Add(task);
      }
    }

    // Interface Implementation
    public int TotalTimeout()
    {
      // Sums the task timeouts in milliseconds, and -1 on any task means no limit and makes the
      // whole result -1. Example: tasks of 1000 and 3000 sum to 4000, and with the 2000 of
      // overhead the method returns 6000.
      int totalTimeout = 0;

      lock (m_taskQueueLock)
      {
        foreach (ICommsTask task in m_taskQueue)
        {
          if (task.TimeOut != -1)
          {
            totalTimeout += task.TimeOut;
            // A negative sum means the addition wrapped past Int32.MaxValue, so it is clamped. A
            // later addition can wrap again and is clamped again.
            if (totalTimeout < 0)
            {
              totalTimeout = Int32.MaxValue;
            }
          }
          else
          {
            totalTimeout = -1;
            break;
          }
        }
      }

      if (totalTimeout == -1)
      {
        return totalTimeout;
      }
      else
      {
        // for some overhead
        int timeoutWithOverhead = totalTimeout + 2000;
        // Adding the 2000 overhead to a sum near Int32.MaxValue wraps negative, so the result is
        // clamped to Int32.MaxValue.
        if (timeoutWithOverhead < 0)
        {
          return Int32.MaxValue;
        }
        return timeoutWithOverhead;
      }
    }

    #endregion public tasks

    // async task queue 
    public AsyncOperation AsyncOp { get; set; }

    protected void PostQueueCompleted(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler, CommsTaskResult result, Dictionary<CommsObjectState, List<string>> errors, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> payloads)
    {
      QueueCompletedData operationCompletedData = new QueueCompletedData();
      operationCompletedData.handler = handler;
      operationCompletedData.result = result;
      operationCompletedData.errors = errors;
      operationCompletedData.payloads = payloads;

      // PostOperationCompleted runs QueueCompleted in the context AsyncOp captured and ends that
      // operation, so one AsyncOp carries one completion.
      AsyncOp.PostOperationCompleted(new SendOrPostCallback(QueueCompleted), operationCompletedData);
    }


    private class QueueCompletedData
    {
      public Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler;
      public CommsTaskResult result;
      public Dictionary<CommsObjectState, List<string>> errors;
      public Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> payloads;
    }

    /// <summary>
    /// Unpacks the posted data and calls the caller's handler, and an object of any other type
    /// throws.
    /// </summary>
    private void QueueCompleted(object obj)
    {
      QueueCompletedData data = obj as QueueCompletedData;
      if (data == null)
      {
        throw new InvalidOperationException();
      }
      data.handler(data.result, data.errors, data.payloads);
    }


    /// <summary>
    /// Tracks progress for one comms object. The runner callback, the cancel handler or the timeout
    /// pass fill in the flags and ErrorStrings, and Completed tells a finished run apart from a
    /// timeout.
    /// </summary>
    protected sealed class QueueState
    {
      private readonly CommsTaskQueueCancellationToken m_cancelToken;

      internal CommsObjectState CommsObject { get; set; }
      internal AutoResetEvent WaitHandle { get; set; }
      internal List<string> ErrorStrings { get; set; }
      internal Dictionary<ICommsTask, ICommsTaskResultPayload> Payloads { get; set; }
      internal bool Error { get; set; }
      internal bool Canceled { get; set; }
      internal bool Completed { get; set; }

      internal QueueState(CommsTaskQueueCancellationToken cancelToken)
      {
        this.m_cancelToken = cancelToken;
        this.Error = false;
        this.Canceled = false;
        this.ErrorStrings = new List<string>();
        this.WaitHandle = null;
        this.CommsObject = null;
        // This subscription keeps the state reachable from the token until
        // RemoveCancellationHandler runs. Removing it with a new delegate works because delegates
        // for the same method and target compare equal.
        this.m_cancelToken.CanceledEvent += new CommsTaskQueueCancellationToken.CanceledDelegate(m_cancelToken_CanceledEvent);
      }

      public void RemoveCancellationHandler()
      {
        this.m_cancelToken.CanceledEvent -= new CommsTaskQueueCancellationToken.CanceledDelegate(m_cancelToken_CanceledEvent);
      }
      
      /// <summary>
      /// On cancel, records the reason and sets WaitHandle, releasing the wait for this object
      /// without waiting for its runner or the timeout.
      /// </summary>
      private void m_cancelToken_CanceledEvent(string reason)
      {
        this.ErrorStrings.Add(reason);
        this.Canceled = true;

        try
        {
          this.WaitHandle.Set();
        }
        catch (ObjectDisposedException)
        {
          // The WaitHandle may be in the process of being disposed if the timeout has occured and the task has completed processing, 
          // so just pass on having set the handle in this race condition.
        }
      }
    }
  }
}
