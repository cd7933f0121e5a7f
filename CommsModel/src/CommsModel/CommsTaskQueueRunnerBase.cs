using System;
using System.Collections.Generic;
using PeopleCounterModel;

namespace CommsModel
{
  /// <summary>
  /// Pulls the tasks off of the task list and executes them in their original queue order.
  /// </summary>
  internal abstract class CommsTaskQueueRunnerBase : ICommsTaskQueueRunner
  {
    #region Private variables

    /// <summary>
    /// The comms task queue
    /// </summary>
    protected readonly IEnumerable<ICommsTask> m_commsTasks;
    /// <summary>
    /// The comms object to execute the queue against
    /// </summary>
    protected readonly CommsObjectState m_commsObject;
    #endregion Private variables

    #region Abstract Functions
    /// <summary>
    /// Executes the set of tasks provided in the constructor.
    /// Waits for the provided CommsTaskQueueCancellationToken to be triggered before canceling.
    /// </summary>
    public abstract void ExecuteTasks(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> handler, CommsTaskQueueCancellationToken cancelToken);
    #endregion Abstract Functions

    #region constructor

    /// <summary>
    /// Sets up the default queue runner.
    /// </summary>
    /// <param name="commsTasks">The comms task queue to execute.</param>
    /// <param name="commsObject">The COMMs object to execution teh queue against.</param>
    internal CommsTaskQueueRunnerBase(IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject)
    {
      // Stores references only; the task list is shared with the queue and is not copied.
      m_commsTasks = commsTasks;
      m_commsObject = commsObject;
    }

    /// <summary>
    /// Prevent this from being used.
    /// </summary>
    internal CommsTaskQueueRunnerBase()
    {
      // The parameterless constructor exists only to satisfy the new() constraint on
      // CommsTaskQueue; runners must be made through a factory.
      throw new InvalidOperationException("This constructor should not be used");
    }

    #endregion constructor
  }
}
