using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    /// <summary>
    /// The base of every algorithm layer: the layer made for one group of units by the network layer,
    /// through the factory that accepts the group.
    /// </summary>
    internal abstract class AlgorithmLayerBase
    {
        protected readonly VirtualBlackfinGroupModel groupModel;
        protected readonly CommsManager commsManager;

        /// <summary>
        /// The tokens of the comms task queues this layer has running.
        /// </summary>
        protected readonly List<CommsTaskQueueCancellationToken> cancelTokens;

        private AsyncOperation asyncOp;

        internal AlgorithmLayerBase(VirtualBlackfinGroupModel groupModel, CommsManager commsManager)
        {
            this.groupModel = groupModel;
            this.commsManager = commsManager;
            this.cancelTokens = new List<CommsTaskQueueCancellationToken>();
        }

        /// <summary>
        /// The group of units this layer works on.
        /// </summary>
        internal VirtualBlackfinGroupModel GroupModel
        {
            get { return this.groupModel; }
        }

        /// <summary>
        /// The operation notifications are posted through; set by the network layer.
        /// </summary>
        internal AsyncOperation AsyncOp
        {
            get
            {
                return this.asyncOp;
            }
            set
            {
                this.asyncOp = value;
                this.AsyncOpSet();
            }
        }

        /// <summary>
        /// Called when validation is paused by a lost connection.
        /// </summary>
        internal Action ValidationPaused { get; set; }

        /// <summary>
        /// Called when validation resumes after the connection is back.
        /// </summary>
        internal Action ValidationResumed { get; set; }

        /// <summary>
        /// Called when validation must restart; true when only tools changed.
        /// </summary>
        internal Action<bool> ValidationReset { get; set; }

        /// <summary>
        /// Called when the layer's model changed after validation ended.
        /// </summary>
        internal Action InternalModelChanged { get; set; }

        internal abstract void ConnectionInterrupted();

        internal abstract void ConnectionReestablished();

        internal abstract void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects);

        internal abstract void ConnectionDisconnected();

        internal abstract void ExternalSettingsChanged(Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>> changedObjects);

        internal abstract void StartValidateAlgorithmLayer();

        internal abstract void ContinueValidateAlgorithmLayer();

        /// <summary>
        /// Cancels every comms task queue this layer has running.
        /// </summary>
        internal virtual void CancelAllCommsTasks(String reason)
        {
            // A copy, as a cancelled queue's callback removes its token from the list.
            foreach (CommsTaskQueueCancellationToken cancelToken in this.cancelTokens.ToList())
            {
                cancelToken.Cancel(reason);
            }
        }

        internal void StartFlashingLEDs(CommsObjectState commsObject)
        {
            this.FlashLEDs(commsObject, true);
        }

        internal void StopFlashingLEDs(CommsObjectState commsObject)
        {
            this.FlashLEDs(commsObject, false);
        }

        /// <summary>
        /// Called after AsyncOp is set, for a layer to hand it on.
        /// </summary>
        protected virtual void AsyncOpSet()
        {
        }

        protected void CallValidationPaused()
        {
            this.Post(() => this.ValidationPaused?.Invoke());
        }

        protected void CallValidationResumed()
        {
            this.Post(() => this.ValidationResumed?.Invoke());
        }

        protected void CallValidationReset(bool onlyToolChange)
        {
            this.Post(() => this.ValidationReset?.Invoke(onlyToolChange));
        }

        protected void FireInternalModelChangedEvent()
        {
            this.Post(() => this.InternalModelChanged?.Invoke());
        }

        /// <summary>
        /// Runs a notification through AsyncOp when one is set, else on this thread.
        /// </summary>
        private void Post(Action notification)
        {
            if (this.asyncOp != null)
            {
                this.asyncOp.Post(obj => notification(), null);
            }
            else
            {
                notification();
            }
        }

        /// <summary>
        /// Fire and forget; the token is kept only so CancelAllCommsTasks can stop it.
        /// </summary>
        private void FlashLEDs(CommsObjectState commsObject, bool LEDsOn)
        {
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> setQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            setQueue.AddTask(new FlashLEDsCommsTask(LEDsOn));

            CommsTaskQueueCancellationToken cancel = null;
            cancel = this.commsManager.ExecuteCommsTaskQueue(
                setQueue,
                new List<CommsObjectState> { commsObject },
                delegate(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> errors)
                {
                    this.cancelTokens.Remove(cancel);
                });
            this.cancelTokens.Add(cancel);
        }
    }
}
