/*
 * Reads the diagnostics log's first, next and oldest entry indices in one request, without
 * records, and stores them on the comms object's diagnostics log. The outcome goes to the caller's
 * handler as pass, cancel or fail. The reply handler and the cancel handler share args and
 * cancelToken, and each removes its own subscriptions before it acts.
 */
using System;
using static DorlaTia.BlackfinCore.DiagnosticsCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  /// <summary>
  /// Reads the diagnostics log bounds: first, next and oldest entry indices, with no records.
  /// </summary>
  internal sealed class GetDiagnosticsLogsIndiciesCommsTask : ICommsTask
  {
    #region ICommsTask Members
    public GetDiagnosticsLogsIndiciesCommsTask()
    {
      TimeOut = 10000;
    }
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
        // Both subscriptions are dropped before branching, so neither handler can fire again for
        // this request.
        replyArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (replyResult == PacketEventArgs.Result.SUCCEEDED)
        {
          // All three indices come from the same reply, so the stored set stays consistent.
          commsObject.DiagnosticsLog.FirstEntry = replyArgs.DeviceLog.FirstEntry;
          commsObject.DiagnosticsLog.NextEntry = replyArgs.DeviceLog.NextEntry;
          commsObject.DiagnosticsLog.OldestEntry = replyArgs.DeviceLog.OldestEntry;
          handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
        }
        else if (replyResult == PacketEventArgs.Result.CANCELLED)
        {
          // These cancel and timeout messages match the entries task's, so InfoString alone does
          // not tell which of the two ran.
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get device logs cancelled" });
        }
        else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
        {
          // Any result other than the three tested ones invokes no handler.
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get Device logs timed out" });
        }
      };

      // It unsubscribes itself first, so args.Cancel runs at most once.
      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };

      args.ReplyHandlerEvent += replyHandler;
      // Attached before the write, so a cancel raised during it still reaches args.
      cancelToken.CanceledEvent += cancelHandler;
      commsObject.CoreVbf.DiagnosticCommands.WriteGetDiagnosticsLogInfoAsync(TimeOut, args);
    }

    #endregion
  }
}
