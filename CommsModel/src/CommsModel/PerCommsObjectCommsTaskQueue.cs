using System;
using System.Collections.Generic;
using System.Linq;

namespace CommsModel
{
    // Private internal comms task queue class used to define a specific behavior of how to handle
    // an execution type - for this specific class, it is a serial per comms device comms task queue
    internal class PerCommsObjectCommsTaskQueue<QueueRunner,QueueRunnerFactory> : CommsTaskQueue<QueueRunner,QueueRunnerFactory>
			where QueueRunner : CommsTaskQueueRunnerBase, new()
			where QueueRunnerFactory : CommsTaskQueueRunnerFactoryBase<QueueRunner>, new()
    {
        // Internal member variables used to execute the queues
        // Comms objects management
        private int m_idx;
        private List<CommsObjectState> m_commsObjects;

        // Queue execution control variables
        private Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>,Dictionary<CommsObjectState,Dictionary<ICommsTask,ICommsTaskResultPayload>>> m_handler;
        private CommsTaskQueueCancellationToken m_cancelToken;
        Dictionary<CommsObjectState,Dictionary<ICommsTask,ICommsTaskResultPayload>> payloads = new Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>();
        private QueueRunnerFactory runnerFactory = new QueueRunnerFactory();

        // Public interface implementation that executes the task queue on every comms object in the input list
        public override void ExecuteQueue(IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>,Dictionary<CommsObjectState,Dictionary<ICommsTask,ICommsTaskResultPayload>>> handler, CommsTaskQueueCancellationToken cancelToken)
        {
            // Arguments are checked before any state is touched, so a rejected call leaves the
            // previous run's fields as they were.
            if (commsObjects == null) { throw new ArgumentNullException("commsObjects"); }
            if (handler == null) { throw new ArgumentNullException("handler"); }
            if (cancelToken == null) { throw new ArgumentNullException("cancelToken");}
            // An empty list is rejected rather than reported as PASS, so the handler is never
            // posted for a run that did nothing.
            if (commsObjects.Count() == 0) { throw new ArgumentException("No comms objects were provided", "commsObjects"); }
            if (AsyncOp == null) { throw new InvalidOperationException("Cannot execute a comms task queue outside of the CommsManager!"); }

            // A fresh list and an index of -1 let the same queue be executed again; the first
            // ExecuteNextCommsObject pre-increments the index to 0.
            m_commsObjects = new List<CommsObjectState>();
            m_idx = -1;
            payloads = new Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>();

            m_commsObjects.AddRange(commsObjects);
            m_handler = handler;
            m_cancelToken = cancelToken;

            ExecuteNextCommsObject();
        }

        // Convienence function used internally to proceed through the serial execution queues of the comms objects
        private void ExecuteNextCommsObject()
        {
            // Cancellation is checked between devices, so a cancel that lands after one device
            // passes still stops before the next device starts.
            if (m_cancelToken.Canceled) { PostQueueCompleted(m_handler, CommsTaskResult.CANCELED, null,payloads); return; }

            // The pre-increment moves to the next device; once the index passes the last one, the
            // whole queue reports PASS with no errors.
            if (m_commsObjects.Count() <= ++m_idx) { PostQueueCompleted(m_handler, CommsTaskResult.PASS, null,payloads); return; }
            var currentCommsObject = m_commsObjects.ElementAt(m_idx);
            runnerFactory.CreateQueueRunner(m_taskQueue, currentCommsObject).ExecuteTasks(ExecuteCommsObjectCallback,m_cancelToken);
        }

        // Additional helper function used to unravel the callback behavior of the serial execution comms task queues
        private void ExecuteCommsObjectCallback(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> errors, Dictionary<ICommsTask,ICommsTaskResultPayload> taskPayloads)
        {
            // m_idx still points at the device whose runner just called back, because it only
            // advances in ExecuteNextCommsObject.
            var currentCommsObject = m_commsObjects.ElementAt(m_idx);
            payloads[currentCommsObject] = taskPayloads;
            // The first device that fails or cancels ends the run, and devices after it are never
            // executed; the payloads gathered so far are still reported.
            if (result != CommsTaskResult.PASS) { PostQueueCompleted(m_handler,result,errors,payloads); return; }
            ExecuteNextCommsObject();
        }
    }
}
