using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using DorlaTia.BlackfinCore;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Queues of comms tasks run by CommsManager.ExecuteCommsTaskQueue on a thread with a running
    /// Dispatcher, as the program runs them. The tasks report their result themselves, so no unit
    /// is needed.
    /// </summary>
    public class CommsTaskQueueTests
    {
        [Fact]
        public void QueueRunsEveryTaskOnEveryUnitAndPassesOnTheDispatcherThread()
        {
            var first = new ReportingTask(CommsTaskResult.PASS, null);
            var second = new ReportingTask(CommsTaskResult.PASS, null);
            var queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(first);
            queue.AddTask(second);

            Outcome outcome = Run(queue, 2);

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            Assert.Null(outcome.Errors);
            Assert.Equal(2, first.Runs);
            Assert.Equal(2, second.Runs);
            Assert.Equal(outcome.DispatcherThread, outcome.HandlerThread);
        }

        [Fact]
        public void QueueStopsAtAFailingTaskAndReportsFailWithItsError()
        {
            var before = new ReportingTask(CommsTaskResult.PASS, null);
            var failing = new ReportingTask(CommsTaskResult.FAIL, "flash write timed out");
            var after = new ReportingTask(CommsTaskResult.PASS, null);
            var queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(before);
            queue.AddTask(failing);
            queue.AddTask(after);

            Outcome outcome = Run(queue, 1);

            Assert.Equal(CommsTaskResult.FAIL, outcome.Result);
            Assert.Equal(new[] { "flash write timed out" }, Assert.Single(outcome.Errors).Value);
            Assert.Equal(1, before.Runs);
            Assert.Equal(1, failing.Runs);
            Assert.Equal(0, after.Runs);
        }

        private sealed class Outcome
        {
            internal CommsTaskResult Result;
            internal Dictionary<CommsObjectState, List<string>> Errors;
            internal Thread DispatcherThread;
            internal Thread HandlerThread;
        }

        /// <summary>
        /// A task that ends at once with a given result, as a task does when its unit replies.
        /// </summary>
        private sealed class ReportingTask : ICommsTask
        {
            private readonly CommsTaskResult result;
            private readonly string error;

            internal ReportingTask(CommsTaskResult result, string error)
            {
                this.result = result;
                this.error = error;
            }

            internal int Runs { get; private set; }

            public int TimeOut { get; set; }

            public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
            {
                this.Runs++;
                handler(this.result, new StandardCommsTaskResultPayload() { Error = this.error != null, InfoString = this.error ?? string.Empty });
            }
        }

        /// <summary>
        /// Posts to the Dispatcher, as WPF's DispatcherSynchronizationContext does on the program's UI
        /// thread; Mono's WindowsBase has a Dispatcher but does not implement that context.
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
        }

        /// <summary>
        /// Runs the queue on the given number of units from a Dispatcher thread and waits for its handler.
        /// </summary>
        private static Outcome Run(ICommsTaskQueue queue, int unitCount)
        {
            var outcome = new Outcome();
            Exception failure = null;
            var thread = new Thread(() =>
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(dispatcher));
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        var manager = new CommsManager(new BlackfinCommsConnectionPoint(new BlackfinConnectionPoint()));
                        var units = new List<CommsObjectState>();
                        for (byte id = 1; id <= unitCount; id++)
                        {
                            units.Add(new CommsObjectState(new VirtualBlackfin(id, 0, 0)));
                        }

                        outcome.DispatcherThread = Thread.CurrentThread;
                        manager.ExecuteCommsTaskQueue(queue, units, (result, errors) =>
                        {
                            outcome.Result = result;
                            outcome.Errors = errors;
                            outcome.HandlerThread = Thread.CurrentThread;
                            dispatcher.InvokeShutdown();
                        });
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        dispatcher.InvokeShutdown();
                    }
                }));
                Dispatcher.Run();
            });
            thread.Start();

            Assert.True(thread.Join(10000), "the queue did not finish");
            if (failure != null)
            {
                throw new InvalidOperationException("the queue could not start", failure);
            }

            Assert.True(outcome.HandlerThread != null, "the queue's handler was not called");

            return outcome;
        }
    }
}
