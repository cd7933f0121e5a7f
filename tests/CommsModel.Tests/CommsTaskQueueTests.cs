/*
 * Exercises CommsManager.ExecuteCommsTaskQueue with tasks that call their handler directly, so the
 * queue's ordering, failure and timeout paths can be checked without a device. Run builds a
 * manager and a list of CommsObjectState objects on the UI thread and starts the queue. It then
 * hands the final result, the per-unit error map and the handler's thread back through
 * UiThread.Wait. ReportingTask counts how often it is run. It either reports a fixed result with
 * an optional error text, or returns without calling the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DorlaTia.BlackfinCore;
using TestSupport;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Queues of comms tasks run by CommsManager.ExecuteCommsTaskQueue on the user interface thread,
    /// as the program runs them. The tasks report their result themselves, so no unit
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

            // Two units and two tasks: the per-unit queue runs the whole task list on each unit,
            // so each task is run twice.
            Outcome outcome = Run(queue, 2);

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            Assert.Null(outcome.Errors);
            Assert.Equal(2, first.Runs);
            Assert.Equal(2, second.Runs);
            // The completion handler must be raised on the same UI thread that started the queue.
            Assert.Same(UiThread.Thread, outcome.HandlerThread);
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
            // The error map holds exactly one unit, and its list carries the failing task's
            // InfoString, because that payload has Error set.
            Assert.Equal(new[] { "flash write timed out" }, Assert.Single(outcome.Errors).Value);
            Assert.Equal(1, before.Runs);
            Assert.Equal(1, failing.Runs);
            // Once a task fails on a unit, the sequential runner stops, so the third task is never
            // run.
            Assert.Equal(0, after.Runs);
        }

        [Fact]
        public void AUnitWhoseTasksDoNotEndWithinTheQueueTimeOutFailsThePerTaskQueue()
        {
            // A TimeOut of 200 keeps the test short; the silent task never calls its handler, so
            // only a timeout can end the run.
            var answering = new ReportingTask(CommsTaskResult.PASS, null) { TimeOut = 200 };
            var silent = new ReportingTask(null, null) { TimeOut = 200 };
            var queue = new PerTaskCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(answering);
            queue.AddTask(silent);

            Outcome outcome = Run(queue, 1);

            Assert.Equal(CommsTaskResult.FAIL, outcome.Result);
            // The error text is the queue's own timeout message, not anything supplied by the
            // tasks.
            Assert.Equal(new[] { "Timed out waiting for the comms tasks to complete" }, Assert.Single(outcome.Errors).Value);
        }

        private sealed class Outcome
        {
            internal CommsTaskResult Result;
            internal Dictionary<CommsObjectState, List<string>> Errors;
            internal Thread HandlerThread;
        }

        /// <summary>
        /// A task that ends at once with a given result, as a task does when its unit replies, or
        /// with no result never ends, as with a unit that does not reply.
        /// </summary>
        private sealed class ReportingTask : ICommsTask
        {
            private readonly CommsTaskResult? result;
            private readonly string error;

            internal ReportingTask(CommsTaskResult? result, string error)
            {
                this.result = result;
                this.error = error;
            }

            internal int Runs { get; private set; }

            public int TimeOut { get; set; }

            public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
            {
                this.Runs++;
                // A null result makes the task behave like a unit that never replies: the handler
                // is not called, so the task never finishes.
                if (this.result == null)
                {
                    return;
                }
                // Error is set only when an error text was given, and InfoString falls back to an
                // empty string otherwise.
                handler(this.result.Value, new StandardCommsTaskResultPayload() { Error = this.error != null, InfoString = this.error ?? string.Empty });
            }
        }

        /// <summary>
        /// Runs the queue on the given number of units from the user interface thread and waits for its handler.
        /// </summary>
        private static Outcome Run(ICommsTaskQueue queue, int unitCount)
        {
            // The manager and units are created inside the delegate, so the queue is started from
            // the UI thread. The outcome comes back through done, with 10000 passed to Wait as its
            // limit.
            return UiThread.Wait<Outcome>(done =>
            {
                var manager = new CommsManager(new BlackfinCommsConnectionPoint(new BlackfinConnectionPoint()));
                var units = new List<CommsObjectState>();
                // Unit ids start at 1, so two units get ids 1 and 2.
                for (byte id = 1; id <= unitCount; id++)
                {
                    units.Add(new CommsObjectState(new VirtualBlackfin(id, 0, 0)));
                }
                manager.ExecuteCommsTaskQueue(queue, units, (result, errors) =>
                    done(new Outcome { Result = result, Errors = errors, HandlerThread = Thread.CurrentThread }));
            }, 10000);
        }
    }
}
