using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CommsModel;
using DetectorModel.Translations;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using UniversalModel;

namespace UniversalModel
{
    /// <summary>
    /// Handles all comms with video unit
    /// </summary>
    internal sealed class VideoModel
    {
        /// <summary>
        /// Format timeout budget per gigabyte of reported card capacity, in milliseconds (15 s per
        /// GB).
        /// </summary>
        private const int FormatTimePerGB = 15 * 1000;

        /// <summary>
        /// First blanking value written for Lark units whenever the frame rate is set; only the
        /// second blanking value is derived from the frame rate.
        /// </summary>
        private const int LarkFirstBlanking = 320;

        /// <summary>
        /// Video Unit used for comms
        /// </summary>
        private readonly CommsObjectState videoUnit;

        /// <summary>
        /// Master Video Unit used for naming sessions
        /// </summary>
        private readonly CommsObjectState masterUnit;

        /// <summary>
        /// Comms Manager
        /// </summary>
        private readonly CommsManager commsManager;

        /// <summary>
        /// Video Sessions stored on device
        /// </summary>
        private readonly List<VideoSession> videoSessions;

        /// <summary>
        /// Video Sessions wrapped in a read only wrapper for read-only access
        /// </summary>
        private readonly ReadOnlyCollection<VideoSession> readOnlyVideoSessions;

        /// <summary>
        /// Video Schedules stored on device
        /// </summary>
        private readonly List<VideoSchedule> videoSchedules;

        /// <summary>
        /// Video schedules wrapped in a read only wrapper for read-only access
        /// </summary>
        private readonly ReadOnlyCollection<VideoSchedule> readOnlyVideoSchedules;

        /// <summary>
        /// Video downloads
        /// </summary>
        private readonly List<VideoDownloadModelBase> videoDownloads;

        /// <summary>
        /// Video Downloads wrapped in a read-only wrapper for read only access
        /// </summary>
        private readonly ReadOnlyCollection<VideoDownloadModelBase> readOnlyVideoDownloads;

        /// <summary>
        /// Background worker used to stream frames
        /// </summary>
        private readonly BackgroundWorker liveStreamWorker;

        /// <summary>
        /// All information about cropping start and end pixels
        /// </summary>
        private readonly VideoCroppingSettings croppingSettings;

        /// <summary>
        /// Indicates whether or not cropping is supported by the node
        /// </summary>
        private readonly bool isCroppingSupported;

        /// <summary>
        /// Dispatcher based background monitoring timer
        /// </summary>
        private DispatcherTimer backgroundMonitoringTimer;

        #region State Tracking

        /// <summary>
        /// Stores current video status of video unit
        /// </summary>
        private VideoStatus videoStatus;

        /// <summary>
        /// Stores video status prior to last update
        /// </summary>
        private VideoStatus previousVideoStatus;

        /// <summary>
        /// List of all comms tasks that are in progress
        /// </summary>
        private readonly List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();

        /// <summary>
        /// Supplied after construction through MetaDataStore; gathering sessions and creating
        /// downloaders throw until it is set.
        /// </summary>
        private VideoMetaDataModel metaDataStore;

        #endregion

        /// <summary>
        /// Asynchronous operation used to invoke live video handler on correct thread (i.e. GUI thread)
        /// </summary>
        private AsyncOperation liveVideoAsynOp;

        /// <summary>
        /// Video Blanking set
        /// </summary>
        private List<short> videoBlanking;

        /// <summary>
        /// Initialises a new instance of the <see cref="VideoModel"/> class
        /// </summary>
        /// <param name="videoUnit">Video Unit to manage</param>
        /// <param name="masterUnit">Master unit for naming sessions</param>
        /// <param name="commsManager">Comms manager to be used to execute comms with video unit</param>
        internal VideoModel(CommsObjectState videoUnit, CommsObjectState masterUnit, CommsManager commsManager)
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
            this.masterUnit = masterUnit;
            this.SchedulesGathered = false;
            this.SessionsGathered = false;

            try
            {
                // Lark frame rate is derived from the second value of this short list, so
                // FrameRate needs at least two entries.
                this.videoBlanking = PeopleCounterModel.FlashEntryHelpers.getShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(this.videoUnit.FlashEntries, 12292));
            }
            catch (Exception)
            {
                // Fallback keeps two entries so FrameRate can still index the second value; with
                // it as 0 a Lark unit reports 66355200 / (2 * 1200 * 1920) = 14 fps.
                this.videoBlanking = new List<short>();
                this.videoBlanking.Add(0);
                this.videoBlanking.Add(0);
            }

            this.videoSessions = new List<VideoSession>();
            this.readOnlyVideoSessions = new ReadOnlyCollection<VideoSession>(this.videoSessions);

            this.videoSchedules = new List<VideoSchedule>();
            this.readOnlyVideoSchedules = new ReadOnlyCollection<VideoSchedule>(this.videoSchedules);

            this.videoDownloads = new List<VideoDownloadModelBase>();
            this.readOnlyVideoDownloads = new ReadOnlyCollection<VideoDownloadModelBase>(this.videoDownloads);

            this.croppingSettings = new VideoCroppingSettings();
            try
            {
                // A build version that cannot be parsed leaves the flag false, so cropping stays
                // unsupported and its settings are never read from flash.
                this.isCroppingSupported = BuildVersionValidator.BuildRevisionGreaterThan(this.videoUnit.BuildVersion, 421);
            }
            catch (IndexOutOfRangeException) { }

            if (isCroppingSupported)
            {
                try
                {
                    // Falls back to defaults when the stored cropping entries cannot be parsed, so
                    // the object always holds usable values on supported units.
                    this.croppingSettings.ParseFlashSettings(this.videoUnit.FlashEntries);
                }
                catch (InvalidOperationException)
                {
                    this.croppingSettings.SetDefaultValues();
                }
            }

            // Created once and reused; RunWorkerAsync is only called when it is not busy, because
            // a BackgroundWorker throws if started while running.
            this.liveStreamWorker = new BackgroundWorker();
            this.liveStreamWorker.WorkerSupportsCancellation = true;
            this.liveStreamWorker.DoWork += new DoWorkEventHandler(this.LiveStreamWorker_DoWork);
            this.liveStreamWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.LiveStreamWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Status reported to the live video frame handler
        /// </summary>
        internal enum LiveVideoStatus
        {
            FrameOK = 0,
            Recording = 1,
            UserCancelled = 2,
            Error = 3,
            Ignore = 4,
        }

        /// <summary>
        /// Gets or sets a <see cref="VideoMetaDataModel"/> that contains all meta data corresponding to video sessions (including models for downloads)
        /// The capturing tool takes a reference to this model and passes it to this class when needed
        /// </summary>
        internal VideoMetaDataModel MetaDataStore
        {
            get => this.metaDataStore;
            set => this.metaDataStore = value;
        }

        /// <summary>
        /// Gets a value indicating whether or not live streaming is active
        /// </summary>
        internal bool LiveStreaming
        {
            get
            {
                return this.liveStreamWorker.IsBusy;
            }
        }

        /// <summary>
        /// Gets a read-only collection of video sessions stored on video unit
        /// </summary>
        internal ReadOnlyCollection<VideoSession> VideoSessions
        {
            get
            {
                return this.readOnlyVideoSessions;
            }
        }

        /// <summary>
        /// Gets a read-only collection of video schedules stored on video unit
        /// </summary>
        internal ReadOnlyCollection<VideoSchedule> VideoSchedules
        {
            get
            {
                return this.readOnlyVideoSchedules;
            }
        }

        /// <summary>
        /// Gets a read-only collection of video downloads
        /// </summary>
        internal ReadOnlyCollection<VideoDownloadModelBase> VideoDownloads
        {
            get
            {
                return this.readOnlyVideoDownloads;
            }
        }

        /// <summary>
        /// Gets current video status of video unit
        /// </summary>
        internal VideoStatus VideoStatus
        {
            get
            {
                return this.videoStatus;
            }
        }

        /// <summary>
        /// Gets video status prior to last update
        /// </summary>
        internal VideoStatus PreviousVideoStatus
        {
            get
            {
                return this.previousVideoStatus;
            }
        }

        /// <summary>
        /// Gets amount of storage specified by the device
        /// </summary>
        internal uint DeviceStorageCapacityKB { get; private set; }

        /// <summary>
        /// Gets free storage capacity in KB specified by the device
        /// </summary>
        internal uint DeviceStorageFreeCapacityKB { get; private set; }

        /// <summary>
        /// Gets used storage capacity in KB calculated from device capacity and free capacity
        /// </summary>
        internal uint DeviceStorageUsedCapacityKB
        {
            get
            {
                // Unsigned subtraction: if free capacity ever exceeds total capacity this wraps to
                // a very large value instead of going negative.
                return this.DeviceStorageCapacityKB - this.DeviceStorageFreeCapacityKB;
            }
        }

        /// <summary>
        /// Gets or sets background monitoring timer callback handler
        /// </summary>
        internal Action<CommsTaskResult> BackgroundMonitoringEvent { get; set; }

        /// <summary>
        /// Gets or sets a handler to be invoked when the live streaming monitoring thread has a result
        /// </summary>
        internal Action<LiveVideoStatus, VideoSessionFrame> LiveVideoFrameHandler { get; set; }

        /// <summary>
        /// Gets a value indicating whether the video status has changed since last update
        /// </summary>
        internal bool VideoStatusChanged
        {
            get
            {
                // Reports no change until two status updates have arrived, because both current
                // and previous status must be non-null.
                if (this.videoStatus != null && this.previousVideoStatus != null)
                {
                    if (this.videoStatus.IsRecording != this.previousVideoStatus.IsRecording ||
                        this.videoStatus.RecordingProgress != this.previousVideoStatus.RecordingProgress ||
                        this.videoStatus.SessionsCount != this.previousVideoStatus.SessionsCount)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not schedules have been gathered
        /// </summary>
        internal bool SchedulesGathered { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not sessions have been gathered
        /// </summary>
        internal bool SessionsGathered { get; set; }

        /// <summary>
        /// Gets the frame rate in frames per second
        /// </summary>
        internal int FrameRate
        {
            get
            {
                int fr = 0;

                if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Lark)
                {
                    // Inverse of the calculation in SetFrameRate. Example: blanking 1000 gives
                    // 66355200 / (2 * 2200 * 1920) = 7 fps after integer division.
                    fr = 66355200 / (2 * (this.videoBlanking[1] + 1200) * 1920);
                }
                else if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle)
                {
                    // Gazelle units store the frame rate directly as a short; other generations
                    // report 0.
                    fr = PeopleCounterModel.FlashEntryHelpers.getShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(this.videoUnit.FlashEntries, 12299));
                }

                return fr;
            }
        }

        /// <summary>
        /// Gets cropping settings information
        /// </summary>
        internal VideoCroppingSettings CroppingSettings
        {
            get
            {
                return croppingSettings;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether or not cropping is supported by the node
        /// </summary>
        internal bool SupportsCropping
        {
            get
            {
                return isCroppingSupported;
            }
        }

        /// <summary>
        /// Start background monitoring
        /// </summary>
        internal void StartBackgroundMonitor()
        {
            // Stop existing background monitor
            if (this.backgroundMonitoringTimer != null)
            {
                // Unhooks and drops any previous timer so repeated starts never leave two timers
                // polling the unit.
                this.backgroundMonitoringTimer.Stop();
                this.backgroundMonitoringTimer.Tick -= new EventHandler(this.BackgroundMonitoringTimer_Tick);
                this.backgroundMonitoringTimer = null;
            }

            // Start background monitoring timer
            this.backgroundMonitoringTimer = new DispatcherTimer();
            // Polls the unit every 3 seconds; each tick queues a status and session read on the
            // unit.
            this.backgroundMonitoringTimer.Interval = TimeSpan.FromMilliseconds(3000);
            this.backgroundMonitoringTimer.Tick += new EventHandler(this.BackgroundMonitoringTimer_Tick);
            this.backgroundMonitoringTimer.Start();
        }

        /// <summary>
        /// Clean up any resources used by class
        /// </summary>
        internal void Cleanup()
        {
            // Disable background monitor timer
            if (this.backgroundMonitoringTimer != null)
            {
                this.backgroundMonitoringTimer.Stop();
                this.backgroundMonitoringTimer.Tick -= new EventHandler(this.BackgroundMonitoringTimer_Tick);
            }

            // Cancel any existing comms
            this.CancelAllCommsTasks("Clean up");

            // Stop live streaming
            this.LiveVideoStreamOff();

            // Cancel any existing downloads and run their individual cleanups
            foreach (VideoDownloadModelBase d in this.videoDownloads)
            {
                // Only downloads that are still active are stopped, but every download gets its
                // own cleanup.
                if (!d.IsStoppingOrStopped)
                {
                    d.StopDownload();
                }

                d.Cleanup();
            }
        }

        /// <summary>
        /// Creates an AsyncOperation for the current synchronization context
        /// </summary>
        /// <returns>Returns an async operation</returns>
        internal AsyncOperation CreateAsyncOp()
        {
            // Captures the calling thread's synchronization context so completion handlers can be
            // posted back to it, normally the UI thread.
            return AsyncOperationManager.CreateOperation(new object());
        }

        /// <summary>
        /// Live video stream on
        /// Creates a background worker task to handle live streaming
        /// </summary>
        internal void LiveVideoStreamOn()
        {
            if (!this.liveStreamWorker.IsBusy)
            {
                // Create handler to run on UI thread only once
                if (this.liveVideoAsynOp == null)
                {
                    // Created once, on the thread that first starts streaming; frame handlers are
                    // always posted to that context afterwards.
                    this.liveVideoAsynOp = this.CreateAsyncOp();
                }

                // Add new event handler
                this.videoUnit.CoreVbf.VideoCommands.LiveFrameEvent += new BlackfinEventHandler<VideoSessionFrame>(this.VideoCommands_LiveFrameEvent);

                // Start live stream task
                this.liveStreamWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Live video stream off
        /// Cancels asynchronous live stream task
        /// </summary>
        internal void LiveVideoStreamOff()
        {
            if (this.liveStreamWorker.IsBusy)
            {
                // Only requests cancellation; the worker exits after its current frame request
                // finishes and then reports a result.
                this.liveStreamWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Gets the top-left and bottom-right pixels that cropped video sessions will be recorded with
        /// </summary>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken GetCroppingSettings(Action<CommsTaskResult> handler)
        {
            // Create the tasks
            GetFlashCommsTask getFlash = new GetFlashCommsTask(new List<ushort>() { (ushort)12290 });

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(getFlash);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                // Declared before assignment so the completion lambda can remove the same token
                // from cancelTokens.
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        // The token is removed when comms complete so CancelAllCommsTasks only
                        // cancels queues still running.
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            // Reparses from the unit's flash entries, which the get-flash task
                            // refreshes.
                            this.croppingSettings.ParseFlashSettings(this.videoUnit.FlashEntries);
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                // Completion is marshalled back to the creating context; the async
                                // op is completed and cannot be posted to again.
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                // Added after ExecuteCommsTaskQueue returns; if completion ran first, the token
                // stays in the list.
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    // Called synchronously on the caller's thread, unlike a normal completion
                    // which is posted.
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Sets the top-left and bottom-right pixels that cropped video sessions will be recorded with
        /// </summary>
        /// <param name="cropping">The cropping window settings to be set on the node</param>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken SetCroppingSetting(VideoCroppingSettings cropping, Action<CommsTaskResult> handler)
        {
            List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();
            flashEntries.AddRange(cropping.CreateFlashEntries());

            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(flashEntries);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            // Local settings change only after the unit accepted the new cropping
                            // window, so a failed write keeps the previous values.
                            this.croppingSettings.TopLeft = cropping.TopLeft;
                            this.croppingSettings.BottomRight = cropping.BottomRight;
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the frame rate settings from the node
        /// </summary>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken GetFrameRate(Action<CommsTaskResult> handler)
        {
            // Create the tasks
            List<UInt16> flashIDs = new List<UInt16>();

            // Lark units keep frame rate as blanking values; other units use a separate frame rate
            // entry.
            if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Lark)
            {
                flashIDs.Add((UInt16)12292);
            }
            else 
            {
                flashIDs.Add((UInt16)12299);
            }

            GetFlashCommsTask getFlash = new GetFlashCommsTask(flashIDs);

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(getFlash);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Lark)
                            {
                                // Only Lark needs a cached copy; FrameRate reads Gazelle values
                                // straight from the flash entries.
                                this.videoBlanking = PeopleCounterModel.FlashEntryHelpers.getShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(this.videoUnit.FlashEntries, 12292));
                            }
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Sets the frame rate.
        /// </summary>
        /// <param name="frameRate">Frame rate to try and set to</param>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken SetFrameRate(int frameRate, Action<CommsTaskResult> handler)
        {
            List<BlackfinFlashEntry> entries = new List<BlackfinFlashEntry>();

            BlackfinFlashEntry frameRateFlashEntry = null;

            if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Lark)
            {
                // Solves FrameRate's formula for the second blanking value. Example: 10 fps gives
                // 33177600 / 19200 - 1200 = 528. Rates below about 14 fps give values that do not
                // fit the unit's expected range only if the short cast overflows; a frameRate of 0
                // produces infinity before the cast.
                int ThresholdBlanking = (int)((33177600 / ((double)frameRate * 1920)) - (double)1200);
                List<short> blankings = new List<short>();
                blankings.Add(LarkFirstBlanking);
                blankings.Add((short)ThresholdBlanking);
                frameRateFlashEntry = FlashEntryCreation.CreateShortArrayFlashEntry((ushort)12292, blankings.ToArray());
            }
            else if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle)
            {
                // A generation other than Lark or Gazelle leaves the entry null, and that null is
                // still added to the list.
                frameRateFlashEntry = FlashEntryCreation.CreateShortFlashEntry((ushort)12299, (short)frameRate);
            }

            entries.Add(frameRateFlashEntry);
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(entries);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            if (this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Lark)
                            {
                                // Recomputed with the same formula so the cache matches exactly
                                // what was written to the unit.
                                int ThresholdBlanking = (int)((33177600 / ((double)frameRate * 1920)) - (double)1200);
                                this.videoBlanking.Clear();
                                this.videoBlanking.Add(LarkFirstBlanking);
                                this.videoBlanking.Add((short)ThresholdBlanking);
                            }
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Format SD card before performing any download to update SD card storage information
        /// </summary>
        /// <param name="handler">Handler to call when finished</param>
        /// <param name="progressHandler">Used to update format progress bar</param>
        internal void FormatSDCard(Action<CommsTaskResult> handler, Action<int> progressHandler)
        {
            // Ensure sessions are up to date
            this.GatherVideoSessionsAndVideoSchedules(
                (CommsTaskResult gatherResult) =>
                {
                    if (gatherResult == CommsTaskResult.PASS)
                    {
                        // Calculate how long format should last (assume 15s per GB, or 120s if the capacity is unknown)
                        int formatTime = (int)(Math.Ceiling((double)this.DeviceStorageCapacityKB / 1024.0 / 1024.0) * FormatTimePerGB);
                        if (formatTime == 0)
                        {
                            formatTime = 120 * 1000;
                        }

                        // The format task is given the expected duration, which presumably bounds
                        // how long it waits.
                        FormatVideoSDCard format = new FormatVideoSDCard(formatTime);

                        CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
                        queue.AddTask(format);

                        AsyncOperation asyncOp = this.CreateAsyncOp();

                        // Number of times to increment progress bar by
                        int progressTimerIterations = formatTime / 100;

                        // Build progress timer
                        int progress = 0;
                        // Created stopped (Infinite due time) and started only once the queue is
                        // accepted, so a rejected queue never reports progress.
                        Timer progressTimer = new Timer(
                            (object obj) =>
                            {
                                // Progress is not capped; a format running past its estimate keeps
                                // counting above 100.
                                progress++;
                                if (progressHandler != null)
                                {
                                    if (asyncOp != null)
                                    {
                                        asyncOp.Post((object postObj) => progressHandler(progress), null);
                                    }
                                    else 
                                    {
                                        progressHandler(progress);
                                    }
                                }
                            },
                            null,
                            Timeout.Infinite,
                            progressTimerIterations);

                        // Run queue
                        try
                        {
                            CommsTaskQueueCancellationToken cancelToken = null;
                            cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                                queue,
                                new List<CommsObjectState>() { videoUnit },
                                (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                                {
                                    this.cancelTokens.Remove(cancelToken);

                                    // Disable timer if it exists
                                    progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                    progressTimer.Dispose();

                                    // If format successful clear sessions so that it doesn't report that there are old sessions should you do a 'GatherVideoSessionsAndVideoSchedules'
                                    if (result == CommsTaskResult.PASS)
                                    {
                                        // Sessions are dropped locally because the card no longer
                                        // holds them; SessionsGathered is cleared so callers
                                        // gather again.
                                        this.SessionsGathered = false;
                                        this.videoSessions.Clear();
                                    }

                                    if (handler != null)
                                    {
                                        if (asyncOp != null)
                                        {
                                            asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                                        }
                                        else 
                                        {
                                            handler(result);
                                        }
                                    }
                                });

                            // Add token to list of cancel tokens
                            this.cancelTokens.Add(cancelToken);

                            // Start progress timer when queue added
                            progressTimer.Change(0, progressTimerIterations);
                        }
                        catch (InvalidOperationException)
                        {
                            // If we couldn't execute the queue, invoke callback with a cancelled status
                            if (handler != null)
                            {
                                // The progress timer is never started on this path, but it is also
                                // not disposed.
                                handler(CommsTaskResult.CANCELED);
                            }
                        }
                    }
                    else if (handler != null)
                    {
                        // The format is not attempted if the preceding gather failed; the gather
                        // result is passed on instead.
                        handler(gatherResult);
                    }
                });
        }

        /// <summary>
        /// Deletes a Video Session from Video Unit
        /// </summary>
        /// <param name="session">The session to be removed</param>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken DeleteVideoSession(VideoSession session, Action<CommsTaskResult> handler)
        {
            if (session == null)
            {
                // Null session throws immediately; other failures to queue are reported through
                // the handler as CANCELED.
                throw new ArgumentException("session can not be null", "session");
            }

            // Create the task
            DeleteVideoSessionCommsTask delete = new DeleteVideoSessionCommsTask(session);

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(delete);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            this.SessionsGathered = false;
                            this.videoSessions.Remove(session);
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Deletes a Video Schedule from Video Unit
        /// </summary>
        /// <param name="schedule">The schedule to be removed</param>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken DeleteScheduleFromUnit(VideoSchedule schedule, Action<CommsTaskResult> handler)
        {
            if (schedule == null)
            {
                throw new ArgumentException("schedule can not be null", "schedule");
            }

            // The unit stores schedules as a whole list, so deletion writes the full list minus
            // this schedule.
            List<VideoSchedule> remainingSchedules = new List<VideoSchedule>();
            remainingSchedules.AddRange(this.videoSchedules);
            remainingSchedules.Remove(schedule);
            WriteVideoSchedulesCommsTask writeSchedule = new WriteVideoSchedulesCommsTask(remainingSchedules);

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(writeSchedule);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            // Flag cleared because the local list is edited rather than reread
                            // from the unit.
                            this.SchedulesGathered = false;
                            this.videoSchedules.Remove(schedule);
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Edits a VideoSchedule on Video Unit
        /// </summary>
        /// <param name="oldSchedule">The schedule to be edited</param>
        /// <param name="newSchedule">The schedule to replace oldSchedule</param>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken EditScheduleOnUnit(VideoSchedule oldSchedule, VideoSchedule newSchedule, Action<CommsTaskResult> handler)
        {
            if (oldSchedule == null)
            {
                throw new ArgumentException("Old schedule can not be null", "schedule");
            }

            if (newSchedule == null)
            {
                throw new ArgumentException("New schedule can not be null", "schedule");
            }

            // Create list with both old and new schedule in
            List<VideoSchedule> scheduleList = new List<VideoSchedule>();
            // Works on a copy so the local list changes only after the unit accepts the write.
            scheduleList.AddRange(this.videoSchedules);
            try
            {
                for (int i = 0; i < scheduleList.Count(); i++)
                {
                    if ((scheduleList[i]).Equals(oldSchedule))
                    {
                        // The new schedule is appended rather than put in the old position; if
                        // oldSchedule is not found the list is written unchanged.
                        scheduleList.RemoveAt(i);
                        scheduleList.Add(newSchedule);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }

            // Create the task
            WriteVideoSchedulesCommsTask updateScheduleTask = new WriteVideoSchedulesCommsTask(scheduleList);

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(updateScheduleTask);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            for (int i = 0; i < this.videoSchedules.Count(); i++)
                            {
                                // Only the first equal schedule is removed, matching the edit made
                                // to the written list.
                                if ((this.videoSchedules[i]).Equals(oldSchedule))
                                {
                                    this.videoSchedules.RemoveAt(i);
                                    break;
                                }
                            }

                            // Appended even if no old schedule matched, so the local list can gain
                            // an entry the unit was not sent.
                            this.videoSchedules.Add(newSchedule);
                            this.SchedulesGathered = false;
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        #region Gather Tasks

        /// <summary>
        /// Gathers video status
        /// </summary>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken GatherVideoStatus(Action<CommsTaskResult> handler)
        {
            // Create the tasks
            GetVideoStatusCommsTask getVideoStatus = new GetVideoStatusCommsTask();
            // The sessions task is included only for its storage capacity figures; the session
            // list it returns is not stored here.
            GetVideoSessionsCommsTask getVideoSessions = new GetVideoSessionsCommsTask();

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(getVideoStatus);
            queue.AddTask(getVideoSessions);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            // Kept so VideoStatusChanged and the background monitor can spot
                            // recording start and stop transitions.
                            this.previousVideoStatus = this.videoStatus;
                            this.videoStatus = getVideoStatus.Status;
                            this.DeviceStorageCapacityKB = getVideoSessions.DeviceStorageCapacityKB;
                            this.DeviceStorageFreeCapacityKB = getVideoSessions.DeviceStorageFreeCapacityKB;
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Gathers video sessions and video schedules
        /// </summary>
        /// <param name="handler">Optional handler invoked when task is complete</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks</returns>
        internal CommsTaskQueueCancellationToken GatherVideoSessionsAndVideoSchedules(Action<CommsTaskResult> handler)
        {
            // Required because gathering removes and creates meta data for sessions.
            if (this.metaDataStore == null)
            {
                throw new InvalidOperationException("Meta data store required");
            }

            // Create the tasks
            GetVideoSessionsCommsTask getVideoSessions = new GetVideoSessionsCommsTask();
            GetVideoSchedulesCommsTask getVideoSchedules = new GetVideoSchedulesCommsTask();

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(getVideoSessions);
            queue.AddTask(getVideoSchedules);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                        {
                            this.cancelTokens.Remove(cancelToken);

                            // Store results if task was successful
                            if (result == CommsTaskResult.PASS)
                            {
                                this.DeviceStorageCapacityKB = getVideoSessions.DeviceStorageCapacityKB;
                                this.DeviceStorageFreeCapacityKB = getVideoSessions.DeviceStorageFreeCapacityKB;

                                // Remove meta data for sessions that have been removed
                                List<VideoSession> sessionsToBeRemoved = this.videoSessions.Except(getVideoSessions.VideoSessions).ToList();
                                foreach (VideoSession session in sessionsToBeRemoved)
                                {
                                    VideoMetaData meta = this.metaDataStore.FindMetaDataForVideoSession(session);
                                    if (meta != null)
                                    {
                                        // Only meta data whose frames counter is -1 is removed from the store
                                        if (meta.FramesDownloaded == -1)
                                        {
                                            this.metaDataStore.RemoveMetaDataFromStore(meta);
                                        }
                                    }
                                }

                                // Clear sessions and schedules
                                this.videoSchedules.Clear();
                                this.videoSessions.Clear();

                                // Store video sessions
                                foreach (VideoSession v in getVideoSessions.VideoSessions)
                                {
                                    this.videoSessions.Add(v);
                                    // Ensures every session on the unit has meta data, named using
                                    // the master unit's serial number.
                                    this.metaDataStore.FindOrCreateMetaDataForVideoSession(v, this.masterUnit.FriendlySerialNumber);
                                }

                                // Store video schedules
                                foreach (VideoSchedule v in getVideoSchedules.VideoSchedules)
                                {
                                    this.videoSchedules.Add(v);
                                }

                                this.SchedulesGathered = true;
                                this.SessionsGathered = true;
                            }

                            // Invoke handler
                            if (handler != null)
                            {
                                if (asyncOp != null)
                                {
                                    asyncOp.PostOperationCompleted((object obj) => handler(result), null);
                                }
                                else
                                {
                                    handler(result);
                                }
                            }
                        });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// Cancels all comms tasks
        /// </summary>
        /// <param name="reason">Reason for cancelling</param>
        internal void CancelAllCommsTasks(string reason)
        {
            // Iterates a snapshot so a completion removing its token during this loop does not
            // break enumeration.
            foreach (CommsTaskQueueCancellationToken q in this.cancelTokens.ToList())
            {
                q.Cancel(reason);
            }

            foreach (VideoDownloadModelBase d in this.videoDownloads)
            {
                if (!d.IsStoppingOrStopped)
                {
                    // Auto-stop rather than stop, which marks downloads StoppedAuto so the
                    // background monitor may resume them later.
                    d.AutoStopDownload();
                }
            }
        }

        #region Schedule

        /// <summary>
        /// Check if a new schedule can be added to VideoSchedules,
        /// Checks against unit time and if not overlapping with any other schedule
        /// </summary>
        /// <param name="newSchedule">New schedule to check</param>
        /// <param name="currentTime">Current unit time</param>
        /// <returns>bool: Returns true if can be added and string: Returns an error brief</returns>
        internal Tuple<bool, string> ValidateNewSchedule(VideoSchedule newSchedule, uint currentTime)
        {
            return VideoModel.ValidateSchedule(this.VideoSchedules, newSchedule, currentTime);
        }

        /// <summary>
        /// Check if a new schedule can replace an existing schedule in VideoSchedules,
        /// Checks against unit time and if not overlapping with any other schedule
        /// </summary>
        /// <param name="newSchedule">New schedule to check</param>
        /// <param name="existingSchedule">Existing schedule to be replaced</param>
        /// <param name="currentTime">Current unit time</param>
        /// <returns>bool: Returns true if can be added and string: Returns an error brief</returns>
        internal Tuple<bool, string> ValidateExistingSchedule(VideoSchedule newSchedule, VideoSchedule existingSchedule, uint currentTime)
        {
            // Rejects replacing a schedule that is not in the local list; equality decides
            // membership.
            if (existingSchedule == null || !this.VideoSchedules.Contains(existingSchedule))
            {
                return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_MISSING);
            }

            // Validates against all other schedules, so the new version is not reported as
            // clashing with the one it replaces.
            return VideoModel.ValidateSchedule(this.VideoSchedules.Where(s => !s.Equals(existingSchedule)).ToList(), newSchedule, currentTime);
        }

        /// <summary>
        /// Writes a new VideoSchedule to the Video Unit and updates local data store
        /// </summary>
        /// <param name="newSchedule">new schedule to be added.</param>
        /// <param name="handler">Handler to be called when the command is complete.</param>
        /// <returns>CommsTaskQueueCancellationToken that represents the created queue of tasks.</returns>
        internal CommsTaskQueueCancellationToken WriteScheduleToUnit(VideoSchedule newSchedule, Action<CommsTaskResult> handler)
        {
            // Create list with both old and new schedule in
            List<VideoSchedule> scheduleList = new List<VideoSchedule>();
            scheduleList.AddRange(this.videoSchedules);
            // Appended without validation here; callers are expected to run ValidateNewSchedule
            // first.
            scheduleList.Add(newSchedule);

            // Create the task
            WriteVideoSchedulesCommsTask writeScedule = new WriteVideoSchedulesCommsTask(scheduleList);

            // Add tasks to queue
            CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(writeScedule);

            // Create async handler
            AsyncOperation asyncOp = this.CreateAsyncOp();

            // Execute queue
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                cancelToken = this.commsManager.ExecuteCommsTaskQueue(
                    queue,
                    new List<CommsObjectState>() { this.videoUnit },
                    (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                    {
                        this.cancelTokens.Remove(cancelToken);

                        // Store results if task was successful
                        if (result == CommsTaskResult.PASS)
                        {
                            this.SchedulesGathered = false;
                            this.videoSchedules.Add(newSchedule);
                        }

                        // Invoke handler
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                asyncOp.PostOperationCompleted((obj) => { handler(result); }, null);
                            }
                            else 
                            {
                                handler(result);
                            }
                        }
                    });
                this.cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // If we couldn't execute the queue, invoke callback with a cancelled status
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }

                return null;
            }
        }

        /// <summary>
        /// Type 1 schedules are treated as time ranges ending at EndCondition; any other type only
        /// has a start, and EndCondition is not used as a time for it.
        /// </summary>
        private static Tuple<bool, string> ValidateSchedule(IList<VideoSchedule> videoSchedules, VideoSchedule newSchedule, uint currentTime)
        {
            // New schedule can not start in the past
            if (newSchedule.StartTime < currentTime)
            {
                return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_PAST);
            }

            // Check for clash with other schedules
            foreach (VideoSchedule vs in videoSchedules)
            {
                // Existing timed schedule.
                if (vs.Type == 1)
                {
                    if (newSchedule.Type == 1)
                    {
                        // Time to Time clash
                        if (newSchedule.StartTime <= vs.StartTime && (newSchedule.EndCondition) > vs.StartTime)
                        {
                            return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP);
                        }
                    }
                    else
                    {
                        // Time to Count clash
                        if (newSchedule.StartTime <= vs.StartTime)
                        {
                            return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP_COUNTS);
                        }
                    }
                    // New start inside the existing half-open range [StartTime, EndCondition)
                    // clashes for either type.
                    if (newSchedule.StartTime >= vs.StartTime && newSchedule.StartTime < vs.EndCondition)
                    {
                        return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP);
                    }
                }
                else
                {
                    if (newSchedule.Type == 1)
                    {
                        // Time start lands inside an existing schedule
                        if (newSchedule.StartTime >= vs.StartTime || newSchedule.EndCondition > vs.StartTime)
                        {
                            return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP_COUNTS);
                        }
                    }
                    else
                    {
                        // Count to Count clash
                        return new Tuple<bool, string>(false, Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP_COUNTS);
                    }
                }
            }

            return new Tuple<bool, string>(true, string.Empty);
        }
        #endregion

        #region Background Monitoring

        /// <summary>
        /// Handles background monitoring timer tick event
        /// If when polled the unit has stopped recording and there a VideoDownload flagged as auto-stopped then restart the download
        /// </summary>
        /// <param name="sender">Object that invoked event.</param>
        /// <param name="e">Event arguments</param>
        private void BackgroundMonitoringTimer_Tick(object sender, EventArgs e)
        {
            this.GatherVideoStatus(
                (CommsTaskResult result) =>
                {
                    // Are we recording?
                    if (this.VideoStatus != null && this.PreviousVideoStatus != null)
                    {
                        if (this.VideoStatus.IsRecording != this.PreviousVideoStatus.IsRecording)
                        {
                            // We've just started recording
                            if (this.VideoStatus.IsRecording)
                            {
                                // Stop any downloads
                                foreach (VideoDownloadModelBase d in this.videoDownloads)
                                {
                                    if (d.State == VideoDownloadModelBase.DownloadState.Downloading)
                                    {
                                        // Only downloads actively transferring are paused;
                                        // StoppedAuto marks them for resumption when recording
                                        // stops.
                                        d.AutoStopDownload();
                                    }
                                }

                                // Stop live stream
                                this.LiveVideoStreamOff();
                            }
                            else
                            {
                                // We've just stopped recording
                                // Enable any downloads that were stopped by the schedule starting
                                foreach (VideoDownloadModelBase d in this.videoDownloads)
                                {
                                    if (d.State == VideoDownloadModelBase.DownloadState.StoppedAuto)
                                    {
                                        // Only downloads paused by recording are resumed; ones
                                        // stopped by the user stay stopped.
                                        d.ResumeDownload();
                                    }
                                }
                            }
                        }
                    }


                    // Invoke handler
                    if (this.BackgroundMonitoringEvent != null)
                    {
                        // Runs for every tick result, including failures and cancellations.
                        this.BackgroundMonitoringEvent(result);
                    }
                });
        }
        #endregion

        #region Live Streaming

        /// <summary>
        /// Live stream worker method
        /// </summary>
        /// <param name="sender">Object that invoked this event</param>
        /// <param name="e">The arguments of the event</param>
        private void LiveStreamWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Event that blocks until comms complete
            AutoResetEvent commsResultWait = new AutoResetEvent(false);

            // Create stream data
            StreamData data = new StreamData(false, "Video Stream", (byte)Commands.VIDEO, 16, 16, 2, 1, 1200);

            // Create comms task
            CommsTaskResult commsResult = CommsTaskResult.PASS;

            // Request frames until worker cancelled, comms fail, or comms cancelled
            while (!this.liveStreamWorker.CancellationPending)
            {
                // Create comms queue
                CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();

                WriteSingleShotStreamRequestCommsTask streamRequest = new WriteSingleShotStreamRequestCommsTask(data);
                queue.AddTask(streamRequest);

                // Execute comms queue and wait for result
                try
                {
                    this.commsManager.ExecuteCommsTaskQueue(
                        queue,
                        new List<CommsObjectState>() { this.videoUnit },
                        (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData) =>
                        {
                            // Store result
                            commsResult = result;

                            // Release execution that is waiting for comms to finish
                            commsResultWait.Set();
                        });

                    // Wait for comms result to become available
                    commsResultWait.WaitOne();

                    // Exit loop if unit failed or comms cancelled
                    if (commsResult == CommsTaskResult.FAIL || commsResult == CommsTaskResult.CANCELED)
                    {
                        // Any other result, including PASS, requests the next frame straight away.
                        break;
                    }
                }
                catch (Exception)
                {
                    // If we couldn't execute the comms queue, exit
                    break;
                }
            }

            // Determine live video status
            if (this.videoStatus != null && this.videoStatus.IsRecording)
            {
                e.Result = LiveVideoStatus.Recording;
            }
            else if (commsResult == CommsTaskResult.FAIL)
            {
                e.Result = LiveVideoStatus.Error;
            }
            else if (commsResult == CommsTaskResult.CANCELED)
            {
                e.Result = LiveVideoStatus.UserCancelled;
            }
            else
            {
                // Normal cancellation via CancelAsync with passing comms reports Ignore.
                e.Result = LiveVideoStatus.Ignore;
            }
        }

        /// <summary>
        /// Handler for when the live stream worker completes
        /// </summary>
        /// <param name="sender">Object that invoked this event</param>
        /// <param name="e">The arguments of the event</param>
        private void LiveStreamWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Handler no longer necessary as there is no need to update GUI
            this.videoUnit.CoreVbf.VideoCommands.LiveFrameEvent -= new BlackfinEventHandler<VideoSessionFrame>(this.VideoCommands_LiveFrameEvent);
            LiveVideoStatus result;
            if (e.Result != null)
            {
                result = (LiveVideoStatus)e.Result;
            }
            else
            {
                // A null result, as when DoWork threw, is reported as Error.
                result = LiveVideoStatus.Error;
            }

            // The final status is sent with a null frame.
            this.CallLiveVideoFrameHandler(result, null);
        }

        /// <summary>
        /// Handles incoming video frames
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="data">Event Arguements</param>
        private void VideoCommands_LiveFrameEvent(object sender, BlackfinEventArgs<VideoSessionFrame> data)
        {
            // Raised on the comms thread; CallLiveVideoFrameHandler posts it to the UI context.
            this.CallLiveVideoFrameHandler(LiveVideoStatus.FrameOK, data.m_Data);
        }

        /// <summary>
        /// Calls the handler
        /// </summary>
        /// <param name="status">status to send</param>
        /// <param name="frame">session frame</param>
        private void CallLiveVideoFrameHandler(LiveVideoStatus status, VideoSessionFrame frame)
        {
            if (this.LiveVideoFrameHandler != null)
            {
                // Invoke handler with the following parameters
                if (this.liveVideoAsynOp != null)
                {
                    // Uses Post rather than PostOperationCompleted so the async op stays usable
                    // for later frames.
                    this.liveVideoAsynOp.Post((object obj) => this.LiveVideoFrameHandler(status, frame), null);
                }
                else
                {
                    this.LiveVideoFrameHandler(status, frame);
                }
            }
        }
        #endregion

        #region Downloads

        /// <summary>
        /// Create a new video downloader
        /// </summary>
        /// <param name="session">Session to create a downloader for</param>
        /// <param name="downloadLocation">Download destination location</param>
        /// <param name="indexTableLocation">Index table location</param>
        /// <param name="metaDataLocation">Meta data location</param>
        /// <returns>New or existing download model if one already exists for session</returns>
        internal VideoDownloadModelBase CreateVideoDownloader(VideoSession session, string downloadLocation, string indexTableLocation, string metaDataLocation)
        {
            if (this.metaDataStore == null)
            {
                throw new InvalidOperationException("Meta data store required");
            }

            VideoDownloadModelBase download = null;
            foreach (VideoDownloadModelBase d in this.videoDownloads)
            {
                // Reference comparison; an equal but reloaded session object gets a new
                // downloader.
                if (d.VideoSession == session)
                {
                    download = d;
                    break;
                }
            }

            if (download == null)
            {
                VideoMetaData meta = this.metaDataStore.FindOrCreateMetaDataForVideoSession(session, this.masterUnit.FriendlySerialNumber);

                // Newer Gazelle firmware uses the Mark 2 download method; all other units use the
                // original model.
                if ((this.videoUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle) && (this.videoUnit.GazelleIPFirmwareVersion.Revision >= BuildVersionValidator.MinMk2DownloadMethodGazelleIPBuildVersion))
                {
                    download = new VideoDownloadModelMark2(this.videoUnit, this.commsManager, session, meta, downloadLocation, indexTableLocation, metaDataLocation, this.masterUnit.FriendlySerialNumber);
                }
                else 
                {
                    download = new VideoDownloadModel(this.videoUnit, this.commsManager, session, meta, downloadLocation, indexTableLocation, metaDataLocation, this.masterUnit.FriendlySerialNumber);
                }

                // Kept so background monitoring can pause and resume it and cleanup can stop it.
                this.videoDownloads.Add(download);
            }

            return download;
        }

        /// <summary>
        /// Create a new first frame video downloader
        /// </summary>
        /// <param name="session">Session to create a downloader for</param>
        /// <param name="jpeglocation">Jpeg download destination location</param>
        /// <param name="metaDataLocation">Meta data location</param>
        /// <returns>A new first frame download model for the session</returns>
        internal FirstVideoFrameDownloadModel CreateFirstVideoFrameDownloader(VideoSession session, string jpeglocation, string metaDataLocation)
        {
            if (this.metaDataStore == null)
            {
                throw new InvalidOperationException("Meta data store required");
            }

            VideoMetaData meta = this.metaDataStore.FindOrCreateMetaDataForVideoSession(session, this.masterUnit.FriendlySerialNumber);

            // Not added to the download list, so it is not paused by recordings or stopped by
            // Cleanup.
            return new FirstVideoFrameDownloadModel(this.videoUnit, this.commsManager, session, meta, this.masterUnit.FriendlySerialNumber, metaDataLocation, jpeglocation);
        }

        /// <summary>
        /// Clean up a video download model
        /// </summary>
        /// <param name="download">Download model to clean up</param>
        internal void CleanupDownload(VideoDownloadModelBase download)
        {
            // Removed before cleanup so monitoring and cancellation no longer touch it.
            this.videoDownloads.Remove(download);
            download.Cleanup();
        }

        /// <summary>
        /// Get the number of downloads that are currently in use (i.e. in downloading state)
        /// </summary>
        /// <returns>A count of downloads in use</returns>
        internal int GetNumberOfActiveDownloads()
        {
            int downloadingCount = 0;
            foreach (VideoDownloadModelBase d in this.videoDownloads)
            {
                // Downloads paused automatically or stopped are not counted.
                if (d.State == VideoDownloadModelBase.DownloadState.Downloading)
                {
                    downloadingCount++;
                }
            }

            return downloadingCount;
        }
        #endregion
    }
}
