/*
 * Abstract factory that builds one queue runner for a task list and comms object.
 */
using PeopleCounterModel;
using System.Collections.Generic;

namespace CommsModel
{
  internal abstract class CommsTaskQueueRunnerFactoryBase<T>
  {
    internal abstract T CreateQueueRunner(IEnumerable<ICommsTask> commsTasks, CommsObjectState commsObject);
  }
}
