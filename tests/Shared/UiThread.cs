using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Xunit;

namespace TestSupport
{
    /// <summary>
    /// The program's user interface thread: one thread running a Dispatcher for the whole test run.
    /// The code under test is started on it, so its callbacks are posted back to it, as in the
    /// program. Mono's WindowsBase leaves DispatcherSynchronizationContext unimplemented, so the
    /// thread gets a context that posts to its Dispatcher the same way; and Mono's Dispatcher.Run
    /// shares one frame between all threads, so the thread pushes a frame of its own.
    /// </summary>
    internal static class UiThread
    {
        internal static readonly Dispatcher Dispatcher = Start();

        internal static Thread Thread
        {
            get { return Dispatcher.Thread; }
        }

        /// <summary>Runs the action on the thread and waits for it.</summary>
        internal static void Run(Action action)
        {
            Run(() => { action(); return true; });
        }

        /// <summary>Runs a function on the thread and returns its result.</summary>
        internal static T Run<T>(Func<T> function)
        {
            return Wait<T>(done => done(function()), 10000);
        }

        /// <summary>Starts a job on the thread and waits for it to call back with its result.</summary>
        internal static T Wait<T>(Action<Action<T>> start, int timeout = 30000)
        {
            var result = new TaskCompletionSource<T>();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    start(value => result.TrySetResult(value));
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
            }));
            Assert.True(result.Task.Wait(timeout), "the job did not call back");
            return result.Task.Result;
        }

        private static Dispatcher Start()
        {
            Dispatcher created = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                created = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(created));
                ready.Set();
                Dispatcher.PushFrame(new DispatcherFrame());
            });
            thread.IsBackground = true;
            thread.Name = "program UI";
            thread.Start();
            ready.WaitOne();
            return created;
        }

        /// <summary>Posts to the Dispatcher, as WPF's DispatcherSynchronizationContext does.</summary>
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

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method the runtime calls when the test assembly is loaded.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
