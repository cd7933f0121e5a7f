using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using CommsModel;

namespace JaldeRix.Tests
{
    /// <summary>
    /// The program's user interface thread: one thread running a Dispatcher for the whole test
    /// run. Connects are started on it, so the connections' events are posted back to it, and
    /// CommsObjectState's static constructor runs on it, so the units' handlers are posted there
    /// too, as in the program.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private static readonly Dispatcher SharedDispatcher = Start();

        /// <summary>Runs the action on the dispatcher thread and waits for it.</summary>
        public void Run(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEvent(false);
            SharedDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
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

        /// <summary>The thread is shared by every test and lives as long as the run.</summary>
        public void Dispose()
        {
        }

        private static Dispatcher Start()
        {
            // Units answer through socket callbacks on the pool while tests wait; Mono adds pool
            // threads slowly, so start with enough.
            ThreadPool.SetMinThreads(64, 64);

            Dispatcher created = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                created = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(created));
                RuntimeHelpers.RunClassConstructor(typeof(CommsObjectState).TypeHandle);
                ready.Set();
                // Under Mono, Dispatcher.Run keeps one frame for the whole process; a frame of
                // its own does the same work.
                Dispatcher.PushFrame(new DispatcherFrame());
            });
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return created;
        }

        /// <summary>
        /// Posts to the Dispatcher, as WPF's DispatcherSynchronizationContext does on the
        /// program's user interface thread; Mono's WindowsBase does not implement that context.
        /// </summary>
        private sealed class DispatcherContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            internal DispatcherContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
