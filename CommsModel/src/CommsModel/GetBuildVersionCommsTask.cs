/*
 * Reads build and board information from the device and writes it onto the comms object, making at
 * most one follow-up request depending on the board reported. The first reply fills the firmware,
 * image, board and DSP variant fields. If the board is the unverified Gazelle IP string, a Gazelle
 * build-version request refines the board and adds the U-Boot, IP firmware and web files versions.
 * Otherwise, if the DSP variant is Gazelle, a single detect-flag flash entry is read and may
 * switch the board to Node. Each request pairs a self-removing reply handler with a cancel handler
 * on the shared token, and only the last request in the chain calls the completion callback.
 */
using System;
using System.Linq;
using static DorlaTia.BlackfinCore.DebugCommands;
using static DorlaTia.BlackfinCore.FlashTableCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  internal sealed class GetBuildVersionCommsTask : ICommsTask
  {
    /// <summary>
    /// Timeout in milliseconds for each request in the chain.
    /// </summary>
    private int singleTimeout;

    #region ICommsTask Members

    /// <summary>
    /// Constructor for GetBuildVersion
    /// </summary>
    /// <param name="timeout">Timeout value, defaults to 10 seconds</param>
    public GetBuildVersionCommsTask(int timeout = 10000)
    {
      // The value is stored per request, so the default 10000 reads back from TimeOut as 20000.
      TimeOut = timeout;
    }

    public int TimeOut
    {
      // Up to two requests run in sequence, each allowed singleTimeout, so the reported total is
      // twice that value.
      get { return singleTimeout * 2; }
      set { singleTimeout = value; }
    }

    /// <summary>
    /// Implements the required ExecuteTask method specified by the ICommsTask.
    /// Simply gets the core and firmware version from the given comms object
    /// </summary>
    /// <param name="commsObject">The comms object to perform the work upon</param>
    /// <param name="handler">The method to execute upon completion of the task</param>
    /// <param name="cancelToken">The dynamic cancellation state object for the task</param>
    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      DebugPacketEventArgs args = new DebugPacketEventArgs();
      DebugPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (result, resultArgs) =>
      {
        // Both handlers come off first, so a later cancel no longer touches these finished args
        // and this reply cannot be handled twice.
        resultArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (result == PacketEventArgs.Result.SUCCEEDED)
        {
          // CoreVbf.Firmware and MainImage both take the main image version.
          commsObject.CoreVbf.Firmware = resultArgs.DebugInfo.MainImage;
          commsObject.MainImage = resultArgs.DebugInfo.MainImage;
          commsObject.SafeImage = resultArgs.DebugInfo.SafeImage;
          commsObject.BoardByte = resultArgs.DebugInfo.BoardByte;
          commsObject.Board = resultArgs.DebugInfo.Board;
          commsObject.DSPVariant = resultArgs.DebugInfo.DSPBoardType;

          // The board string is tested before the DSP variant, so an unverified Gazelle IP board
          // takes the build-version path even if its DSP variant is also Gazelle.
          if (commsObject.Board == BlackfinBoardTypes.BoardStrings.GAZELLE_IP_UNVERIFIED)
          {
            // The follow-up request now owns completion and calls handler itself, so this branch
            // must not call it too.
            GetGazelleBuildVersion(commsObject, handler, cancelToken);
          }
          else if (commsObject.DSPVariant == (byte)BlackfinBoardTypes.DSPBoardTypes.GAZELLE)
          {
            GetGazelleDetectFlag(commsObject, handler, cancelToken);
          }
          else
          {
            // Boards that are neither Gazelle case need no follow-up, so the task passes on the
            // first reply alone.
            handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
          }
        }
        else if (result == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get Build task cancelled" });
        }
        else if (result == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get Build task timed out" });
        }
      };

      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };
      cancelToken.CanceledEvent += cancelHandler;

      args.ReplyHandlerEvent += replyHandler;
      commsObject.CoreVbf.DebugCommands.WriteGetBuildVersionAsync(singleTimeout, args);
    }

    /// <summary>
    /// Sends the Gazelle build-version request. On success it overwrites the board byte and board
    /// string set by the first reply and records the U-Boot, IP firmware and web files versions. It
    /// is called only from the first reply handler, after that handler has detached its own cancel
    /// handler, so only this request's cancel handler is live on the token.
    /// </summary>
    private void GetGazelleBuildVersion(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      DebugPacketEventArgs args = new DebugPacketEventArgs();
      DebugPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (result, resultArgs) =>
        {
          resultArgs.ReplyHandlerEvent -= replyHandler;
          cancelToken.CanceledEvent -= cancelHandler;

          if (result == PacketEventArgs.Result.SUCCEEDED)
          {
            commsObject.BoardByte = resultArgs.DebugInfo.BoardByte;
            commsObject.Board = resultArgs.DebugInfo.Board;
            commsObject.GazelleUBootVersion = resultArgs.DebugInfo.UBootVersion;
            commsObject.GazelleIPFirmwareVersion = resultArgs.DebugInfo.IPFirmwareVersion;
            commsObject.GazelleWebFilesVersion = resultArgs.DebugInfo.WebFilesVersion;
            handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
          }
          else if (result == PacketEventArgs.Result.CANCELLED)
          {
            handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get Build task cancelled" });
          }
          else if (result == PacketEventArgs.Result.TIMED_OUT)
          {
            handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get Build task timed out (G)" });
          }
        };

      cancelHandler = reason =>
        {
          cancelToken.CanceledEvent -= cancelHandler;
          args.Cancel();
        };
      cancelToken.CanceledEvent += cancelHandler;

      args.ReplyHandlerEvent += replyHandler;
      commsObject.CoreVbf.DebugCommands.WriteGetGazelleBuildVersionAsync(singleTimeout, args);
    }

    /// <summary>
    /// Reads the RETRACKER_DETECTFLAG flash entry for a Gazelle DSP variant. Only a byte value of 2
    /// changes anything: the board byte becomes Node and the board string is rebuilt from it. A
    /// missing entry or any other value keeps the board from the first reply, and the task still
    /// passes.
    /// </summary>
    private void GetGazelleDetectFlag(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      FlashTablePacketEventArgs args = new FlashTablePacketEventArgs();
      FlashTablePacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (result, resultArgs) =>
      {
        resultArgs.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (result == PacketEventArgs.Result.SUCCEEDED)
        {
          BlackfinFlashEntry flashEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(resultArgs.FlashTable.FlashEntries, (ushort)Flash_ReTracker.RETRACKER_DETECTFLAG);
          if (flashEntry != null)
          {
            if (PeopleCounterModel.FlashEntryHelpers.getByte(flashEntry) == 2)
            {
              commsObject.BoardByte = (byte)BlackfinBoardTypes.GazelleBoardBytes.Node;
              // The string is rebuilt from DSPVariant, which the first reply set, together with
              // the new Node board byte.
              commsObject.Board = BlackfinBoardTypes.GetBoardString(commsObject.DSPVariant, commsObject.BoardByte);
            }            
          }

          handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
        }
        else if (result == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get Build task cancelled" });
        }
        else if (result == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get Build task timed out (G)" });
        }
      };

      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };
      cancelToken.CanceledEvent += cancelHandler;

      args.ReplyHandlerEvent += replyHandler;
      // Only this one entry is requested, by its id, not the whole flash table.
      commsObject.CoreVbf.FlashTableCommands.WriteGetFlashTableEntryAsync((ushort)Flash_ReTracker.RETRACKER_DETECTFLAG, singleTimeout, args);
    }

    #endregion ICommsTask Members
  }
}
