/*
 * Asks the device for the count log's first, next and oldest entry indices in one request and
 * stores them on the comms object's count log. The outcome goes to the caller's handler as pass,
 * cancel or fail. The reply handler and the cancel handler share args and cancelToken, and each
 * removes its own subscriptions before it acts.
 */
using System;
using static DorlaTia.BlackfinCore.CountLogCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  /// <summary>
  /// Reads the count log bounds only: the first, next and oldest entry indices, with no records.
  /// </summary>
  internal sealed class GetCountLogIndicesCommsTask : ICommsTask
  {
    #region ICommsTask Members
    public GetCountLogIndicesCommsTask()
    {
      TimeOut = 10000;
    }
    /// <summary>
    /// Sent to the device unchanged, because this task makes a single request and so does not
    /// double it.
    /// </summary>
    public int TimeOut { get; set; }

    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      CountLogPacketEventArgs args = new CountLogPacketEventArgs();
      CountLogPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (replyResult, replyArgs) =>
      {
        // Both subscriptions are dropped before branching, so a cancel that arrives after the
        // reply no longer reaches args.
        replyArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        // Only succeeded, cancelled and timed out are handled; any other result invokes no
        // handler.
        if (replyResult == PacketEventArgs.Result.SUCCEEDED)
        {
          // The three indices are copied as a set from one reply, so they are not mixed with
          // values from an earlier read.
          commsObject.CountLog.FirstEntry = replyArgs.CountLog.FirstEntry;
          commsObject.CountLog.NextEntry = replyArgs.CountLog.NextEntry;
          commsObject.CountLog.OldestEntry = replyArgs.CountLog.OldestEntry;
          handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
        }
        else if (replyResult == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get count log indices cancelled" });
        }
        else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get count log indices timed out" });
        }
      };

      // It unsubscribes itself before cancelling, so args.Cancel runs at most once however often
      // the token raises its event.
      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };

      args.ReplyHandlerEvent += replyHandler;
      // Both handlers are attached before the request is written, so a reply or cancel during the
      // write is not lost.
      cancelToken.CanceledEvent += cancelHandler;
      commsObject.CoreVbf.CountLogCommands.WriteGetCountLogInfoAsync(TimeOut, args);
    }

    #endregion
  }
}
