/*
 * Lists one device directory, starting at a minimum file ID and capped at a maximum number of
 * files. The reply is kept on the task's own DirectoryContents property rather than on the comms
 * object, so the caller must read that property after a PASS result. One request is paired with a
 * self-removing reply handler and a cancel handler on the shared token.
 */
using System;
using static DorlaTia.BlackfinCore.FilesystemCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
  /// <summary>
  /// Get a single directory (specifics passed through constructor)
  /// </summary>
  internal sealed class GetDirectoryContentsTask : ICommsTask
  {
    private ushort minFileID;
    private ushort maxFiles;
    DirectoryIDs directoryType;

    /// <summary>
    /// The defaults start at file ID 0 and allow the largest count a ushort can hold.
    /// </summary>
    public GetDirectoryContentsTask(DirectoryIDs directoryType, ushort minFileID = 0, ushort maxFiles = ushort.MaxValue)
    {
      TimeOut = 10000;
      this.directoryType = directoryType;
      this.minFileID = minFileID;
      this.maxFiles = maxFiles;
    }

    #region ICommsTask Members

    public int TimeOut { get; set; }

    /// <summary>
    /// Null until a successful reply. A cancel or timeout leaves it unchanged, so a value from an
    /// earlier run of the same task can remain.
    /// </summary>
    public DirectoryContents DirectoryContents { get; set; }

    public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
    {
      FilesystemDirectoryPacketEventArgs args = new FilesystemDirectoryPacketEventArgs();
      FilesystemDirectoryPacketEventArgs.ReplyHandler replyHandler = null;
      CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;

      replyHandler = (result, resultArgs) =>
      {
        // The handler is removed from args, the object the request was written with and the one it
        // was attached to.
        args.ReplyHandlerEvent -= replyHandler;
        cancelToken.CanceledEvent -= cancelHandler;

        if (result == PacketEventArgs.Result.SUCCEEDED)
        {
          DirectoryContents = resultArgs.DirContents;
          handler.Invoke(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
        }
        else if (result == PacketEventArgs.Result.CANCELLED)
        {
          handler.Invoke(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get directory contents task cancelled" });
        }
        else if (result == PacketEventArgs.Result.TIMED_OUT)
        {
          handler.Invoke(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get directory contents task timed out" });
        }
      };

      cancelHandler = reason =>
      {
        cancelToken.CanceledEvent -= cancelHandler;
        args.Cancel();
      };
      cancelToken.CanceledEvent += cancelHandler;

      args.ReplyHandlerEvent += replyHandler;
      // TimeOut goes straight to the single request, with the directory, start ID and count limit
      // from the constructor.
      commsObject.CoreVbf.FileSystemCommands.WriteFilesystemDirQueryAsync(directoryType, minFileID, maxFiles, TimeOut, args);
    }

    #endregion
  }
}
