/*
 * Downloads one recorded video session from a unit as two files, with VDT bytes going into the
 * index table file and VDF bytes into the video data file, resuming from byte addresses stored in
 * the session's VideoMetaData. StartDownload opens the three output streams and starts a worker
 * thread that asks the unit for both file sizes. DownloadVDTFile then fetches the VDT remainder
 * and chains to DownloadVDFFile. Each finished transfer ends in CleanupDownloadAndNotify, which
 * closes the streams, hashes the files, rewrites the metadata XML and reports to
 * CompletionHandler. StopDownload, under the base lock, asks active transfers to stop so their
 * callbacks save the reached address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.ComponentModel;

using CommsModel;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.FilesystemCommands;
using PritaraTime;

namespace UniversalModel
{
    internal class VideoDownloadModelMark2 : VideoDownloadModelBase
    {
        /// <summary>
        /// Output file paths: DataPath receives VDF bytes, IndexPath receives VDT bytes, and
        /// MetaDataPath receives the XML written by CleanupDownloadAndNotify.
        /// </summary>
        readonly protected string DataPath = String.Empty;
        readonly protected string IndexPath = String.Empty;
        readonly protected string MetaDataPath = String.Empty;

        /// <summary>
        /// These are open from StartDownload until CleanupDownloadAndNotify closes them and sets
        /// them to null.
        /// </summary>
        Stream videoDataStream;
        Stream indexTableStream;
        Stream metaDataStream;

        /// <summary>
        /// Created in StartDownload. Progress is posted through it, and the final result is posted
        /// with PostOperationCompleted, which ends the operation.
        /// </summary>
        AsyncOperation downloadAsync;

        /// <summary>
        /// Each downloader is created only when its file still has bytes to fetch, which is why
        /// StopDownload checks each one for null.
        /// </summary>
        FileDownloadModel vdtDownloader;
        FileDownloadModel vdfDownloader;

        Thread downloadThread;

        /// <summary>
        /// Bytes counted as done before the current transfer, added to each progress report;
        /// totalFileSize is the VDT plus VDF size. Both are doubles so the percentage is not
        /// computed with integer division.
        /// </summary>
        double downloadedSoFar;
        double totalFileSize;

        /// <summary>
        /// Null checks cover only the unit, manager, session and metadata; the three paths are
        /// stored as given and first opened in StartDownload.
        /// </summary>
        internal VideoDownloadModelMark2(CommsObjectState videoUnit, CommsManager commsManager, VideoSession session, VideoMetaData metaData, string dataPath, string indexPath, string metaDataPath, string masterSerialNumber)
        {
            if (videoUnit == null)
            {
                throw new ArgumentException("Video unit can not be null");
            }

            if (commsManager == null)
            {
                throw new ArgumentException("Comms manager can not be null");
            }

            if (session == null)
            {
                throw new ArgumentException("Session can not be null");
            }

            if (metaData == null)
            {
                throw new ArgumentException("Meta data can not be null");
            }

            this.commsManager = commsManager;
            this.videoUnit = videoUnit;
            this.VideoSession = session;
            this.MetaData = metaData;
            this.DataPath = dataPath;
            this.IndexPath = indexPath;
            this.MetaDataPath = metaDataPath;
            // Must run after the paths are stored, because it copies DataPath and IndexPath into
            // the metadata as the files CRCVideoSession later hashes.
            InitMetaData(masterSerialNumber);
        }

        internal override void Cleanup()
        {
        }

        internal override void StopDownload()
        {
            StopDownload(DownloadState.Stopped);
        }

        internal override void AutoStopDownload()
        {
            StopDownload(DownloadState.StoppedAuto);
        }

        /// <summary>
        /// Returns true as soon as the worker thread starts; success or failure arrives later
        /// through CompletionHandler. Streams left over from an earlier run are closed first so the
        /// files can be reopened.
        /// </summary>
        internal override bool StartDownload()
        {
            CloseAndDisposeStream(videoDataStream);
            CloseAndDisposeStream(indexTableStream);
            CloseAndDisposeStream(metaDataStream);
            // OpenOrCreate keeps the bytes already on disk from an earlier partial download.
            videoDataStream = new FileStream(DataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            indexTableStream = new FileStream(IndexPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            metaDataStream = new FileStream(MetaDataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // Seeking to the end makes new bytes append after what is already on disk, in line
            // with the resume address. The metadata stream is not seeked because it is truncated
            // before it is rewritten.
            videoDataStream.Seek(0, SeekOrigin.End);
            indexTableStream.Seek(0, SeekOrigin.End);
            downloadAsync = CreateAsyncOp();

            downloadThread = new Thread(new ThreadStart(delegate
            {
                // The descriptions are read only on PASS, because GetFileInformation passes null
                // for both in every other case.
                GetFileInformation(delegate(CommsTaskResult commsResult, FileDescription vdtFileDesc, FileDescription vdfFileDesc)
                {
                    if (commsResult == CommsTaskResult.PASS)
                    {
                        State = DownloadState.Downloading;
                        // A stored address of -1 means nothing has been fetched yet and counts as
                        // 0. Example: a VDT address of 4096 and a VDF address of -1 give 4096
                        // bytes already done.
                        downloadedSoFar = MetaData.Mk2VDFAddress != -1 ? MetaData.Mk2VDFAddress : 0;
                        downloadedSoFar += MetaData.Mk2VDTAddress != -1 ? MetaData.Mk2VDTAddress : 0;
                        totalFileSize = vdtFileDesc.Size + vdfFileDesc.Size;
                        // Saving the totals lets IsFileDownloaded compare the addresses against
                        // them later.
                        MetaData.Mk2VDFTotalSize = vdfFileDesc.Size;
                        MetaData.Mk2VDTTotalSize = vdtFileDesc.Size;

                        DownloadVDTFile(vdtFileDesc, vdfFileDesc);
                    }
                    else
                    {
                        SendComplete(CommsTaskResult.FAIL);
                    }
                });
            }));

            downloadThread.Start();

            return true;
        }

        void InitMetaData(string masterSerialNumber)
        {
            MetaData.Mk2DownloadMethod = true;
            MetaData.MasterSerialNumber = masterSerialNumber;
            MetaData.SessionID = VideoSession.ID;
            MetaData.TotalFrames = VideoSession.Frames;
            MetaData.RecordedDate = PritaraTimeConversion.PritaraTimeToDateTime(VideoSession.StartTime);
            MetaData.RecordedDate = MetaData.RecordedDate.Add(VideoSession.timeZoneOffset);
            MetaData.DownloadedDate = DateTime.MinValue;
            MetaData.RecordedEndTime = PritaraTimeConversion.PritaraTimeToDateTime(VideoSession.EndTime);
            MetaData.RecordedEndTime = MetaData.RecordedEndTime.Add(VideoSession.timeZoneOffset);
            MetaData.VideoFileName = DataPath;
            MetaData.IndexTableFileName = IndexPath;
        }

        void SendComplete(CommsTaskResult commsResult)
        {
            if (CompletionHandler != null)
            {
                if (downloadAsync != null)
                {
                    downloadAsync.PostOperationCompleted((obj) =>
                    {
                        CompletionHandler(commsResult);
                    }, null);
                }
                else
                {
                    CompletionHandler(commsResult);
                }
            }
        }

        /// <summary>
        /// Fetches whatever part of the VDT file is still missing, then hands over to
        /// DownloadVDFFile. If the stored address already reaches the file size, it goes straight
        /// to VDF.
        /// </summary>
        void DownloadVDTFile(FileDescription vdtFileDesc, FileDescription vdfFileDesc)
        {
            if (MetaData.Mk2VDTAddress < vdtFileDesc.Size)
            {
                vdtDownloader = new FileDownloadModel(videoUnit, commsManager, 8192u);

                // Resume offset: -1 maps to 0, otherwise the saved address is used. Example:
                // address 4096 of a 10000-byte file requests 5904 bytes starting at 4096.
                uint vdtDownloadSoFar = 0;
                if (MetaData.Mk2VDTAddress != -1)
                {
                    vdtDownloadSoFar = (uint)MetaData.Mk2VDTAddress;
                }

                FileDownloadDescription fileDesc = new FileDownloadDescription(
                    DirectoryIDs.ScheduledVDT,
                    VideoSession.ID,
                    vdtDownloadSoFar,
                    vdtFileDesc.Size - vdtDownloadSoFar);

                vdtDownloader.GetFile(fileDesc, vdtDownloadSoFar, indexTableStream, delegate(bool success, uint address)
                {
                    // An address at or past the size means the whole file arrived. The address is
                    // clamped to the size, and downloadedSoFar becomes the VDT size so that VDF
                    // progress is reported on top of it.
                    if (success && address >= vdtFileDesc.Size)
                    {
                        MetaData.Mk2VDTAddress = vdtFileDesc.Size;
                        downloadedSoFar = vdtFileDesc.Size;
                        DownloadVDFFile(vdfFileDesc);
                    }
                    else
                    {
                        // The reached address is saved so a later StartDownload resumes from it.
                        // Only a successful transfer that was cut short by StopDownload counts as
                        // PASS; a failed transfer, or one that ended early without a stop, is
                        // FAIL.
                        MetaData.Mk2VDTAddress = address;
                        if (!success || !IsStoppingOrStopped)
                        {
                            CleanupDownloadAndNotify(CommsTaskResult.FAIL);
                        }
                        else
                        {
                            CleanupDownloadAndNotify(CommsTaskResult.PASS);
                        }
                    }
                }, UpdateProgress);
            }
            else
            {
                DownloadVDFFile(vdfFileDesc);
            }
        }

        /// <summary>
        /// Applies the same resume logic as DownloadVDTFile to the VDF file, writing into the video
        /// data stream. This is the last step, so each branch ends in CleanupDownloadAndNotify.
        /// </summary>
        void DownloadVDFFile(FileDescription vdfFileDesc)
        {
            if (MetaData.Mk2VDFAddress < vdfFileDesc.Size)
            {
                vdfDownloader = new FileDownloadModel(videoUnit, commsManager, 8192u);

                uint vdfDownloadSoFar = 0;
                if (MetaData.Mk2VDFAddress != -1)
                {
                    vdfDownloadSoFar = (uint)MetaData.Mk2VDFAddress;
                }

                FileDownloadDescription fileDesc = new FileDownloadDescription(
                    DirectoryIDs.ScheduledVDF,
                    VideoSession.ID,
                    vdfDownloadSoFar,
                    vdfFileDesc.Size - vdfDownloadSoFar);

                vdfDownloader.GetFile(fileDesc, vdfDownloadSoFar, videoDataStream, delegate(bool success, uint address)
                {
                    if (success && address >= vdfFileDesc.Size)
                    {
                        MetaData.Mk2VDFAddress = vdfFileDesc.Size;
                        CleanupDownloadAndNotify(CommsTaskResult.PASS);
                    }
                    else
                    {
                        MetaData.Mk2VDFAddress = address;
                        if (!success || !IsStoppingOrStopped)
                        {
                            CleanupDownloadAndNotify(CommsTaskResult.FAIL);
                        }
                        else
                        {
                            CleanupDownloadAndNotify(CommsTaskResult.PASS);
                        }
                    }
                }, UpdateProgress);
            }
            else
            {
                CleanupDownloadAndNotify(CommsTaskResult.PASS);
            }
        }

        /// <summary>
        /// Closes the data and index streams before hashing, because CRCVideoSession reopens those
        /// files by name and needs their buffered bytes on disk. The metadata stream is truncated
        /// with SetLength(0) before saving so a shorter XML document leaves no tail of the old one;
        /// this step needs metaDataStream to still be open.
        /// </summary>
        void CleanupDownloadAndNotify(CommsTaskResult result)
        {
            CloseAndDisposeStream(videoDataStream);
            videoDataStream = null;
            CloseAndDisposeStream(indexTableStream);
            indexTableStream = null;

            MetaData.CRCVideoSession();
            var xmlDoc = MetaData.CreateMetaData();

            metaDataStream.SetLength(0);
            xmlDoc.Save(metaDataStream);
            CloseAndDisposeStream(metaDataStream);
            metaDataStream = null;

            SendComplete(result);
        }

        /// <summary>
        /// Turns a transfer progress value into a whole-number percentage, truncated by the int
        /// cast. Example: downloadedSoFar 2000, progress 3000 and totalFileSize 10000 give 50.
        /// </summary>
        void UpdateProgress(long progress)
        {
            double percentProgress = ((downloadedSoFar + progress) / totalFileSize) * 100.0;
            if (ProgressHandler != null)
            {
                if (downloadAsync != null)
                {
                    downloadAsync.Post(delegate
                    {
                        ProgressHandler((int)percentProgress);
                    }, null);
                }
                else
                {
                    ProgressHandler((int)percentProgress);
                }
            }
        }

        /// <summary>
        /// Queues two file-information tasks for this session on one sequential queue and runs the
        /// queue on the video unit. The handler receives the result plus the VDT and VDF
        /// descriptions, both null unless the queue passed. The call goes through a separate
        /// AsyncOperation when one is available and is made directly otherwise.
        /// </summary>
        void GetFileInformation(Action<CommsTaskResult, FileDescription, FileDescription> handler)
        {
            var vdtFileInfo = new GetFileInformationTask(DirectoryIDs.ScheduledVDT, VideoSession.ID);
            var vdfFileInfo = new GetFileInformationTask(DirectoryIDs.ScheduledVDF, VideoSession.ID);
            var fileQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            fileQueue.AddTask(vdfFileInfo);
            fileQueue.AddTask(vdtFileInfo);

            AsyncOperation asyncOp = CreateAsyncOp();

            try
            {
                commsManager.ExecuteCommsTaskQueue(fileQueue, new List<CommsObjectState> { videoUnit }, delegate(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData)
                {
                    FileDescription vdfDescription = null;
                    FileDescription vdtDescription = null;

                    if (result == CommsTaskResult.PASS)
                    {
                        vdtDescription = vdtFileInfo.FileDesc;
                        vdfDescription = vdfFileInfo.FileDesc;
                    }

                    if (handler != null)
                    {
                        if (asyncOp != null)
                        {
                            asyncOp.PostOperationCompleted((obj) =>
                            {
                                handler(result, vdtDescription, vdfDescription);
                            }, null);
                        }
                        else
                        {
                            handler(result, vdtDescription, vdfDescription);
                        }
                    }
                });
            }
            catch (InvalidOperationException)
            {
                // this is hit when there is only 1 processor on this device and something in our program
                // (likely this download thread) hogs the CPU causing the comms manager thread to starve
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED, null, null);
                }
            }
        }

        /// <summary>
        /// Accepts null, so it can be called on streams that were never opened or have already been
        /// cleared.
        /// </summary>
        void CloseAndDisposeStream(Stream s)
        {
            if (s != null)
            {
                s.Close();
                s.Dispose();
            }
        }

        /// <summary>
        /// Valid only while Downloading; any other state throws InvalidOperationException. The
        /// state moves to Stopping first so the transfer callbacks see IsStoppingOrStopped and
        /// finish with PASS after saving their address.
        /// </summary>
        void StopDownload(DownloadState endState)
        {
            lock (downloadStateLock)
            {
                if (State == DownloadState.Downloading)
                {
                    State = DownloadState.Stopping;

                    // if a file is currently downloading
                    if ((vdtDownloader != null && vdtDownloader.FileDownloading) || (vdfDownloader != null && vdfDownloader.FileDownloading))
                    {
                        // stop transfer which will cleanup on completion
                        if (vdtDownloader != null)
                        {
                            vdtDownloader.StopDownload();
                        }

                        if (vdfDownloader != null)
                        {
                            vdfDownloader.StopDownload();
                        }
                    }
                    else // clean up right away
                    {
                        // With no transfer active there is no callback left to do the cleanup, so
                        // the metadata is saved and PASS is reported here.
                        CleanupDownloadAndNotify(CommsTaskResult.PASS);
                    }

                    // endState tells a manual stop apart from an automatic one, and it is set only
                    // after the stop requests or the cleanup above.
                    State = endState;
                    
                }
                else
                {
                    // This video unit is not downloading 
                    throw new InvalidOperationException("Video is not downloading");
                }
            }
        }
    }
}
