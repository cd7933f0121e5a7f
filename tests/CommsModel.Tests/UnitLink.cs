using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using TestSupport;
using Xunit;

// Under Mono every pending request's time-out wait (ThreadPool.RegisterWaitForSingleObject) holds
// a pool thread, and the socket sends wait for a free one; Mono adds pool threads about twice a
// second whatever SetMinThreads says, so test classes that talk to units in parallel starve each
// other's sends for seconds. The tests of this assembly therefore run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommsModel.Tests
{
    /// <summary>
    /// Runs CommsObjectState's static constructor on the user interface thread before any test, so
    /// the dispatcher every CommsObjectState posts its stream handlers to is that running one, as in
    /// the program.
    /// </summary>
    internal static class ProgramStart
    {
        [ModuleInitializer]
        internal static void OnUiThread()
        {
            UiThread.Run(() => RuntimeHelpers.RunClassConstructor(typeof(CommsObjectState).TypeHandle));
        }
    }

    /// <summary>
    /// The result of a comms task queue, as CommsManager hands it to its final handler.
    /// </summary>
    internal sealed class QueueOutcome
    {
        internal CommsTaskResult Result;
        internal Dictionary<CommsObjectState, List<string>> Errors;
        internal Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> Payloads;

        internal IEnumerable<string> ErrorTexts
        {
            get { return this.Errors == null ? Enumerable.Empty<string>() : this.Errors.SelectMany(e => e.Value); }
        }

        internal T Payload<T>(ICommsTask task) where T : class, ICommsTaskResultPayload
        {
            return this.Payloads.Values.Select(p => p.ContainsKey(task) ? p[task] as T : null).First(p => p != null);
        }
    }

    /// <summary>
    /// Stand-in units on one link (the first is the master), connected as the program's Connection
    /// does: a socket to 127.0.0.1 handed to BlackfinConnectionPoint.ConnectAsync on the user
    /// interface thread, then a CommsManager around a BlackfinCommsConnectionPoint. The fixture,
    /// units 1 and 2, is one for all the unit job tests (the "units" collection): a connection
    /// takes 4 s of discovery.
    /// </summary>
    public sealed class UnitLink : IDisposable
    {
        /// <summary>The time out given to tasks that are expected to meet a silent unit.</summary>
        internal const int ShortTimeOut = 300;

        private readonly BlackfinConnectionPoint point = new BlackfinConnectionPoint();

        public UnitLink()
            : this(1, 2)
        {
        }

        internal UnitLink(params byte[] addresses)
            : this(null, addresses)
        {
        }

        /// <summary>Units at the given addresses, changed by setUp (when given) before the program connects.</summary>
        internal UnitLink(Action<StandInNetwork> setUp, params byte[] addresses)
        {
            this.Network = new StandInNetwork();
            foreach (byte address in addresses)
            {
                this.Network.AddUnit(address);
            }
            if (setUp != null)
            {
                setUp(this.Network);
            }
            this.Network.Start(0);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, this.Network.Port);
            bool connected = this.Wait<bool>(done =>
            {
                var args = new BlackfinConnectionPoint.ConnectEventArgs();
                args.ConnectHandlerEvent += (pass, connectArgs) => done(pass);
                this.point.ConnectAsync(socket, args);
            }, 25000);
            Assert.True(connected, "the stand-in units were not found");
            this.Comms = this.Run(() => new CommsManager(new BlackfinCommsConnectionPoint(this.point)));
        }

        internal StandInNetwork Network { get; private set; }

        internal CommsManager Comms { get; private set; }

        /// <summary>The comms object of the unit at an address.</summary>
        internal CommsObjectState this[byte address]
        {
            get { return this.Comms.FindCommsObject(address); }
        }

        /// <summary>The stand-in unit at an address.</summary>
        internal StandInUnit Unit(byte address)
        {
            return this.Network.Unit(address);
        }

        /// <summary>Runs tasks one after another on one unit through CommsManager, and waits for the queue's handler.</summary>
        internal QueueOutcome Execute(CommsObjectState unit, params ICommsTask[] tasks)
        {
            return this.Execute(new[] { unit }, tasks);
        }

        /// <summary>Runs tasks one after another on each of the units, one unit after another.</summary>
        internal QueueOutcome Execute(IEnumerable<CommsObjectState> units, params ICommsTask[] tasks)
        {
            var queue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            foreach (ICommsTask task in tasks)
            {
                queue.AddTask(task);
            }
            return this.Execute(units, queue);
        }

        internal QueueOutcome Execute(CommsObjectState unit, ICommsTaskQueue queue)
        {
            return this.Execute(new[] { unit }, queue);
        }

        internal QueueOutcome Execute(IEnumerable<CommsObjectState> units, ICommsTaskQueue queue)
        {
            return this.Wait<QueueOutcome>(done => this.Comms.ExecuteCommsTaskQueueWithPayload(queue, units.ToList(),
                (result, errors, payloads) => done(new QueueOutcome { Result = result, Errors = errors, Payloads = payloads })));
        }

        /// <summary>Runs tasks with the unit silenced, as a unit that is off or cut off.</summary>
        internal QueueOutcome ExecuteSilenced(CommsObjectState unit, params ICommsTask[] tasks)
        {
            StandInUnit standIn = this.Unit(unit.CanID);
            standIn.Silent = true;
            try
            {
                return this.Execute(unit, tasks);
            }
            finally
            {
                standIn.Silent = false;
            }
        }

        /// <summary>Runs a function on the user interface thread and returns its result.</summary>
        internal T Run<T>(Func<T> function)
        {
            return UiThread.Run(function);
        }

        internal void Run(Action action)
        {
            UiThread.Run(action);
        }

        /// <summary>Starts a job on the user interface thread and waits for it to call back.</summary>
        internal T Wait<T>(Action<Action<T>> start, int timeout = 30000)
        {
            return UiThread.Wait(start, timeout);
        }

        /// <summary>Waits for a condition on the stand-in that a unit meets a little later.</summary>
        internal static bool Eventually(Func<bool> condition, int timeout = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            this.Run(() =>
            {
                this.Comms.Shutdown();
                this.point.Disconnect();
            });
            this.Network.Stop();
        }
    }

    /// <summary>The test classes that share one UnitLink.</summary>
    [CollectionDefinition("units")]
    public sealed class UnitsCollection : ICollectionFixture<UnitLink>
    {
    }
}
