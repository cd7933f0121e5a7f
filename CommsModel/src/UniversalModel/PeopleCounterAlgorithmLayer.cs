/*
 * Runs validation of a people counter unit group as a state machine, and keeps it paused, resumed
 * or reset as connections and device settings change. StartValidateAlgorithmLayer resets the
 * device model and runs the first check. Each later call to ContinueValidateAlgorithmLayer runs
 * the step named by CurrentValidationState. Local checks report at once. Steps that talk to
 * devices park the state at WAITING_ON_COMMS and queue comms tasks, whose completion callbacks set
 * the next state or restore the failed one and report through ValidationStepPassed or
 * ValidationStepFailed. The state is shared with those comms callbacks under a lock, and cancel
 * tokens are kept in the base list so pending work can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace UniversalModel
{
    /// <summary>
    /// All of the People Counter specific Algorithm Layer functions and states
    /// </summary>
    internal class PeopleCounterAlgorithmLayer : AlgorithmLayerBase
    {
        /// <summary>
        /// Owns the parsed people counter settings and position checks. Resets, cancellation,
        /// shutdown and the async context are all passed on to it.
        /// </summary>
        private readonly PeopleCounterAlgorithmLayerDeviceModel peopleCounterDeviceModel;
        /// <summary>
        /// Guards currentValidationState, because comms completion callbacks and connection events
        /// can write the state from outside the caller's flow.
        /// </summary>
        private readonly Object currentValidationStateLock = new Object();
        /// <summary>
        /// The positions SetUnitPositions last wrote, written again when a failed write is retried.
        /// </summary>
        private Dictionary<CommsObjectState, List<BlackfinFlashEntry>> unitPositions;

        /// <summary>
        /// Builds the device model from the same group and comms manager, so both layers see the
        /// same units.
        /// </summary>
        internal PeopleCounterAlgorithmLayer(VirtualBlackfinGroupModel groupModel, CommsManager commsManager)
            : base(groupModel, commsManager)
        { 
            this.peopleCounterDeviceModel = new PeopleCounterAlgorithmLayerDeviceModel(groupModel, commsManager);
        }

        public PeopleCounterAlgorithmLayerDeviceModel DeviceModel
        {
            get { return this.peopleCounterDeviceModel; }
        }

        /// <summary>
        /// Every read and write goes through the lock. ResetValidation and ExternalSettingsChanged
        /// write the backing field under the same lock directly.
        /// </summary>
        public PeopleCounterAlgorithmLayer.ValidationState CurrentValidationState
        {
            get
            {
                lock (this.currentValidationStateLock)
                {
                    return currentValidationState;
                }
            }
            private set
            {
                lock (this.currentValidationStateLock)
                {
                    currentValidationState = value;
                }
            }
        }

        /// <summary>
        /// The backing field for CurrentValidationState. Touch it only inside
        /// currentValidationStateLock.
        /// </summary>
        ValidationState currentValidationState;

        /// <summary>
        /// Called with the state that just passed. StartValidateAlgorithmLayer requires it to be
        /// set, and the helpers below invoke it without a null check.
        /// </summary>
        internal Action<PeopleCounterAlgorithmLayer.ValidationState> ValidationStepPassed
        {
            get;
            set;
        }

        /// <summary>
        /// Called with the failing state, FAILED or CANCELED, and the messages to show. When the
        /// error comes from comms, the state has already been restored so the step can be retried.
        /// </summary>
        internal Action<PeopleCounterAlgorithmLayer.ValidationState, PeopleCounterAlgorithmLayer.ValidationResult, IEnumerable<String>> ValidationStepFailed
        {
            get;
            set;
        }

        /// <summary>
        /// All comms objects minus those that are not tools. For example, 5 objects of which 4 are
        /// not tools gives 1.
        /// </summary>
        internal Int32 ToolsConnected
        {
            get
            {
                return this.commsManager.CommsObjects.Count - this.commsManager.CommsObjectsMinusTools.Count;
            }
        }

        /// <summary>
        /// Cancels the base layer's tracked tasks first, then any comms the device model started
        /// itself.
        /// </summary>
        internal override void CancelAllCommsTasks(String reason)
        {
            base.CancelAllCommsTasks(reason);
            this.peopleCounterDeviceModel.CancelAllComms(reason);
        }

        /// <summary>
        /// Lists the flash IDs whose change forces revalidation: four fixed IDs, 6149 among them,
        /// which is also the master's node list entry, plus the settings each sub-model needs for
        /// this build. Duplicates across the lists are only compared again, which is harmless.
        /// </summary>
        internal List<UInt16> GetExternalChangeCheckListIDs(String buildVersion)
        {
            List<UInt16> returnValue = new List<UInt16>() { 6149, 6145, 6146, 6144 };
            returnValue.AddRange(CANIOModel.GetRequiredFlashSettings(buildVersion));
            returnValue.AddRange(CountersModel.GetRequiredFlashSettingIDs(buildVersion));
            returnValue.AddRange(CountLinesModel.GetRequiredFlashSettings(buildVersion));
            returnValue.AddRange(RelayModel.GetRequiredFlashSettingIDs(buildVersion));
            return returnValue;
        }

        #region Validation Parts

        /// <summary>
        /// Checks all five callbacks up front, so later steps can call them without null checks. It
        /// then clears the device model and runs the build version check straight away rather than
        /// waiting for a Continue call.
        /// </summary>
        internal override void StartValidateAlgorithmLayer()
        {
            if (ValidationStepPassed == null)
            {
                throw new InvalidOperationException("ValidationStepPassed can not be null");
            }
            if (ValidationStepFailed == null)
            {
                throw new InvalidOperationException("ValidationStepFailed can not be null");
            }
            if (ValidationResumed == null)
            {
                throw new InvalidOperationException("ValidationResumed can not be null");
            }
            if (ValidationReset == null)
            {
                throw new InvalidOperationException("ValidationReset can not be null");
            }
            if (ValidationPaused == null)
            {
                throw new InvalidOperationException("ValidationPaused can not be null");
            }
            peopleCounterDeviceModel.ResetDeviceModel();
            // Start the state machine here
            this.CurrentValidationState = ValidationState.CHECK_BUILD_VERSIONS;
            this.ContinueValidateAlgorithmLayer();
        }

        /// <summary>
        /// Runs one step per call. A passing step sets the next state before it reports, so the
        /// caller's next call moves forward. A failing step leaves or restores its own state, so
        /// calling again retries it. The normal order is build versions, node list, positions,
        /// video IDs, counter status, world info, device logs, diagnostics streaming, END.
        /// </summary>
        internal override void ContinueValidateAlgorithmLayer()
        {
            // Local checks can only fail with FAILED. CANCELED comes only from the comms helpers.
            ValidationResult failedResult = ValidationResult.FAILED;

            switch (this.CurrentValidationState)
            {
                case ValidationState.START:
                    // This only moves the state on. The build version check itself runs on the
                    // next call.
                    this.CurrentValidationState = ValidationState.CHECK_BUILD_VERSIONS;
                    break;
                // Comms are still running. Their callbacks decide the next state, so calling here
                // does nothing.
                case ValidationState.WAITING_ON_COMMS:
                    break;
                case ValidationState.CHECK_BUILD_VERSIONS:
                    if (AreBuildVersionsCorrect(this.groupModel))
                    {
                        this.CurrentValidationState = ValidationState.VALIDATE_NODE_LIST;
                        this.CallValidationStepPassed(ValidationState.CHECK_BUILD_VERSIONS);
                    }
                    else
                    {
                        // The state stays at CHECK_BUILD_VERSIONS, so continuing repeats the same
                        // check.
                        this.CallValidationStepFailed(ValidationState.CHECK_BUILD_VERSIONS, failedResult, new List<String> { "Build versions incorrect" });
                    }
                    break;
                case ValidationState.VALIDATE_NODE_LIST:
                    if (this.ValidateNodeList(this.groupModel))
                    {
                        this.CurrentValidationState = ValidationState.VALIDATE_POSITION;
                        this.CallValidationStepPassed(ValidationState.VALIDATE_NODE_LIST);
                    }
                    else
                    {
                        // The state stays at VALIDATE_NODE_LIST. The caller can write a fresh list
                        // with SetNodeList, or skip ahead with ForceToValidationState.
                        this.CallValidationStepFailed(ValidationState.VALIDATE_NODE_LIST, failedResult, new List<String> { "Node list does not match" });
                    }
                    break;
                case ValidationState.SAVE_NODE_LIST:
                    // Reached when SaveNodeList failed and left the state here. Continuing does
                    // not write again. It returns to the node list check, which reads the master's
                    // stored list once more.
                    this.CurrentValidationState = ValidationState.VALIDATE_NODE_LIST;
                    this.CallValidationStepPassed(ValidationState.SAVE_NODE_LIST);
                    break;
                case ValidationState.VALIDATE_POSITION:
                    PeopleCounterPositionChecks.UnitPositioningResults results = this.peopleCounterDeviceModel.ValidatePositions(this.groupModel);
                    // Any result other than ERRORS passes, even one carrying warnings. On ERRORS
                    // the state parks at CONFIGURE_POSITION, and warnings are reported together
                    // with the errors.
                    if (results.Result != PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.ERRORS)
                    {
                        this.CurrentValidationState = ValidationState.SAVE_VIDEO_IDS;
                        this.CallValidationStepPassed(ValidationState.VALIDATE_POSITION);
                    }
                    else
                    {
                        this.CurrentValidationState = ValidationState.CONFIGURE_POSITION;
                        // Clearing the stored positions means CONFIGURE_POSITION does nothing
                        // until SetUnitPositions provides new ones.
                        this.unitPositions = null;
                        List<String> errorStrings = new List<String>();
                        errorStrings.AddRange(results.ErrorStrings);
                        errorStrings.AddRange(results.WarningStrings);
                        this.CallValidationStepFailed(ValidationState.VALIDATE_POSITION, failedResult, errorStrings);
                    }
                    break;
                case ValidationState.SAVE_VIDEO_IDS:
                    //Check to see if any video units exist
                    if (this.groupModel.VideoUnits.Count > 0)
                    {
                        // Becomes true if even one unit needs its source written.
                        Boolean saveVideoSources = false;
                        //Check to see if any of the units have different video sources. All units that need saving will be saved at once.
                        foreach (var video in this.groupModel.VideoUnits)
                        {
                            // Only units of this generation are compared. Once one differs,
                            // SaveVideoIDs writes the entry to every video unit, whatever its
                            // generation.
                            if (video.UnitGen == CommsObjectState.UnitGeneration.Gen4) //Not Wifi - save sources
                            {
                                // Entry 12296 is what CreateVideoIDsData writes from the master's
                                // CanID. A unit already holding that value needs no write.
                                if (FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(video.FlashEntries, 12296)) != this.groupModel.Master.CanID)
                                {
                                    saveVideoSources = true;
                                }
                            }
                            
                        }
                        if (saveVideoSources)
                        {
                            this.CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                            this.SaveVideoIDs(this.groupModel);
                        }
                        else
                        {
                            this.CurrentValidationState = ValidationState.SET_COUNTER_STATUS;
                            this.CallValidationStepPassed(ValidationState.SAVE_VIDEO_IDS);
                        }
                    }
                    else
                    {
                        this.CurrentValidationState = ValidationState.SET_COUNTER_STATUS;
                        this.CallValidationStepPassed(ValidationState.SAVE_VIDEO_IDS);
                    }
                    break;
                case ValidationState.SET_COUNTER_STATUS:
                    // Reparses the device flash settings so the counters reflect current device
                    // data before the status entry is built from them.
                    this.peopleCounterDeviceModel.ParseFlashSettings();
                    // Set before SetCounterStatus. On its paths that need no write,
                    // SetCounterStatus moves the state straight on to GET_WORLD_INFO.
                    this.CurrentValidationState =  ValidationState.WAITING_ON_COMMS;
                    this.SetCounterStatus(this.groupModel, this.peopleCounterDeviceModel.Counters);

                    break;
                case ValidationState.GET_WORLD_INFO:
                    this.CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    this.GetWorldInfo(this.groupModel);
                    break;
                case ValidationState.RESET_DEVICE_LOGS:
                    this.CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    this.ResetDeviceLogs(this.groupModel);
                    break;
                case ValidationState.SET_DIAGNOSTICS_STREAMING:
                    this.CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    this.SetupDiagnosticsStreaming(this.groupModel);
                    break;
                case ValidationState.END:
                    // State is left at END, so each further call reports END as passed again.
                    this.CallValidationStepPassed(ValidationState.END);
                    break;
                // CONFIGURE_POSITION waits for SetUnitPositions, whose write moves to SAVE_VIDEO_IDS;
                // after a failed write, continuing writes the same positions again.
                case ValidationState.CONFIGURE_POSITION:
                    // Only non-null after SetUnitPositions, so a failed write can be retried with
                    // the same entries.
                    if (this.unitPositions != null)
                    {
                        this.CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                        this.SaveUnitPositions(this.unitPositions);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces the desiredPosition in peopleCounterDeviceModel with the provided 
        /// positions so the state machine can continue
        /// </summary>
        /// <param name="positions">Dictionary where Key is the commsObject 
        /// and Value is the new desiredPosition</param>
        internal void SetUnitPositions(Dictionary<CommsObjectState, Tuple<Int16, Int16, Int16>> positions)
        {
            // The flash entries are stored before writing, because a failed write sets the state
            // back to CONFIGURE_POSITION, and the next Continue call resends the stored entries.
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> values = null;
            values = PeopleCounterAlgorithmLayerDeviceModel.CreateUnitPositionsFlashEntries(positions);
            this.unitPositions = values;
            // Send these values to the units
            this.SaveUnitPositions(values);
        }

        //This is used to update the Node List on error.
        internal void SetNodeList()
        {
            // Built from the current group nodes, so the written list matches what
            // ValidateNodeList expects next time.
            BlackfinFlashEntry nodeListEntry = CreateMastersNodeListData(this.groupModel);
            // On success the state returns to VALIDATE_NODE_LIST. On failure it becomes
            // SAVE_NODE_LIST.
            this.SaveNodeList(this.groupModel.Master, nodeListEntry);
        }

        internal void ForceToValidationState()
        {
            // Skips the node list check by treating it as passed and going on to positions.
            CurrentValidationState = ValidationState.VALIDATE_POSITION;
            CallValidationStepPassed(ValidationState.VALIDATE_NODE_LIST);
        }

        internal BlackfinFlashEntry CreateMastersNodeListData(VirtualBlackfinGroupModel group)
        {
            // Takes the CanIDs in node order. For example, nodes with CanIDs 3 and 7 give the
            // bytes {3, 7} under ID 6149.
            List<Byte> canIDs = (new List<Byte>(group.Nodes.Select(vbf => vbf.CanID))).ToList();
            if (canIDs.Count > 0)
            {
                return FlashEntryCreation.CreateByteArrayFlashEntry(6149, canIDs.ToArray());
            }
            else
            {
                // An empty group gets one zero byte, which matches the single 0 that
                // ValidateNodeList expects when there are no nodes.
                return FlashEntryCreation.CreateByteArrayFlashEntry(6149, new Byte[1]);
            }
        }
        #endregion

        #region PassThroughFunctions

        /// <summary>
        /// Once validation has reached END, connection drops no longer pause it.
        /// </summary>
        internal override void ConnectionInterrupted()
        {
            if(CurrentValidationState != ValidationState.END)
            {
                this.PauseValidation();
            }
        }
        
        /// <summary>
        /// Only resumes. The state is kept, so the caller's next Continue call picks up where
        /// validation stopped.
        /// </summary>
        internal override void ConnectionReestablished()
        {
            if(CurrentValidationState != ValidationState.END)
            {
                this.ResumeValidation();
            }
            
        }

        internal override void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects,
            IEnumerable<CommsObjectState> removedCommsObjects)
        {
            if (CurrentValidationState != ValidationState.END)
            {
                // Stays true when every added and removed object is a tool, including when both
                // lists are empty.
                Boolean onlyToolsChanged = true;
                foreach (var newObject in newCommsObjects)
                {
                    if (newObject.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        onlyToolsChanged = false;
                        break;
                    }
                }
                foreach (var removedObject in removedCommsObjects)
                {
                    if (removedObject.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        onlyToolsChanged = false;
                        break;
                    }
                }

                // A change of tools only keeps the current state and just signals the reset. Any
                // other device change sends validation back to START.
                this.ResetValidation(onlyToolsChanged);
            }
        }

        internal override void ConnectionDisconnected()
        {
            // Only shuts down the device model. The validation state is kept.
            peopleCounterDeviceModel.Shutdown();
        }

        internal override void ExternalSettingsChanged(Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>> changedObjects)
        {
            // A null map means the settings are unknown, so the state goes back to START without
            // pausing or signalling a reset.
            if (changedObjects == null)
            {
                lock (this.currentValidationStateLock)
                {
                    currentValidationState = ValidationState.START;
                }
                return;
            }

            // Pauses while the changes are compared. Each return path either resumes or resets.
            if (CurrentValidationState != ValidationState.END)
            {
                this.PauseValidation();
            }
            
            foreach(var changedObject in changedObjects)
            {
                // Each device is checked against the IDs for its own build version. The first
                // difference ends the loop.
                if (this.DoRequiredFlashEntriesDiffer(changedObject.Value.Item1, changedObject.Value.Item2, this.GetExternalChangeCheckListIDs(changedObject.Key.BuildVersion)))
                {
                    if(CurrentValidationState != ValidationState.END)
                    {
                        // Required settings changed mid-validation, so validation starts over from
                        // START.
                        this.ResetValidation(false);
                    }
                    else
                    {
                        // Update the device model settings
                        this.peopleCounterDeviceModel.ParseFlashSettings();
                        // After END no revalidation happens. The model is refreshed and listeners
                        // are told it changed.
                        this.FireInternalModelChangedEvent();
                    }
                    return;
                }
            }
            // No required setting changed, so validation continues from its paused state.
            if (CurrentValidationState != ValidationState.END)
            {
                this.ResumeValidation();
            }
        }

        #endregion

        #region Overrides
        protected override void AsyncOpSet()
        {
            base.AsyncOpSet();
            // The device model gets the same AsyncOp, so its events are posted on the same context
            // as this layer's callbacks.
            this.peopleCounterDeviceModel.AsyncOp = AsyncOp;
        }
        #endregion

        #region Get Comms Functions

        private void SetupDiagnosticsStreaming(VirtualBlackfinGroupModel groupModel)
        {
            // Enables diagnostics table 288 on the master and counting nodes. Success moves to
            // END.
            ICommsTask setDiagnosticsTableActiveCommsTask = new SetDiagnosticsTableActiveCommsTask(new List<UInt16>() { 288 });
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> tempCommsTaskQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();

            tempCommsTaskQueue.AddTask(setDiagnosticsTableActiveCommsTask);
            // This runs last in the chain, so passing moves to END.
            this.ExecuteGetCommsTaskQueue(tempCommsTaskQueue, groupModel.MasterAndCountingNodes, ValidationState.SET_DIAGNOSTICS_STREAMING, ValidationState.END);
        }

        /// <summary>
        /// Returns true for a group with no non-tool units. Each unit passes if its main image
        /// build equals the gateway build, or if its network version meets the minimum. The first
        /// unit that passes neither fails the whole check.
        /// </summary>
        private Boolean AreBuildVersionsCorrect(VirtualBlackfinGroupModel group)
        {
            foreach (var unit in group.AllUnitsMinusTools)
            {
                UInt16 basicBuildVersion = unit.MainImage.Build;
                if ((basicBuildVersion != BuildVersionValidator.MajorSDIGatewayBuildVersion)
                    && !BuildVersionValidator.VerifyPeopleCounterNetworkUnitVersion(unit.BuildVersion, BuildVersionValidator.MinBuildVersion))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a read queue on the given units. On success it sets passState and reports
        /// currentState as passed. On failure or cancel it restores currentState, so the step can
        /// be retried. The returned token is null when the helper throws.
        /// </summary>
        private CommsTaskQueueCancellationToken ExecuteGetCommsTaskQueue(ICommsTaskQueue commsTaskQueue, IEnumerable<CommsObjectState> commsObjects, ValidationState currentState, ValidationState passState)
        {
            CommsTaskQueueCancellationToken cancelToken = null;
            try
            {
                cancelToken = ExecuteCommsTaskQueueHelper.ExecuteGetCommsTaskQueue(this.commsManager, commsTaskQueue, commsObjects,
                    () =>
                    {
                        // Each token is removed once its queue finishes, so the list only holds
                        // queues that are still pending for cancellation.
                        this.cancelTokens.Remove(cancelToken);

                        this.CurrentValidationState = passState;
                        this.CallValidationStepPassed(currentState);
                    },
                    (List<String> errorStrings) =>
                    {
                        this.cancelTokens.Remove(cancelToken);
                        this.CurrentValidationState = currentState;
                        this.CallValidationStepFailed(currentState, ValidationResult.FAILED, errorStrings);
                    },
                    (List<String> errorStrings) =>
                    {
                        this.cancelTokens.Remove(cancelToken);
                        this.CurrentValidationState = currentState;
                        this.CallValidationStepFailed(currentState, ValidationResult.CANCELED, errorStrings);
                    });
                // Added to the base cancel token list so CancelAllCommsTasks can reach this queue.
                this.cancelTokens.Add(cancelToken);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException from starting the queue is reported as CANCELED with
                // its message, and the step stays retryable.
                this.CurrentValidationState = currentState;
                this.CallValidationStepFailed(currentState, ValidationResult.CANCELED, new List<String>() { ex.Message });
            }
            return cancelToken;
        }

        private void ResetDeviceLogs(VirtualBlackfinGroupModel group)
        {
            ICommsTask resetDeviceLogCommsTask = new ResetDeviceLogsCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> tempCommsTaskQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();

            tempCommsTaskQueue.AddTask(resetDeviceLogCommsTask);
            // Clears the logs on the master and counting nodes, then moves on to diagnostics
            // streaming.
            this.ExecuteGetCommsTaskQueue(tempCommsTaskQueue, group.MasterAndCountingNodes, ValidationState.RESET_DEVICE_LOGS, ValidationState.SET_DIAGNOSTICS_STREAMING);
        }

        private void GetWorldInfo(VirtualBlackfinGroupModel group)
        {
            ICommsTask getWorldInfo = new GetWorldInfoCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> tempCommsTaskQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();

            tempCommsTaskQueue.AddTask(getWorldInfo);
            // Reads world info from the master and counting nodes. Success moves to
            // RESET_DEVICE_LOGS.
            this.ExecuteGetCommsTaskQueue(tempCommsTaskQueue, group.MasterAndCountingNodes, ValidationState.GET_WORLD_INFO, ValidationState.RESET_DEVICE_LOGS);
        }
        #endregion

        #region Set Comms Functions

        /// <summary>
        /// The write counterpart of ExecuteGetCommsTaskQueue. The helper returns a list of tokens,
        /// and every one of them is dropped from the tracked list when the writes pass, fail or are
        /// cancelled.
        /// </summary>
        private List<CommsTaskQueueCancellationToken> ExecuteSetCommsTaskQueue(Dictionary<CommsObjectState, List<BlackfinFlashEntry>> values, ValidationState currentState, ValidationState nextState)
        {
            List<CommsTaskQueueCancellationToken> cancelTokens = null;
            try
            {
                cancelTokens = ExecuteCommsTaskQueueHelper.ExecuteSetCommsTaskQueue(this.commsManager, values, 
                    () =>
                    {
                        foreach (var cancelToken in cancelTokens)
                        {
                            this.cancelTokens.Remove(cancelToken);
                        }
                        this.CurrentValidationState = nextState;
                        this.CallValidationStepPassed(currentState);
                    },
                    (List<String> errorStrings) =>
                    {
                        foreach (var cancelToken in cancelTokens)
                        {
                            this.cancelTokens.Remove(cancelToken);
                        }
                        this.CurrentValidationState = currentState;
                        this.CallValidationStepFailed(currentState, ValidationResult.FAILED, errorStrings);
                    },
                    (List<String> errorStrings) =>
                    {
                        foreach (var cancelToken in cancelTokens)
                        {
                            this.cancelTokens.Remove(cancelToken);
                        }
                        this.CurrentValidationState = currentState;
                        this.CallValidationStepFailed(currentState, ValidationResult.CANCELED, errorStrings);
                    });
                // All tokens are tracked together, and removed together by whichever callback ends
                // the writes.
                this.cancelTokens.AddRange(cancelTokens);
            }
            catch (InvalidOperationException ex)
            {
                // The state is restored so the write step can be retried, the same way as for
                // reads.
                this.CurrentValidationState = currentState;
                this.CallValidationStepFailed(currentState, ValidationResult.CANCELED, new List<String>() { ex.Message });
            }
            return cancelTokens;
        }

        private void SetCounterStatus(VirtualBlackfinGroupModel group, CountersModel counterModel)
        {
            //Only set the CounterStatus if we had a new master (i.e. created a new MacID) and the unit code is Sherlock
            if(group.Master.WasOriginallyDefault && group.Master.UnitGen == CommsObjectState.UnitGeneration.Gen4 && group.Master.BoardByte == 0x05)
            {
                // Returns null when the master's build is too old for this entry. That case counts
                // as a pass with nothing written.
                BlackfinFlashEntry counterStatus = CreateCounterStatusData(group.Master, counterModel);
                if (counterStatus != null)
                {
                    var m2Update = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
                    m2Update.Add(group.Master, new List<BlackfinFlashEntry>() { counterStatus });
                    // Writes only to the master. On success it goes to GET_WORLD_INFO; on failure
                    // it stays at SET_COUNTER_STATUS.
                    ExecuteSetCommsTaskQueue(m2Update, ValidationState.SET_COUNTER_STATUS, ValidationState.GET_WORLD_INFO);
                }
                else
                {
                    this.CurrentValidationState = ValidationState.GET_WORLD_INFO;
                    this.CallValidationStepPassed(ValidationState.SET_COUNTER_STATUS);
                }
            }
            else
            {
                // Masters that don't meet all three conditions need no status written, so the step
                // passes at once.
                this.CurrentValidationState = ValidationState.GET_WORLD_INFO;
                this.CallValidationStepPassed(ValidationState.SET_COUNTER_STATUS);
            }
        }

        //Creates the Counter Status flash entry. First unit in the model must be the Master.
        //This assumes the Counter and CountLine models have been updated prior to calling this function.
        private BlackfinFlashEntry CreateCounterStatusData(CommsObjectState master, CountersModel counterModel)
        {
            //This check may not be necessary if the Master has old counter codes. It would be ignored.
            if (BuildVersionValidator.BuildRevisionGreaterThan(master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion)
                  && master.UnitGen == CommsObjectState.UnitGeneration.Gen4 && master.BoardByte == 0x05)
            {
                // Each counter's byte is set by index. Bytes with no counter stay 0. For example,
                // counters of types not DISABLED, DISABLED and not DISABLED give {1, 0, 1, 0,
                // ...}.
                Byte[] counterStatus = new Byte[PeopleCounterAlgorithmLayerDeviceModel.MaxCountersCanIO];
                for (Int32 i = 0; i < counterModel.Counters.Count; i++)
                {
                    if(counterModel.Counters[i].CounterType == AvailableCounterTypes.DISABLED)
                    {
                        counterStatus[i] = 0;
                    }
                    else
                    {
                        counterStatus[i] = 1;
                    }
                }
                // Returns null when the build, generation or board check fails, and
                // SetCounterStatus treats null as nothing to write.
                return FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_Countlines.FKE_COUNTER_STATUS, counterStatus);
            }
            return null;
        }

        private void SaveVideoIDs(VirtualBlackfinGroupModel group)
        {
            // One entry carrying the master's CanID is shared by every video unit in the write.
            var videoSource = this.CreateVideoIDsData(group);
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> m2Update = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            foreach (var videoUnit in group.VideoUnits)
            {
                m2Update.Add(videoUnit, new List<BlackfinFlashEntry>() { videoSource });
            }
            // Success moves to SET_COUNTER_STATUS. Failure restores SAVE_VIDEO_IDS, so continuing
            // compares the sources again and rewrites them if needed.
            this.ExecuteSetCommsTaskQueue(m2Update, ValidationState.SAVE_VIDEO_IDS, ValidationState.SET_COUNTER_STATUS);

        }
        
        //All of the unit positions have been updated such that they are all valid
        //	Invalid positions have been replaced with their nearest valid positions.
        private void SaveUnitPositions(Dictionary<CommsObjectState, List<BlackfinFlashEntry>> positions)
        {
            // The state to return to on failure is CONFIGURE_POSITION, which resends the stored
            // positions. Success moves on to SAVE_VIDEO_IDS.
            this.ExecuteSetCommsTaskQueue(positions, ValidationState.CONFIGURE_POSITION, ValidationState.SAVE_VIDEO_IDS);
        }

        private void SaveNodeList(CommsObjectState master, BlackfinFlashEntry entry)
        {
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> newNodeList = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            newNodeList.Add(master, new List<BlackfinFlashEntry>() { entry });
            // Success returns to VALIDATE_NODE_LIST so the stored list is checked again. It is not
            // marked as passed straight away.
            this.ExecuteSetCommsTaskQueue(newNodeList, ValidationState.SAVE_NODE_LIST, ValidationState.VALIDATE_NODE_LIST);
        }

        #endregion 

        #region Internal Functions

        /// <summary>
        /// Compares the list of CanIDs in the group to the list stored on the unit
        /// </summary>
        /// <param name="group"></param>
        /// <returns>Boolean: True if they match, False if they do not</returns>
        private Boolean ValidateNodeList(VirtualBlackfinGroupModel group)
        {
            // Built the same way as CreateMastersNodeListData, so a list just written by
            // SetNodeList compares as equal.
            List<Byte> nodeIdList = new List<byte>();
            foreach (var unit in group.Nodes)
            {
                nodeIdList.Add(unit.CanID);
            }
            //Need this line to make sure the Node List entry remains 1 byte with a 0 value if there are no counting nodes
            if (nodeIdList.Count == 0)
            {
                nodeIdList.Add(0);
            }
            BlackfinFlashEntry nodeListEntry = FlashEntryHelpers.FindFlashEntry(group.Master.FlashEntries, 6149);
            // A master that has no 6149 entry fails the check, so the caller can write one with
            // SetNodeList.
            return nodeListEntry == null ? false : WorldValidator.VerifyNodeList(FlashEntryHelpers.getByteList(nodeListEntry), nodeIdList);
        }

        private BlackfinFlashEntry CreateVideoIDsData(VirtualBlackfinGroupModel group)
        {
            BlackfinFlashEntry flashEntry = null;
            // Returns null when there are no video units or no master. SaveVideoIDs is only
            // reached after a video unit needed a write.
            if ((group.VideoUnits != null) && (group.Master != null) && (group.VideoUnits.Count > 0))
            {
                flashEntry = FlashEntryCreation.CreateByteFlashEntry(12296, Convert.ToByte(group.Master.CanID));
            }
            return flashEntry;
        }

        private void PauseValidation()
        {
            this.CallValidationPaused();
        }

        private void ResumeValidation()
        {
            this.CallValidationResumed();
        }

        private void ResetValidation(Boolean onlyToolChange)
        {
            // A reset caused only by tools keeps the current state. Any other reset sends it back
            // to START under the lock.
            if (!onlyToolChange)
            {
                lock (this.currentValidationStateLock)
                {
                    currentValidationState = ValidationState.START;
                }
            }

            this.CallValidationReset(onlyToolChange);
        }

        /// <summary>
        /// Returns true as soon as one required ID is missing from either list or holds different
        /// data. A required ID missing from both lists also counts as a difference. An empty ID
        /// list returns false.
        /// </summary>
        private Boolean DoRequiredFlashEntriesDiffer(IEnumerable<BlackfinFlashEntry> originalEntries, IEnumerable<BlackfinFlashEntry> newEntries, IEnumerable<UInt16> requiredFlashIDs)
        {
            foreach (var flashID in requiredFlashIDs)
            {
                BlackfinFlashEntry originalEntry = FlashEntryHelpers.FindFlashEntry(originalEntries, flashID);
                BlackfinFlashEntry newEntry = FlashEntryHelpers.FindFlashEntry(newEntries, flashID);

                if (originalEntry == null || newEntry == null)
                {
                    return true;
                }

                if (!originalEntry.AreEntriesTheSame(newEntry.KeyID, newEntry.KeySize, newEntry.Data))
                {
                    return true;
                }
            }
            return false;
        }

        #region Helper Functions
        /// <summary>
        /// With AsyncOp set, the call is posted through it rather than run on the comms thread. The
        /// state is captured when the call is made.
        /// </summary>
        private void CallValidationStepPassed(PeopleCounterAlgorithmLayer.ValidationState state)
        {
            if (this.AsyncOp != null)
            {
                this.AsyncOp.Post(obj => this.ValidationStepPassed(state), null);
            }
            else
            {
                this.ValidationStepPassed(state);
            }
        }

        /// <summary>
        /// Same routing as CallValidationStepPassed. The error list is captured by reference, not
        /// copied.
        /// </summary>
        private void CallValidationStepFailed(PeopleCounterAlgorithmLayer.ValidationState state, PeopleCounterAlgorithmLayer.ValidationResult result, IEnumerable<String> errors)
        {
            if (this.AsyncOp != null)
            {
                this.AsyncOp.Post(obj => this.ValidationStepFailed(state, result, errors), null);
            }
            else
            {
                this.ValidationStepFailed(state, result, errors);
            }
        }
        #endregion
        #endregion

        #region Misc. Internal Objects
        /// <summary>
        /// Declared order is not run order. SAVE_NODE_LIST and CONFIGURE_POSITION are side states
        /// that are entered only after failures. START and WAITING_ON_COMMS are not steps
        /// themselves.
        /// </summary>
        internal enum ValidationState:int
        {
            START = 0,
            WAITING_ON_COMMS,
            CHECK_BUILD_VERSIONS,
            VALIDATE_NODE_LIST,
            SAVE_NODE_LIST,
            VALIDATE_POSITION,
            CONFIGURE_POSITION,
            SAVE_VIDEO_IDS,
            SET_COUNTER_STATUS,
            GET_WORLD_INFO,
            RESET_DEVICE_LOGS,
            SET_DIAGNOSTICS_STREAMING,
            END
        }

        /// <summary>
        /// FAILED comes from checks and failed comms. CANCELED comes from cancelled comms, or from
        /// queues that could not start.
        /// </summary>
        internal enum ValidationResult : int
        {
            PASSED = 0,
            FAILED,
            CANCELED
        }
        #endregion
    }
}
