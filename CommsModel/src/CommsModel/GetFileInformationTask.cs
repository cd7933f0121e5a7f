using System;
using static DorlaTia.BlackfinCore.FilesystemCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    /// <summary>
    /// Task that fetches the description of one file in a directory and exposes it through
    /// FileDesc.
    /// </summary>
    internal sealed class GetFileInformationTask : ICommsTask
    {
        /// <summary>
        /// The id of the file for which information is required.
        /// </summary>
        private readonly ushort fileID;

        /// <summary>
        /// The directory ID of that the file belongs to.
        /// </summary>
        private readonly DirectoryIDs dirID;

        /// <summary>
        /// Construct Get File Information Task.
        /// </summary>
        /// <param name="dirID">Directory that the file belongs to.</param>
        /// <param name="fileID">ID of file for which file information is required.</param>
        public GetFileInformationTask(DirectoryIDs dirID, ushort fileID)
        {
            // initialise time out to a default value
            TimeOut = 10000;

            this.fileID = fileID;
            this.dirID = dirID;
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Gets the complete file description collected by this comms task.
        /// </summary>
        /// <remarks>
        /// Should only be called after successfully completing task (i.e. Get file information task).
        /// </remarks>
        public FileDescription FileDesc { get; set; }

        #region ICommsTask Members

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var filesystemFileQueryPacketEventArgs = new FilesystemFileQueryPacketEventArgs();

            FilesystemFileQueryPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            // Detaches itself and the cancel handler before reporting, so at most one outcome is
            // reported per request. Results other than OK, Canceled or Timeout produce no
            // callback.
            replyHandler = (result, resultArgs) =>
            {
                filesystemFileQueryPacketEventArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (result == PacketEventArgs.Result.SUCCEEDED)
                {
                    // FileDesc is assigned before the callback so the pass handler can read it; on
                    // failure it keeps its previous value, null for a new task.
                    FileDesc = resultArgs.FileDesc;
                    handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                }
                else if (result == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get file information task cancelled"
                    };

                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (result == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get file information task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            }; // replyHandler

            // Cancelling the token cancels the packet, which is then reported through the reply
            // handler as Canceled.
            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                filesystemFileQueryPacketEventArgs.Cancel();
            };

            // Handlers are wired before sending so an immediate reply or cancellation is handled.
            cancelToken.CanceledEvent += cancelHandler;

            filesystemFileQueryPacketEventArgs.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.FileSystemCommands.WriteFilesystemFileQueryAsync(dirID, fileID, TimeOut, filesystemFileQueryPacketEventArgs);
        }

        #endregion

    }
}
