/*
 * Abstract base for a video download tied to a device session. It stores the session, metadata,
 * state and handlers, and leaves start, stop, auto-stop and cleanup to subclasses. ResumeDownload
 * restarts only from a stopped state, under downloadStateLock. CreateAsyncOp builds an
 * AsyncOperation from a thread suited to it.
 */
using System;
namespace UniversalModel
{
    internal abstract class VideoDownloadModelBase
    {
        #region Properties

        internal DorlaTia.BlackfinCore.VideoSession VideoSession
        {
            get { return this.session; }
            set { this.session = value; }
        }

        internal VideoMetaData MetaData
        {
            get { return this.metaData; }
            set { this.metaData = value; }
        }

        internal DownloadState State
        {
            get { return this.downloadState; }
            set { this.downloadState = value; }
        }

        /// <summary>
        /// True once a stop has been asked for: while it is stopping and after it has stopped.
        /// </summary>
        internal bool IsStoppingOrStopped
        {
            get { return this.State == DownloadState.Stopping || this.State == DownloadState.Stopped || this.State == DownloadState.StoppedAuto; }
        }

        internal Action<int> ProgressHandler { get; set; }
        internal Action<CommsModel.CommsTaskResult> CompletionHandler { get; set; }
        #endregion

        #region Methods

        internal abstract void Cleanup();

        internal abstract bool StartDownload();

        internal abstract void StopDownload();

        internal abstract void AutoStopDownload();

        /// <summary>
        /// Only Stopped or StoppedAuto can resume; any other state throws. StartDownload runs while
        /// the lock is held, and because a C# lock is reentrant on the same thread, a subclass can
        /// take the same lock inside it.
        /// </summary>
        internal bool ResumeDownload()
        {
            lock (this.downloadStateLock)
            {
                if ((this.State == DownloadState.Stopped) ||
                    (this.State == DownloadState.StoppedAuto))
                {
                    return this.StartDownload();
                }
                else
                {
                    throw new InvalidOperationException("Video is not stopped");
                }
            }
        }

        /// <summary>
        /// CreateOperation captures the current thread's synchronization context. On a thread with
        /// a WPF Dispatcher it runs directly. Otherwise it runs on a pool thread, and the caller
        /// waits up to 10000 ms (10 s), throwing if that work does not finish in time.
        /// </summary>
        internal System.ComponentModel.AsyncOperation CreateAsyncOp()
        {
            System.ComponentModel.AsyncOperation asyncOp = null;

            if (System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != null)
            {
                asyncOp = System.ComponentModel.AsyncOperationManager.CreateOperation(new object());
            }
            else
            {
                System.Threading.EventWaitHandle waitHandle = new System.Threading.ManualResetEvent(false);

                System.Threading.ThreadPool.QueueUserWorkItem((done) => 
                {
                    asyncOp = System.ComponentModel.AsyncOperationManager.CreateOperation(new object());
                    waitHandle.Set();
                });

                if (!waitHandle.WaitOne(10000))
                {
                    throw new Exception("Failed to create async operation for task queue...");
                }
                
            }

            return asyncOp;
        }
        #endregion

        #region fields
        internal enum DownloadState : int { Init = 0, Downloading = 1, Downloaded = 2, Stopping = 3, Stopped = 4, StoppedAuto = 5 };

        private DorlaTia.BlackfinCore.VideoSession session;
        private VideoMetaData metaData;

        #endregion

        /// <summary>
        /// ResumeDownload holds this lock while it reads State, but the State setter itself takes
        /// no lock.
        /// </summary>
        protected object downloadStateLock = new object();
        private DownloadState downloadState = DownloadState.Init;


        protected CommsModel.CommsManager commsManager;
        protected CommsModel.CommsObjectState videoUnit;
    }

}
