/*
 * Sends one request for the diagnostic records between firstEntry and lastEntry and folds each
 * returned record into the comms object's diagnostics log. The outcome goes to the caller's
 * handler as pass, cancel or fail. The reply handler and the cancel handler share args and
 * cancelToken, and each removes its own subscriptions before it acts.
 */
using System;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  /// <summary>
  /// Fetches diagnostic records from firstEntry to lastEntry and merges them into the comms
  /// object's diagnostics log keyed by entry.
  /// </summary>
  internal sealed class GetDiagnosticsLogsEntriesCommsTask : ICommsTask
  {
    /// <summary>
    /// Both bounds are stored as given and sent unchanged with the request; the constructor does
    /// not compare them.
    /// </summary>
    uint firstEntry;
    uint lastEntry;
    internal GetDiagnosticsLogsEntriesCommsTask(uint firstEntry, uint lastEntry)
    {
      this.firstEntry = firstEntry;
      this.lastEntry = lastEntry;
      TimeOut = 10000;
    }   

    #region ICommsTask Members

    /// <summary>
    /// Passed to the device unchanged, because this task makes a single request.
    /// </summary>
    public int TimeOut { get; set; }

    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      DiagnosticsLogPacketEventArgs args = new DiagnosticsLogPacketEventArgs();
      DiagnosticsLogPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (replyResult, replyArgs) =>
      {
        // Both subscriptions are removed before any branching, so a later cancel cannot call
        // args.Cancel on a request that has already replied.
        replyArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (replyResult == PacketEventArgs.Result.SUCCEEDED)
        {
          try
          {
            // Existing keys are overwritten and keys not in this reply are kept, so overlapping
            // ranges merge without duplicates.
            foreach (var entry in replyArgs.DeviceLog.Entries)
            {
              // The ContainsKey test chooses between Add and overwrite. For example, with keys 5
              // and 6 held and a reply holding 6 and 7, the log ends with 5, 6 (new value) and 7.
              if (!commsObject.DiagnosticsLog.Entries.ContainsKey(entry.Key))
              {
                commsObject.DiagnosticsLog.Entries.Add(entry.Key, entry.Value);
              }
              else
              {
                commsObject.DiagnosticsLog.Entries[entry.Key] = entry.Value;
              }
            }
            // This call sits inside the try, so an exception thrown by the handler is also caught
            // and reported as FAIL.
            handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
          }
          catch
          {
            // Any exception during the merge reports failure; records already merged are not
            // rolled back.
            handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Cancelled = false, Error = true, InfoString = "Get device logs exception while copying logs" });
          }
        }
        else if (replyResult == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get device logs cancelled" });
        }
        else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
        {
          // Results other than succeeded, cancelled or timed out fall through and invoke no
          // handler.
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get Device logs timed out" });
        }
      };

      // It unsubscribes itself before cancelling, so the token raising its event again does not
      // cancel args twice.
      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };

      args.ReplyHandlerEvent += replyHandler;
      // Attached before the write, so a cancel raised while the request is in flight still reaches
      // args.
      cancelToken.CanceledEvent += cancelHandler;
      commsObject.CoreVbf.DiagnosticCommands.WriteGetDiagnosticsLogAsync(firstEntry, lastEntry, TimeOut, args);
    }

    #endregion
  }
}
