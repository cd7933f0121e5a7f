using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommsModel;
using System.ComponentModel;
using System.Xml.Linq;
using DorlaTia.BlackfinCore;
using PritaraTime;
using PeopleCounterModel;

namespace UniversalModel
{
    /// <summary>
    /// Video Download Model
    /// Fetches the VDF Data and IDX file for a requested session and stores the data 
    /// in specified locations in an asynchronous manner.  Uses 
    /// GetVideoFrameCommsTask to fetch vdf data from the unit and appends that to the IDX table.
    /// Updates metadata as the downloads progresses and completes.
    /// </summary>
    internal class VideoDownloadModel : VideoDownloadModelBase
    {
        private const double Gen4MaxTransferRate = 8000;
        private const double GazelleMaxTransferRate = 8000;
        protected readonly string DataPath = string.Empty;
        private Stream dataWriteLocation;
        protected readonly string IndexPath = string.Empty;
        private Stream indexTableWriteLocation;
        protected readonly string MetaDataPath = string.Empty;
        private Stream metaDataLocation;
        private BinaryWriter indexStreamWriter;

        private uint currentFrame;
        private long numberOfFramesReceived;

        private readonly List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();
        private readonly object missedFramesLock = new object();
        private readonly object cancellationTokensLock = new object();

        // The is the download number before a download will be re-requested.
        // This number should always be less than the requested number.
        private uint numberOfFramesPerRequest = 10;
        private uint numberOfFramesBeforeReRequest = 7;
        private long nextIndexToWrite = -1;

        private AsyncOperation downloadAsync;

        private Dictionary<uint, VideoSessionFrame> tmpFrames = new Dictionary<uint, VideoSessionFrame>();
        private List<uint> framesReceived = new List<uint>();
        private List<uint> missedFrames = new List<uint>();

        internal VideoDownloadModel(CommsObjectState videoUnit, CommsManager commsManager, VideoSession session,
                                    VideoMetaData metaData, string dataPath, string indexPath, string metaDataPath, string masterSerialNumber)
        {
            if (videoUnit == null)
            {
                throw new ArgumentException("Video unit can not be null");
            }
            if (commsManager == null)
            {
                throw new ArgumentException("Comms manager can not be null");
            }

            this.commsManager = commsManager;
            this.videoUnit = videoUnit;
            VideoSession = session;
            MetaData = metaData;
            DataPath = dataPath;
            IndexPath = indexPath;
            MetaDataPath = metaDataPath;

            // We can create this model from MetaData so this shouldn't be null;
            MetaData.MasterSerialNumber = masterSerialNumber;
            MetaData.SessionID = VideoSession.ID;
            MetaData.TotalFrames = VideoSession.Frames;
            MetaData.RecordedDate = PritaraTime.PritaraTimeConversion.PritaraTimeToDateTime(VideoSession.StartTime);
            // Convert to lccal time.
            MetaData.RecordedDate = MetaData.RecordedDate.Add(VideoSession.timeZoneOffset);
            MetaData.DownloadedDate = DateTime.MinValue;
            MetaData.RecordedEndTime = PritaraTime.PritaraTimeConversion.PritaraTimeToDateTime(VideoSession.EndTime);
            // Convert to lccal time.
            MetaData.RecordedEndTime = MetaData.RecordedEndTime.Add(VideoSession.timeZoneOffset);
            MetaData.VideoFileName = DataPath;
            MetaData.IndexTableFileName = IndexPath;

            // The subscription lives as long as this model until Cleanup removes it.
            this.videoUnit.CoreVbf.VideoCommands.SessionFrameEvent += VideoCommands_SessionFrameEvent;
        }

        private int NumberOfOutstandingCommsOperations
        {
            get
            {
                lock (cancellationTokensLock)
                {
                    return cancelTokens.Count;
                }
            }
        }

        internal override void Cleanup()
        {
            videoUnit.CoreVbf.VideoCommands.SessionFrameEvent -= VideoCommands_SessionFrameEvent;
        }

        internal override void StopDownload()
        {
            StopDownload(DownloadState.Stopped);
        }

        internal override void AutoStopDownload()
        {
            StopDownload(DownloadState.StoppedAuto);
        }

        internal override bool StartDownload()
        {
            // Close existing streams if exists
            CloseAndDisposeStream(dataWriteLocation);
            CloseAndDisposeStream(indexTableWriteLocation);
            CloseAndDisposeStream(metaDataLocation);

            // OpenOrCreate followed by seeking to the end lets a resumed download append to the
            // partial files instead of overwriting them.
            dataWriteLocation = new FileStream(DataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            indexTableWriteLocation = new FileStream(IndexPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            metaDataLocation = new FileStream(MetaDataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

            dataWriteLocation.Seek(0, SeekOrigin.End);
            indexTableWriteLocation.Seek(0, SeekOrigin.End);
            indexStreamWriter = new BinaryWriter(indexTableWriteLocation);

            downloadAsync = CreateAsyncOp();

            tmpFrames.Clear();

            // Determine the number of frames to request.
            if (videoUnit.UnitGen == CommsObjectState.UnitGeneration.Gen4)
            {
                // Always set to 5.  Http send was having issues and when it has issues it becomes slower, switching to 5 helps 
                // the download succeed when the http operation is going slower.
                numberOfFramesPerRequest = 5;
            }
            else if (videoUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle)
            {
                numberOfFramesPerRequest = 5;
            }

            // The floor keeps the re-request threshold below the batch size; for example 5 gives 4
            // and 10 gives 8.
            numberOfFramesBeforeReRequest = (uint)Math.Floor(numberOfFramesPerRequest * 0.8);

            // A FramesDownloaded value of -1 means nothing has been written yet; any other value
            // is the next frame index to write.
            nextIndexToWrite = MetaData.FramesDownloaded;
            // Always start from the beginning.
            if (MetaData.FramesDownloaded == -1)
            {
                currentFrame = 0;
            }
            else
            {
                // When Frames Downloaded is -1 it will start from the beginning but when it isn't -1 will start from the number of frames downloaded.
                currentFrame = (uint)MetaData.FramesDownloaded;
            }

            framesReceived.Clear();
            if (nextIndexToWrite != -1)
            {
                // We are starting back up and continuing a download.  Don't download what we've already grabbed.
                for (long i = 0; i < nextIndexToWrite; i++)
                {
                    // Marking already-written frames as received makes them count as duplicates if
                    // they arrive again, and keeps the remaining-frames count correct.
                    framesReceived.Add((uint)i);
                }
            }

            IEnumerable<uint> nextFrameList = null;
            nextFrameList = GetNextFrameList();

            // If no frames remain, the session is already complete and no request is sent.
            if (nextFrameList.Count() > 0)
            {
                State = DownloadState.Downloading;
                // Get the video data
                GatherFrames(nextFrameList);
                return true;
            }
            State = DownloadState.Downloaded;
            return false;
        }

        protected virtual void UpdateMetaDataFramesDownloaded(uint val)
        {
            MetaData.FramesDownloaded = val;
        }

        protected virtual void ProcessFrame(VideoSessionFrame frame)
        {
        }

        private void CloseAndDisposeStream(Stream s)
        {
            if (s != null)
            {
                s.Close();
                s.Dispose();
            }
        }

        private void StopDownload(DownloadState endState)
        {
            // This throws unless the state is Downloading, so stopping twice or after completion
            // is an error for the caller.
            lock (downloadStateLock)
            {
                // Stop download, close open streams.
                if (State == DownloadState.Downloading)
                {
                    State = DownloadState.Stopping;

                    // Cancel current operations
                    lock (cancellationTokensLock)
                    {
                        // Cancelling is done under the token lock so that completion callbacks
                        // cannot remove tokens while this loop enumerates them.
                        foreach (CommsTaskQueueCancellationToken ct in cancelTokens)
                        {
                            ct.Cancel("Stop download");
                        }
                    }

                    // Close streams
                    CloseAndDisposeStream(dataWriteLocation);
                    dataWriteLocation = null;
                    CloseAndDisposeStream(indexTableWriteLocation);
                    indexTableWriteLocation = null;

                    // Save metadata!
                    MetaData.CRCVideoSession();
                    XDocument metaDataDocument = MetaData.CreateMetaData();
                    // The file is truncated before saving so that a shorter XML document leaves no
                    // stale tail from the previous save.
                    metaDataLocation.SetLength(0);
                    metaDataDocument.Save(metaDataLocation);
                    CloseAndDisposeStream(metaDataLocation);
                    metaDataLocation = null;

                    if (CompletionHandler != null)
                    {
                        if (downloadAsync != null)
                        {
                            // The completion is posted to the context captured by CreateAsyncOp
                            // when one exists, so handlers run there rather than on the comms
                            // thread.
                            downloadAsync.PostOperationCompleted((obj) => { CompletionHandler(CommsTaskResult.PASS); }, null);
                        }
                        else
                        {
                            CompletionHandler(CommsTaskResult.PASS);
                        }
                    }
                    State = endState;
                }
                else
                {
                    throw new InvalidOperationException("Video is not downloading");
                }
            }
        }

        private void ProcessData()
        {

            // Only process the data if we 
            // 1) have enough frames to write
            // 2) have enough frames left to finish the download
            // 3) We are stopping.
            
            if (tmpFrames.Count > 10 || (VideoSession.Frames - framesReceived.Count) <= 10 || State == DownloadState.Stopping)
            {
                
                long lastindex = nextIndexToWrite;
                // Frames are written only in index order. Anything after a gap stays in tmpFrames
                // until the gap is filled, and the returned value is the next index the files
                // expect.
                nextIndexToWrite = WriteDataToStream(dataWriteLocation, indexTableWriteLocation, tmpFrames, nextIndexToWrite);
                UpdateMetaDataFramesDownloaded((uint)nextIndexToWrite);
                if (nextIndexToWrite >= VideoSession.Frames)
                {
                    // write a token at the end to indicate the end of the valid data in the idx file
                    indexTableWriteLocation.WriteByte(0xFF);

                    // Finalize the header
                    long endPoint = indexTableWriteLocation.Position;
                    // subtract the index data to give us the location of the start of the index 
                    endPoint -= 0x1D;
                    // move in reverse
                    indexTableWriteLocation.Seek(0x1B, SeekOrigin.Begin);
                    // write the end point
                    indexStreamWriter.Write((uint)endPoint);

                    // Close the files we were writing to!
                    indexStreamWriter.Close();
                    dataWriteLocation.Close();
                    indexTableWriteLocation.Close();

                    // Write the metadata file
                    MetaData.DownloadedDate = DateTime.Now;
                    MetaData.CRCVideoSession();
                    XDocument metaDataDocument = MetaData.CreateMetaData();
                    metaDataLocation.SetLength(0);
                    metaDataDocument.Save(metaDataLocation);

                    metaDataLocation.Close();

                    State = DownloadState.Downloaded;
                    if (CompletionHandler != null)
                    {
                        if (downloadAsync != null)
                        {
                            downloadAsync.PostOperationCompleted((obj) => { CompletionHandler(CommsTaskResult.PASS); }, null);
                        }
                        else
                        {
                            CompletionHandler(CommsTaskResult.PASS);
                        }
                    }
                }
                else
                {
                    // Progress is reported only when at least one frame was written in this pass.
                    if (lastindex != nextIndexToWrite)
                    {
                        if (ProgressHandler != null)
                        {
                            // This value is a whole percentage, truncated; for example 250 of 1000
                            // frames gives 25.
                            int progress = (int)((nextIndexToWrite / (double)VideoSession.Frames) * 100);
                            if (downloadAsync != null)
                            {
                                downloadAsync.Post((obj) => { ProgressHandler(progress); }, null);
                            }
                            else
                            {
                                ProgressHandler(progress);
                            }
                        }
                    }
                }
            }
        }

        private void VideoCommands_SessionFrameEvent(object sender, BlackfinEventArgs<VideoSessionFrame> data)
        {
            VideoSessionFrame frame = data.m_Data;
            // The frame event is shared by every session on the unit, so frames belonging to other
            // sessions are dropped here.
            if (frame.SessionID != this.VideoSession.ID)
            {
                return;
            }
            DownloadState state;
            lock (downloadStateLock)
            {
                state = State;
            }

            if (state == DownloadState.Downloading)
            {
                // Re-requested or overlapping batches can deliver the same frame more than once;
                // only its first arrival is kept.
                if (!framesReceived.Contains(frame.Index))
                {
                    framesReceived.Add(frame.Index);
                    tmpFrames.Add(frame.Index, frame);
                    numberOfFramesReceived++;
                    try
                    {
                        // Write failures are swallowed, and the frame remains in tmpFrames, so the
                        // download carries on and relies on later re-requests.
                        ProcessData();
                    }
                    catch (Exception)
                    {
                        // For GEN 4 unit we will get a bad index when we have been downloading for a long time.  Something to do with negative numbers but I couldn't figure out what it was.
                        // Gazelle can be impacted by bad data as well.
                        // if we ignore the exception we mitigate the problem by just waiting for it to get a missed frame rerequest.
                    }

                    // Re-requesting missed sections.

                    if (numberOfFramesReceived > numberOfFramesBeforeReRequest || (VideoSession.Frames - framesReceived.Count) <= numberOfFramesBeforeReRequest ||
                       NumberOfOutstandingCommsOperations <= 1)
                    {
                        numberOfFramesReceived = 0;

                        // Get the video data
                        IEnumerable<uint> nextFrameList = GetNextFrameList();
                        if (nextFrameList.Count() > 0)
                        {
                            GatherFrames(nextFrameList);
                        }
                    }
                }
            }
        }

        private long WriteDataToStream(Stream stream, Stream indexTable, Dictionary<uint, VideoSessionFrame> data, long nextIndex)
        {
            // insert the data into its correct location in the stream.
            // the only time we need to do anything is if the the all the indices are different, replace in the stream, otherwise insert.
            long writeIndex = nextIndex;

            // We can only write data once it's actually all up in order.  We have to either write the data or store it somewhere to use later.
            if (writeIndex == -1)
                writeIndex = 0;

            List<uint> indexes = new List<uint>();
            // The keys are copied into a list first because data is the same dictionary as
            // tmpFrames, and removing entries while enumerating it directly would throw.
            IEnumerable<uint> keys = (from i in tmpFrames orderby i.Key select i.Key);
            foreach (uint s in keys)
                indexes.Add(s);

            foreach (uint i in indexes)
            {
                // Only the frame whose index equals writeIndex can be written. A higher index
                // means a gap, so the loop stops and returns.
                if (i == writeIndex)
                {
                    byte[] vdfData = data[i].RawData;
                    // The frame's byte offset in the data file is taken before writing and stored
                    // in the index entry, truncated to 32 bits.
                    long frameDataOffset = stream.Position;

                    stream.Write(vdfData, 0, vdfData.Length);

                    // The header is written only for frame 0. A resumed download appends to an
                    // index file that already has one.
                    if(writeIndex == 0)
                    {
                        // this is the first of the file we are writing.  We need to write the header
                        string fileHeaderString = "VALCAMVDF1.6";

                        // The header version string follows the unit's build revision. Builds at
                        // or below 379 keep the 1.6 default.
                        if (BuildVersionValidator.BuildRevisionGreaterThan(videoUnit.BuildVersion, 472))
                        {
                            fileHeaderString = "VALCAMVDF1.6";
                        }
                        else
                        {
                            if (BuildVersionValidator.BuildRevisionGreaterThan(videoUnit.BuildVersion, 420))
                            {
                                fileHeaderString = "VALCAMVDF1.5";
                            }
                            else
                            {
                                if (BuildVersionValidator.BuildRevisionGreaterThan(videoUnit.BuildVersion, 393))
                                {
                                    fileHeaderString = "VALCAMVDF1.4";
                                }
                                else
                                {
                                    if (BuildVersionValidator.BuildRevisionGreaterThan(videoUnit.BuildVersion, 379))
                                    {
                                        fileHeaderString = "VALCAMVDF1.2";
                                    }
                                }
                            }
                        }
                        byte[] fileHeader = Encoding.UTF8.GetBytes(fileHeaderString);
                        indexTable.Write(fileHeader, 0, fileHeader.Length);
                        uint tempUnitSerial = FlashEntryHelpers.getULong(FlashEntryHelpers.FindFlashEntry(videoUnit.FlashEntries, (ushort)(Flash_General.GENERAL_SERIALNUM)));
                        indexStreamWriter.Write(tempUnitSerial);
                        indexStreamWriter.Write((ushort)this.VideoSession.timeZoneOffset.TotalMinutes);
                        indexStreamWriter.Write(this.VideoSession.StartTime);
                        indexStreamWriter.Write(this.VideoSession.EndTime);
                        indexStreamWriter.Write(this.VideoSession.ID);
                        // This zero is a placeholder that is overwritten with the end point once
                        // every frame has been written.
                        indexStreamWriter.Write((uint)0);

                        indexStreamWriter.Write((byte)0xFF);
                    }

                    // Each index entry is 9 bytes: a data offset (uint), a length (uint) and a
                    // flags byte, in that order.
                    indexStreamWriter.Write((uint)frameDataOffset);
                    indexStreamWriter.Write((uint)vdfData.Length);
                    indexStreamWriter.Write((byte)(data[i].Flags));
                    ProcessFrame(data[i]);
                    //Done with data.  Remove
                    data.Remove(i);
                    // Both files are flushed after every frame, so a stop or crash leaves the
                    // index consistent with the data written so far.
                    stream.Flush();
                    indexTable.Flush();
                    writeIndex++;
                }
                else if (i >= writeIndex)
                {
                    // We are done.
                    if (writeIndex < nextIndex)
                    {
                        // Just being safe.  Should always be true.
                        writeIndex = nextIndex;
                    }
                    return writeIndex;
                }
            }
            return writeIndex;
        }

        private IEnumerable<uint> GetNextFrameList()
        {
            // For example, with Frames = 103 and currentFrame = 100, 3 frames remain and the batch
            // is cut to 3.
            uint remainingFrames = (VideoSession.Frames - currentFrame);
            uint number = 0;
            if (remainingFrames < numberOfFramesPerRequest)
            {
                number = remainingFrames;
            }
            else
            {
                number = numberOfFramesPerRequest;
            }

            List<uint> framesToRequest = new List<uint>();
            lock (missedFramesLock)
            {
                if (missedFrames.Count > 0)
                {
                    // always request the full number of frames if we have missed frames.
                    number = numberOfFramesPerRequest;
                    while (missedFrames.Count > 0 && number > 0)
                    {
                        framesToRequest.Add(missedFrames[0]);
                        missedFrames.RemoveAt(0);
                        number--;
                    }
                }
                else
                {
                    // For example, with currentFrame = 20 and a batch of 5, this requests frames
                    // 20 to 24 and leaves currentFrame at 25.
                    uint end = currentFrame + number;

                    for (uint i = currentFrame; i < end; i++)
                    {
                        framesToRequest.Add(i);
                    }
                    currentFrame = end;
                }
            }
            return framesToRequest;
        }

        private void GatherFrames(IEnumerable<uint> frames)
        {
            GatherFrames(frames, (Tuple<List<uint>, List<uint>> result) =>
            {
                // Item2 holds the frames the task left outstanding. They are queued as missed and
                // requested again in a later batch.
                if (result.Item2.Count > 0)
                {
                    if (State == DownloadState.Downloading)
                    {
                        lock (missedFramesLock)
                        {
                            missedFrames.AddRange(result.Item2);
                        }

                        // Download additional frames if we have the time and there is enough frames to request
                        // Limit to only requesting 1 set.  We don't want to retrieve too many sets because they
                        // will overlap at times.  Better safe than sorry.
                        if (NumberOfOutstandingCommsOperations <= 1)
                        {
                            var nextFrameList = GetNextFrameList();
                            if (nextFrameList.Count() > 0)
                            {
                                // Get the video data
                                GatherFrames(nextFrameList);
                            }
                        }
                    }
                    return;
                }
                else
                {
                    // Were we already processing?
                    if (NumberOfOutstandingCommsOperations == 0 && State == DownloadState.Downloading)
                    {
                        var nextFrameList = GetNextFrameList();
                        if (nextFrameList.Count() > 0)
                        {
                            // Get the video data
                            GatherFrames(nextFrameList);
                        }
                    }
                }
            });
        }

        private void GatherFrames(IEnumerable<uint> frames, Action<Tuple<List<uint>, List<uint>>> completionHandler)
        {
            GetVideoFrameCommsTask getVideoFrames =
                new GetVideoFrameCommsTask(frames, VideoSession.ID, 1200);
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getVideoFramesQueue =
                new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();

            getVideoFramesQueue.AddTask(getVideoFrames);

            CommsTaskQueueCancellationToken cancelToken = null;
            try
            {
                cancelToken = commsManager.ExecuteCommsTaskQueue(getVideoFramesQueue,
                    new List<CommsObjectState> { videoUnit }, (commsResult, commsData) =>
                    {
                        lock (cancellationTokensLock)
                        {
                            // The token is captured by the lambda and removed once its operation
                            // completes, which keeps NumberOfOutstandingCommsOperations accurate.
                            cancelTokens.Remove(cancelToken);
                        }

                        // Since each comms op is synchronous we are guaranteed this will only be executed once at a time.
                        Tuple<List<uint>, List<uint>> frameResult =
                            new Tuple<List<uint>, List<uint>>(new List<uint>(), new List<uint>());
                        frameResult.Item1.AddRange(getVideoFrames.CompletedFrames);
                        frameResult.Item2.AddRange(getVideoFrames.OutstandingFrames);
                        if (completionHandler != null)
                        {
                            completionHandler(frameResult);
                        }
                    });
                // The token is added only after ExecuteCommsTaskQueue returns. A callback that
                // fires before that point finds nothing to remove, and the token then stays in the
                // list.
                lock (cancellationTokensLock)
                {
                    cancelTokens.Add(cancelToken);
                }
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from starting the queue ends the download as an
                // automatic stop.
                AutoStopDownload();
            }
            catch (Exception)
            {
                // Any other failure is reported through the same handler, so its outstanding
                // frames are queued as missed and requested again.
                Tuple<List<uint>, List<uint>> frameResult =
                new Tuple<List<uint>, List<uint>>(new List<uint>(), new List<uint>());
                frameResult.Item1.AddRange(getVideoFrames.CompletedFrames);
                frameResult.Item2.AddRange(getVideoFrames.OutstandingFrames);
                if (completionHandler != null)
                {
                    completionHandler(frameResult);
                }
            }
        }
    }
}
