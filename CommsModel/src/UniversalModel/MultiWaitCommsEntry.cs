using System;
using System.Collections.Generic;
using System.Threading;

namespace UniversalModel
{
  /// <summary>
  /// Contains the necessary synchronization
  /// and error reporting items for comms tasks
  /// </summary>
  internal sealed class MultiWaitCommsEntry
  {
    /// <summary>
    /// The mutual exclusion handle
    /// for the task
    /// </summary>
    internal AutoResetEvent WaitHandle { get; set; }

    /// <summary>
    /// Whether the comms task for this entry
    /// has passed, failed or been deemed faulty
    /// </summary>
    internal CommsModel.CommsTaskResult CommsResult { get; set; }

    /// <summary>
    /// Errors associated with the comms task for
    /// this entry
    /// </summary>
    internal Dictionary<CommsModel.CommsObjectState, List<String>> Errors { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    internal MultiWaitCommsEntry()
    {
      // The handle starts unsignalled, so the first wait blocks until Set. Each Set releases one
      // waiter and then resets.
      WaitHandle = new AutoResetEvent(false);
      // The result starts as PASS, so an entry that no task updates reads as passed.
      CommsResult = CommsModel.CommsTaskResult.PASS;
      Errors = new Dictionary<CommsModel.CommsObjectState, List<String>>();
    }
  }
}
