/*
 * Requests the count log entries between two entry numbers and merges the reply into the comms
 * object's count log by key. One request is paired with a self-removing reply handler and a cancel
 * handler on the shared token. The completion callback gets PASS, CANCELED or FAIL, and FAIL also
 * covers an exception raised while merging.
 */
using System;
using static DorlaTia.BlackfinCore.CountLogCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  internal sealed class GetCountLogEntriesCommsTask : ICommsTask
  {
    /// <summary>
    /// Bounds of the requested range, sent unchanged with the request.
    /// </summary>
    uint firstEntry;
    uint lastEntry;
    internal GetCountLogEntriesCommsTask(uint firstEntry, uint lastEntry)
    {
      this.firstEntry = firstEntry;
      this.lastEntry = lastEntry;
      TimeOut = 10000;
    }   

    #region ICommsTask Members

    /// <summary>
    /// Only one request is made, so TimeOut is passed straight through and not doubled; the default
    /// is 10000.
    /// </summary>
    public int TimeOut { get; set; }

    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      CountLogPacketEventArgs args = new CountLogPacketEventArgs();
      CountLogPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (replyResult, replyArgs) =>
      {
        replyArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (replyResult == PacketEventArgs.Result.SUCCEEDED)
        {
          try
          {
            // New keys are added and keys already present are overwritten, so repeated calls over
            // overlapping ranges leave one value per key, from the latest reply.
            foreach (var entry in replyArgs.CountLog.Entries)
            {
              if (!commsObject.CountLog.Entries.ContainsKey(entry.Key))
              {
                commsObject.CountLog.Entries.Add(entry.Key, entry.Value);
              }
              else
              {
                commsObject.CountLog.Entries[entry.Key] = entry.Value;
              }
            }
            handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
          }
          catch
          {
            // Any exception while merging, such as a null Entries collection making the foreach
            // throw, is reported as FAIL instead of escaping the reply callback; entries copied
            // before the exception stay in the log.
            handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Cancelled = false, Error = true, InfoString = "Get count log entries exception while copying logs" });
          }
        }
        else if (replyResult == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get count log entries cancelled" });
        }
        else if (replyResult == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get count log entries timed out" });
        }
      };

      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };

      // Both handlers are attached before the request is written, so an early reply or cancel is
      // handled.
      args.ReplyHandlerEvent += replyHandler;
      cancelToken.CanceledEvent += cancelHandler;
      commsObject.CoreVbf.CountLogCommands.WriteGetCountLogAsync(firstEntry, lastEntry, TimeOut, args);
    }

    #endregion
  }
}
