/*
 * Reads the device's whole flash table with two chained asynchronous requests. The first request
 * asks for the list of flash indices, and its reply handler then asks for the entries at those
 * indices and stores them on the comms object. Each stage attaches a reply handler to its own
 * packet args and a cancel handler to the shared token, and each handler detaches itself before
 * acting so that it runs at most once. The completion callback gets PASS, CANCELED or FAIL from
 * whichever stage ends the chain.
 */
using System;
using System.Linq;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.FlashTableCommands;

namespace CommsModel
{
  internal sealed class GetAllFlashCommsTask : ICommsTask
  {
    /// <summary>
    /// Timeout in milliseconds handed to each of the two requests on its own.
    /// </summary>
    private int singleTimeout;

    #region ICommsTask Members
    public GetAllFlashCommsTask()
    {
      // Stores 10000 per request, so TimeOut reads back 20000.
      TimeOut = 10000;
    }

    public int TimeOut
    {
      // Two requests run one after the other, each allowed singleTimeout, so the task as a whole
      // may need twice that; a stored 10000 reads back as 20000.
      get { return singleTimeout * 2; }
      set { singleTimeout = value; }
    }

    /// <summary>
    /// Implements the required ExecuteTask method specified by the ICommsTask.
    /// Simply gets the device flash from the given comms object
    /// </summary>
    /// <param name="commsObject">The comms object to perform the work upon</param>
    /// <param name="handler">The method to execute upon completion of the task</param>
    /// <param name="cancelToken">The dynamic cancellation state object for the task</param>
    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      FlashTablePacketEventArgs indiciesArgs = new FlashTablePacketEventArgs();
      // Both handlers start as null so that each lambda can later remove itself by reference from
      // the event it is attached to.
      CommsTaskQueueCancellationToken.CanceledDelegate indiciesCancelHandler = null;
      FlashTablePacketEventArgs.ReplyHandler indiciesReplyHandler = null;

      indiciesReplyHandler = (indiciesResult, indiciesResultArgs) =>
      {
        indiciesResultArgs.ReplyHandlerEvent -= indiciesReplyHandler;

        FlashTablePacketEventArgs entriesArgs = new FlashTablePacketEventArgs();
        FlashTablePacketEventArgs.ReplyHandler entriesHandler = null;
        entriesHandler = (entriesResult, entriesResultArgs) =>
        {
          entriesResultArgs.ReplyHandlerEvent -= entriesHandler;
          if ((entriesResult == PacketEventArgs.Result.CANCELLED) || cancelToken.Canceled)
          {
            // It's possible that we canceled on the last flash read, have to make sure we check the last packet for success
            handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get all flash, flash entries task cancelled" });
          }
          else if (entriesResult == PacketEventArgs.Result.SUCCEEDED)
          {
            // Each returned entry goes through UpsertFlashEntry and nothing is cleared first, so
            // entries already on the comms object that are missing from this reply stay as they
            // were.
            foreach (var entry in entriesResultArgs.FlashTable.FlashEntries)
            {
              commsObject.UpsertFlashEntry(entry);
            }

            handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
          }
          else if (entriesResult == PacketEventArgs.Result.TIMED_OUT)
          {
            handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get all flash, flash entries task failed" });
          }
        };

        // The indices stage is finished, so its cancel handler comes off here; from this point a
        // cancel reaches entriesArgs through entriesCancelHandler instead.
        cancelToken.CanceledEvent -= indiciesCancelHandler;
        if (indiciesResult == PacketEventArgs.Result.SUCCEEDED)
        {
          // The entries reply handler is attached before the request is written so that a fast
          // reply cannot arrive with nobody listening.
          entriesArgs.ReplyHandlerEvent += entriesHandler;

          CommsTaskQueueCancellationToken.CanceledDelegate entriesCancelHandler = null;
          entriesCancelHandler = reason =>
          {
            cancelToken.CanceledEvent -= entriesCancelHandler;
            entriesArgs.Cancel();
          };
          cancelToken.CanceledEvent += entriesCancelHandler;
          // The index list from the first reply becomes the request body for the second, which
          // uses the same per-request timeout.
          commsObject.CoreVbf.FlashTableCommands.WriteGetFlashTableEntriesAsync(indiciesResultArgs.FlashTable.FlashEntries, singleTimeout, entriesArgs);
        }
        else if (indiciesResult == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get all flash, flash indicies task cancelled" });
        }
        else if (indiciesResult == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get all flash, flash indicies timed out" });
        }
      };
      // The handler is attached before the cancel hook and the write, so a reply or a cancel can
      // always find it.
      indiciesArgs.ReplyHandlerEvent += indiciesReplyHandler;

      indiciesCancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= indiciesCancelHandler;
        indiciesArgs.Cancel();
      };
      cancelToken.CanceledEvent += indiciesCancelHandler;

      commsObject.CoreVbf.FlashTableCommands.WriteGetFlashTableIndiciesAsync(singleTimeout, indiciesArgs);
    }
    #endregion
  }
}
