using System;
using System.Threading;
using System.Windows.Threading;

namespace Unit.Tests
{
    /// <summary>
    /// A thread running a Dispatcher, as the program's user interface thread does: the code under
    /// test is started on it, so its callbacks are posted back to it. Mono's WindowsBase leaves
    /// DispatcherSynchronizationContext unimplemented, so the thread gets a context that posts to
    /// its Dispatcher the same way, and its Dispatcher.Run shares one frame between all threads, so
    /// each thread pushes a frame of its own.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private readonly Dispatcher dispatcher;
        private readonly DispatcherFrame frame = new DispatcherFrame();

        public UiThread()
        {
            Dispatcher created = null;
            var ready = new ManualResetEvent(false);
            this.Thread = new Thread(() =>
            {
                try
                {
                    created = Dispatcher.CurrentDispatcher;
                    SynchronizationContext.SetSynchronizationContext(new PostToDispatcher(created));
                }
                finally
                {
                    ready.Set();
                }
                Dispatcher.PushFrame(this.frame);
            });
            this.Thread.IsBackground = true;
            this.Thread.Start();
            ready.WaitOne();
            this.dispatcher = created ?? throw new InvalidOperationException("no dispatcher on the thread");
        }

        public Thread Thread { get; private set; }

        /// <summary>Runs the action on the dispatcher thread and waits for it.</summary>
        public void Run(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEvent(false);
            this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                done.Set();
            }));
            done.WaitOne();
            if (failure != null)
            {
                throw new InvalidOperationException("the action failed on the dispatcher thread", failure);
            }
        }

        public void Dispose()
        {
            this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => this.frame.Continue = false));
        }
    }

    /// <summary>
    /// Posts and sends to a Dispatcher, as WPF's DispatcherSynchronizationContext does (through the
    /// priority overloads, which Mono's WindowsBase implements).
    /// </summary>
    internal sealed class PostToDispatcher : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public PostToDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(DispatcherPriority.Normal, d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            this.dispatcher.Invoke(DispatcherPriority.Normal, d, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
