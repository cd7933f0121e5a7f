using System;
using static DorlaTia.BlackfinCore.FilesystemCommands;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
    /// <summary>
    /// Task that reads bytesToRead bytes from startAddress of one file in a directory and keeps
    /// them in FileDataSection.
    /// </summary>
    internal sealed class GetFileDataTask : ICommsTask
    {
        /// <summary>
        /// The id of the file for which data is required.
        /// </summary>
        private readonly ushort fileID;

        /// <summary>
        /// The directory ID of that the file belongs to.
        /// </summary>
        private readonly DirectoryIDs dirID;

        /// <summary>
        /// The start address of the data within the file.
        /// </summary>
        private readonly uint startAddress;

        /// <summary>
        /// The number of bytes to read from the file.
        /// </summary>
        private readonly uint bytesToRead;

        /// <summary>
        /// Construct Get File Data Task.
        /// </summary>
        /// <param name="dirID">Directory that the file belongs to.</param>
        /// <param name="fileID">ID of file for which file information is required.</param>
        /// <param name="startAddress">Start address of the data within the file.</param>
        /// <param name="bytesToRead">Number of bytes to read from the file.</param>
        public GetFileDataTask(DirectoryIDs dirID, ushort fileID, uint startAddress, uint bytesToRead)
        {
            // initialise time out to a default value
            TimeOut = 10000;

            // Request parameters are fixed at construction; only TimeOut can change afterwards.
            this.dirID = dirID;
            this.fileID = fileID;
            this.startAddress = startAddress;
            this.bytesToRead = bytesToRead;
        }

        /// <summary>
        /// <see cref="ICommsTask.TimeOut"/>
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Gets the file data section collected as part of this comms task.
        /// </summary>
        /// <remarks>
        /// Should only be called after successfully completing task (i.e. Get file data section task).
        /// </remarks>
        public FileDataSection FileDataSection { get; set; }

        #region ICommsTask Members

        /// <summary>
        /// <see cref="ICommsTask.ExecuteTask"/>
        /// </summary>
        public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            var filesystemFileDataPacketEventArgs = new FilesystemFileDataPacketEventArgs();

            FilesystemFileDataPacketEventArgs.ReplyHandler replyHandler = null;
            CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
            // Unsubscribes from both the packet and the token first, so a later cancellation
            // cannot act on a finished request. Result values other than OK, Canceled or Timeout
            // leave the callback uncalled.
            replyHandler = (result, resultArgs) =>
            {
                filesystemFileDataPacketEventArgs.ReplyHandlerEvent -= replyHandler;
                cancelToken.CanceledEvent -= cancelHandler;

                if (result == PacketEventArgs.Result.SUCCEEDED)
                {
                    // An OK reply without a collected data section is still treated as a failure,
                    // and FileDataSection is left unchanged.
                    if (resultArgs.DataSectionCollected)
                    {
                        // Set before the callback so the handler can read it; it stays null until
                        // a successful reply.
                        FileDataSection = resultArgs.FileData;
                        handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
                    }
                    else///should not ever occur
                    {
                        var errorResultPayload = new StandardCommsTaskResultPayload
                        {
                            Error = true,
                            InfoString = "Get file data task request failed"
                        };
                        handler(CommsTaskResult.FAIL, errorResultPayload);
                    }
                }
                else if (result == PacketEventArgs.Result.CANCELLED)
                {
                    var cancelledResultPayload = new StandardCommsTaskResultPayload
                    {
                        Cancelled = true,
                        InfoString = "Get file data task cancelled"
                    };

                    handler(CommsTaskResult.CANCELED, cancelledResultPayload);
                }
                else if (result == PacketEventArgs.Result.TIMED_OUT)
                {
                    var errorResultPayload = new StandardCommsTaskResultPayload
                    {
                        Error = true,
                        InfoString = "Get file data task timed out"
                    };

                    handler(CommsTaskResult.FAIL, errorResultPayload);
                }
            }; // replyHandler

            // Token cancellation is forwarded to the packet; the resulting Canceled reply is what
            // reports CANCELED.
            cancelHandler = (reason) =>
            {
                cancelToken.CanceledEvent -= cancelHandler;
                filesystemFileDataPacketEventArgs.Cancel();
            };

            // Subscriptions come before the write so no reply can arrive unobserved.
            cancelToken.CanceledEvent += cancelHandler;

            filesystemFileDataPacketEventArgs.ReplyHandlerEvent += replyHandler;

            commsObject.CoreVbf.FileSystemCommands.WriteFilesystemFileDataRequestAsync(dirID, fileID, startAddress, bytesToRead, TimeOut, filesystemFileDataPacketEventArgs);
        }

        #endregion

    }
}
