namespace UniversalModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using CommsModel;
    using static DorlaTia.BlackfinCore.FilesystemCommands;

    /// <summary>
    /// model for reading directory contents and file information
    /// </summary>
    internal sealed class DirectoryContentsModel
    {
        /// <summary>
        /// the master people counter
        /// </summary>
        private readonly CommsObjectState masterUnit;

        /// <summary>
        /// an instance of the comms manager
        /// </summary>
        private readonly CommsManager commsManager;

        /// <summary>
        /// a list of all tokens currently running on the comms manager
        /// </summary>
        private readonly List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryContentsModel"/> class.
        /// </summary>
        /// <param name="masterUnit">
        /// The unit to query
        /// </param>        
        /// <param name="commsManager">
        /// An instance of the comms manager
        /// </param>
        /// <exception cref="ArgumentException">
        /// if comms manager is null
        /// </exception>
        internal DirectoryContentsModel(CommsObjectState masterUnit, CommsManager commsManager)
        {
            // Only the comms manager is checked; a null master unit is accepted here.
            if (commsManager == null)
            {
                throw new ArgumentException("Comms manager can not be null");
            }

            this.commsManager = commsManager;
            this.masterUnit = masterUnit;
        }

        /// <summary>
        /// Gets or sets DirectoryContents.
        /// </summary>
        public DirectoryContents DirectoryContents
        {
            get;
            set;
        }

        public FileDescription FileDesc
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets the handler called when a value is received during monitoring
        /// </summary>
        internal Action<CommsTaskResult> BackgroundMonitoringEvent { get; set; }

        /// <summary>
        /// clean up comms tasks
        /// </summary>
        internal void Cleanup()
        {
            this.CancelAllCommsTasks("Clean up");
        }
        
        internal AsyncOperation CreateAsyncOp()
        {
            // Captures the current synchronization context so completion handlers are posted back
            // to the creating thread.
            return AsyncOperationManager.CreateOperation(new object());
        }

        /// <summary>
        /// Get the contents of a directory on the unit
        /// </summary>
        /// <param name="directoryType">
        /// The directory type.
        /// </param>
        /// <param name="handler">
        /// optional operation completion handler
        /// </param>
        /// <returns>
        /// operation cancellation token
        /// </returns>
        internal CommsTaskQueueCancellationToken GetDirectoryContents(DirectoryIDs directoryType, Action<CommsTaskResult> handler)
        {
            // Requests entries from index 0 up to the largest ushort, so the whole directory in
            // one task.
            var dirTask = new GetDirectoryContentsTask(directoryType, 0, UInt16.MaxValue);

            var commsQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            commsQueue.AddTask(dirTask);

            var asyncOp = this.CreateAsyncOp();

            try
            {
                // Declared before assignment so the completion lambda can remove its own token
                // from the list.
                CommsTaskQueueCancellationToken cancelToken = null;

                cancelToken = this.commsManager.ExecuteCommsTaskQueue(commsQueue, 
                    new List<CommsObjectState>() { this.masterUnit },
                    (result, resultData) =>
                        {
                            // If the task completes before ExecuteCommsTaskQueue returns, this
                            // remove runs first and the later Add leaves a finished token in the
                            // list.
                            this.cancelTokens.Remove(cancelToken);

                            if (result == CommsTaskResult.PASS)
                            {
                                // Contents are only replaced on success; on failure the previous
                                // result stays.
                                this.DirectoryContents = dirTask.DirectoryContents;
                            }

                            if (handler != null)
                            {
                                if (asyncOp != null)
                                {
                                    asyncOp.PostOperationCompleted(
                                        obj => handler.Invoke(result), null);
                                }
                                else
                                {
                                    handler.Invoke(result);
                                }
                            }
                        });

                this.cancelTokens.Add(cancelToken);

                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                if (handler != null)
                {
                    handler.Invoke(CommsTaskResult.CANCELED);
                }
            }

            return null;
        }

        internal CommsTaskQueueCancellationToken GetFileInformation(DirectoryIDs dirID, UInt16 fileID, Action<CommsTaskResult> handler)
        {
            // Same pattern as GetDirectoryContents, storing FileDesc on success.
            var fileInfoTask = new GetFileInformationTask(dirID, fileID);

            var commsQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            commsQueue.AddTask(fileInfoTask);

            var asyncOp = this.CreateAsyncOp();

            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;

                cancelToken = this.commsManager.ExecuteCommsTaskQueue(commsQueue,
                    new List<CommsObjectState>() { this.masterUnit },
                    (result, resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        if (result == CommsTaskResult.PASS)
                        {
                            this.FileDesc = fileInfoTask.FileDesc;
                        }

                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted(
                                    obj => handler.Invoke(result), null);
                            }
                            else
                            {
                                handler.Invoke(result);
                            }
                        }
                    });

                this.cancelTokens.Add(cancelToken);

                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                if (handler != null)
                {
                    handler.Invoke(CommsTaskResult.CANCELED);
                }
            }

            return null;
        }

        /// <summary>
        /// cancel all comms tasks
        /// </summary>
        /// <param name="reason">
        /// The reason for cancelling.
        /// </param>
        internal void CancelAllCommsTasks(string reason)
        {
            // Tokens are not removed here; each is removed by its own completion callback.
            foreach (var cancel in this.cancelTokens)
            {
                cancel.Cancel(reason);
            }
        }
    }
}
