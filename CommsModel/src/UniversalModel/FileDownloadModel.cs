namespace UniversalModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using CommsModel;
    using static DorlaTia.BlackfinCore.FilesystemCommands;

    /// <summary>
    /// model for downloading a file
    /// </summary>
    internal sealed class FileDownloadModel
    {
        /// <summary>
        /// the max concurrent requests to throw at the comms worker
        /// </summary>
        private const uint MaxActiveRequests = 4;

        /// <summary>
        /// 4 failures in a row will abort the process
        /// </summary>
        private const uint MaxAllowableFailures = 4;

        /// <summary>
        /// the max size of downloaded
        /// </summary>
        private readonly uint requestSize;

        /// <summary>
        /// the object to download the file from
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
        /// The lock object for accessing the stream
        /// </summary>
        private readonly object streamLock = new object();

        /// <summary>
        /// The lock for accessing the addresses being requested
        /// </summary>
        private readonly object addressesBeingRequestedLock = new object();

        /// <summary>
        /// The stream to download the file into
        /// </summary>
        private Stream dataOut;

        /// <summary>
        /// The address to write the data back to on the local machine
        /// </summary>
        private uint localStreamStartAddress;

        /// <summary>
        /// the list of addresses currently being requested - this is to track the furthest point guaranteed downloaded if download stops mid way
        /// </summary>
        private readonly List<UInt32> addressesBeingRequested = new List<UInt32>(); 

        /// <summary>
        /// the number of failures when downloading chunks to tollerate
        /// </summary>
        private long failures;

        /// <summary>
        /// the total bytes written to the local dest
        /// </summary>
        private Int64 totalBytesWritten;

        /// <summary>
        /// the address to start downloading from if there was a failure
        /// </summary>
        private UInt32 finalAddressOffset;

        /// <summary>
        /// the number of requests waiting for a response
        /// </summary>
        private Int64 numActiveRequests;

        /// <summary>
        /// Stores whether or not the requests of data were successful or to stop the process.
        /// </summary>
        private bool downloadSuccess = true;

        /// <summary>
        /// delegate for checking download progress
        /// </summary>
        private Action<Int64> progressHandler;

        /// <summary>
        /// the current file description
        /// </summary>
        private FileDownloadDescription fileDescription;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloadModel"/> class.
        /// </summary>
        /// <param name="masterUnit">
        /// The unit to download the file from
        /// </param>        
        /// <param name="commsManager">
        /// An instance of the comms manager
        /// </param>
        /// <param name="maxRequestSize">
        /// optional setting for the requests made to the camera
        /// </param>
        /// <exception cref="ArgumentException">
        /// if comms manager is null
        /// </exception>
        internal FileDownloadModel(CommsObjectState masterUnit, CommsManager commsManager, uint maxRequestSize = 8192)
        {
            if (masterUnit == null)
            {
                throw new ArgumentException("Master unit can not be null");
            }

            if (commsManager == null)
            {
                throw new ArgumentException("Comms manager can not be null");
            }

            this.commsManager = commsManager;
            this.masterUnit = masterUnit;
            this.requestSize = maxRequestSize;
        }

        public Boolean FileDownloading { get; private set; }

        /// <summary>
        /// clean up comms tasks
        /// </summary>
        internal void Cleanup()
        {
            this.CancelAllCommsTasks("Clean up");
        }

        internal void StopDownload()
        {
            this.FileDownloading = false;
        }

        /// <summary>
        /// Download a file from the unit
        /// </summary>
        /// <param name="fileDesc">
        /// the structure of the file to download
        /// </param>
        /// <param name="localStreamStartAddress">
        /// the offset to skip on the local file system
        /// </param>
        /// <param name="dataStream">
        /// stream to download into
        /// </param>
        /// <param name="stoppedHandler">
        /// operation stopped handler, called when download completed or stopped
        /// </param>
        /// <param name="progressHandler">
        /// operation progress handler
        /// </param>
        internal void GetFile(FileDownloadDescription fileDesc, uint localStreamStartAddress, Stream dataStream, Action<Boolean, UInt32> stoppedHandler, Action<Int64> progressHandler)
        {
            if (fileDesc == null)
            {
                throw new ArgumentException("File description can not be null");
            }

            if (dataStream == null)
            {
                throw new ArgumentException("Data out can not be null");
            }

            if (!dataStream.CanSeek)
            {
                throw new ArgumentException("Must be able to seek in stream");
            }

            if (!dataStream.CanWrite)
            {
                throw new ArgumentException("Must be able to write to stream");
            }

            if (this.dataOut != null)
            {
                throw new InvalidOperationException("Object already being used for download");
            }

            this.dataOut = dataStream;
            this.progressHandler = progressHandler;
            this.fileDescription = fileDesc;
            this.localStreamStartAddress = localStreamStartAddress;
            this.FileDownloading = true;

            UInt32 filePointer = this.fileDescription.RemoteFileStartAddress;

            // Issues chunk requests until stopped or the range end is passed; the last chunk may
            // ask for bytes beyond the file end. Start plus length is uint and can wrap.
            while (this.FileDownloading && filePointer < this.fileDescription.RemoteFileStartAddress + this.fileDescription.RemoteFileLength)
            {
                // only keep a limited number of requests outstanding at once
                if (this.numActiveRequests < MaxActiveRequests)
                {
                    // Counter is raised before the request so the limit of four holds even when
                    // the response arrives immediately.
                    System.Threading.Interlocked.Increment(ref this.numActiveRequests);

                    lock(this.addressesBeingRequestedLock)
                    {
                        // Recorded so HandleFailure can find the lowest address not yet written
                        // and resume from there.
                        this.addressesBeingRequested.Add(filePointer);
                    }

                    this.GetFileChunk(this.fileDescription, filePointer, this.requestSize, this.GetFileChunkResponseHandler);

                    filePointer += this.requestSize;

                    // On normal completion the resume offset is the end of the last request
                    // issued.
                    lock (this.addressesBeingRequestedLock)
                    {
                        if (this.downloadSuccess)
                        {
                            this.finalAddressOffset = filePointer;
                        }
                    }
                }

                // This method blocks the calling thread while polling.
                Thread.Sleep(1);
            }

            // wait for all file chunks to be returned
            while (this.numActiveRequests > 0)
            {
                Thread.Sleep(1);
            }

            if (stoppedHandler != null)
            {
                // did downloading fail?
                stoppedHandler.Invoke(this.downloadSuccess, this.finalAddressOffset);
            }
        }

        /// <summary>
        /// cancel all comms tasks
        /// </summary>
        /// <param name="reason">
        /// The reason for cancelling.
        /// </param>
        internal void CancelAllCommsTasks(string reason)
        {
            CommsTaskQueueCancellationToken[] tokens;
            lock (this.cancelTokens)
            {
                tokens = this.cancelTokens.ToArray();
            }

            foreach (var cancel in tokens)
            {
                cancel.Cancel(reason);
            }
        }

        /// <summary>
        /// receive the file data
        /// </summary>
        /// <param name="commsResult">
        /// The result from the camera
        /// </param>
        /// <param name="fileDataSection">
        /// the file data
        /// </param>
        /// <param name="requestedAddressOffset">
        /// the offset within the file used to request this chunk
        /// </param>
        private void GetFileChunkResponseHandler(CommsTaskResult commsResult, FileDataSection fileDataSection, UInt32 requestedAddressOffset)
        {
            // Failed chunk: retried at the same address without decrementing the active count,
            // since the request slot stays in use.
            if (commsResult != CommsTaskResult.PASS || fileDataSection == null)
            {
                System.Threading.Interlocked.Increment(ref this.failures);
                
                // the camera unit didn't respond or sent something wrong, retry the download chunks
                if (this.failures > MaxAllowableFailures)
                {
                    this.HandleFailure(requestedAddressOffset);
                    return;
                }

                this.GetFileChunk(this.fileDescription, requestedAddressOffset, this.requestSize, this.GetFileChunkResponseHandler);
                return;
            }

            lock (this.addressesBeingRequestedLock)
            {
                // Removed by the address the device returned, which must equal the requested one
                // or the entry stays.
                this.addressesBeingRequested.Remove(fileDataSection.StartAddress);
            }

            lock (this.streamLock)
            {
                try
                {
                    // Maps the remote offset to the local stream: remote 16384 with start 8192 and
                    // local offset 100 seeks to 8292.
                    this.dataOut.Seek(fileDataSection.StartAddress - this.fileDescription.RemoteFileStartAddress + this.localStreamStartAddress, SeekOrigin.Begin);
                    this.dataOut.Write(fileDataSection.DataBytes.ToArray(), 0, fileDataSection.DataBytes.Count);
                    this.dataOut.Flush();
                    this.totalBytesWritten += fileDataSection.DataBytes.Count;

                    if (this.progressHandler != null)
                    {
                        this.progressHandler.Invoke(this.totalBytesWritten);
                    }
                }
                catch (Exception)
                {
                    this.HandleFailure(requestedAddressOffset);
                    return;
                }
            }

            System.Threading.Interlocked.Decrement(ref this.numActiveRequests);
            // A success clears the consecutive failure count.
            System.Threading.Interlocked.Exchange(ref this.failures, 0);
        }

        /// <summary>
        /// Stops the loop and sets the resume point to the lowest outstanding or failed address, so
        /// nothing below it is unwritten.
        /// </summary>
        private void HandleFailure(UInt32 requestedAddressOffset)
        {
            var lowestAddress = (UInt32)0;

            this.FileDownloading = false;

            lock (this.addressesBeingRequestedLock )
            {
                if (this.addressesBeingRequested.Count > 0)
                {
                    lowestAddress = this.addressesBeingRequested.Min();

                    if (lowestAddress > requestedAddressOffset)
                    {
                        lowestAddress = requestedAddressOffset;
                    }
                }
                else
                {
                    lowestAddress = requestedAddressOffset;
                }

                this.finalAddressOffset = lowestAddress;
                this.downloadSuccess = false;
            }
            // Forces the count to zero so GetFile stops waiting; responses still in flight may
            // decrement it further below zero.
            System.Threading.Interlocked.Exchange(ref this.numActiveRequests, 0); 
        }

        /// <summary>
        /// get a chunk of a file from the camera
        /// </summary>
        /// <param name="fileDesc">
        /// the description of the file to download
        /// </param>
        /// <param name="startAddress">
        /// the start address to read from
        /// </param>
        /// <param name="bytesToRead">
        /// the number of bytes to read
        /// </param>
        /// <param name="handler">
        /// operation completion handler
        /// </param>
        /// <returns>
        /// operation cancellation token
        /// </returns>
        private CommsTaskQueueCancellationToken GetFileChunk(FileDownloadDescription fileDesc, UInt32 startAddress, UInt32 bytesToRead, Action<CommsTaskResult, FileDataSection, UInt32> handler)
        {
            var fileDataTask = new GetFileDataTask(fileDesc.DirID, fileDesc.FileID, startAddress, bytesToRead);

            var commsQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            commsQueue.AddTask(fileDataTask);

            // Captures the caller's synchronization context so handlers are posted back to it.
            var asyncOp = AsyncOperationManager.CreateOperation(new object());

            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                var completed = false;

                cancelToken = this.commsManager.ExecuteCommsTaskQueue(commsQueue,
                    new List<CommsObjectState>() { this.masterUnit },
                    (result, resultData) =>
                        {
                            lock (this.cancelTokens)
                            {
                                completed = true;
                                this.cancelTokens.Remove(cancelToken);
                            }

                            FileDataSection fileDataSection = null;

                            if (result == CommsTaskResult.PASS)
                            {
                                fileDataSection = fileDataTask.FileDataSection;
                            }

                            if (handler != null)
                            {
                                if (asyncOp != null)
                                {
                                    // The requested start address is passed through so failures
                                    // can be retried and resume points tracked.
                                    asyncOp.PostOperationCompleted(
                                        obj => handler.Invoke(result, fileDataSection, startAddress), null);
                                }
                                else
                                {
                                    handler.Invoke(result, fileDataSection, startAddress);
                                }
                            }
                        });
                
                lock (this.cancelTokens)
                {
                    if (!completed)
                    {
                        this.cancelTokens.Add(cancelToken);
                    }
                }

                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                if (handler != null)
                {
                    handler.Invoke(CommsTaskResult.CANCELED, null, startAddress);
                }
            }

            return null;
        }
    }
}
