using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace UniversalModel
{
    /// <summary>
    ///  Network layer model object. Used by the UI layer to validate, 
    /// query and modify the settings of networks.
    /// </summary>

    sealed internal class NetworkLayerModel
    {
        /// <summary>
        /// Constructor, requires a comms manager object and independancy algorithm
        /// </summary>
        internal NetworkLayerModel(CommsManager commsManager, INetworkGroupingAlgorithm groupingAlgorithm)
        {
            this.commsManager = commsManager;
            this.groupingAlgorithm = groupingAlgorithm;

            allVirtualBlackfinGroups = new List<VirtualBlackfinGroupModel>();
            allAlgorithms = new List<AlgorithmLayerBase>();
            cancelTokens = new List<CommsTaskQueueCancellationToken>();
            readOnlyAllVirtualBlackfinGroups = new System.Collections.ObjectModel.ReadOnlyCollection<VirtualBlackfinGroupModel>(allVirtualBlackfinGroups);
            readOnlyAllAlgorithms = new System.Collections.ObjectModel.ReadOnlyCollection<AlgorithmLayerBase>(allAlgorithms);

            // These flash IDs are the ones compared after an external settings change to decide
            // whether revalidation is needed.
            externalChangeFlashIDsCheckList = new List<ushort>();
            externalChangeFlashIDsCheckList.Add((ushort)Flash_General.GENERAL_COMMS_ID);
            externalChangeFlashIDsCheckList.Add((ushort)6150);
            externalChangeFlashIDsCheckList.Add((ushort)6147);

            //Setup events for connection loss and re-establishment
            this.commsManager.ConnectionInterruptedEvent += ConnectionInterruptedEventHandler;
            this.commsManager.ConnectionReestablishedEvent += ConnectionReestablishedEventHandler;
            this.commsManager.ConnectionReestablishedWithChangesEvent += ConnectionReestablishedWithChangesEventHandler;
            this.commsManager.ExternalSettingsChangeEvent += ExternalSettingsChangeEventHandler;
        }

        /// <summary>
        /// A delegate and during events used to notify when the connections are interupted
        /// </summary>
        internal delegate void ConnectionInterrupted();
        internal event ConnectionInterrupted ConnectionInterruptedEvent;

        /// <summary>
        /// A delegate and during events used to notify when the connections are restablished
        /// 
        /// Will/should not be called if validation was required   
        /// </summary>
        internal delegate void ConnectionReestablished();
        internal event ConnectionReestablished ConnectionReestablishedEvent;

        /// <summary>
        /// A delegate and during events used to notify when the connections are restablished but with
        /// added/removed/changed modules
        /// </summary>
        /// <param name="newCommsObjects"></param>
        /// <param name="removedCommsObjects"></param>
        internal delegate void ConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newCommsObjects,
                                                                  IEnumerable<CommsObjectState> removedCommsObjects);
        internal event ConnectionReestablishedWithChanges ConnectionReestablishedWithChangesEvent;

        /// <summary>
        /// A delegate and during events used to notify when some external settings are being changed - mainly by the linecrossing tool
        /// </summary>
        /// <param name="changedObjects"></param>
        internal delegate void ExternalSettingsChangeStarting(IEnumerable<CommsObjectState> changedObjects);
        internal event ExternalSettingsChangeStarting ExternalSettingsChangeStartingEvent;

        /// <summary>
        /// A delegate and during events used to notify when the external settings change is complete
        /// </summary>
        /// <param name="changedObjects"></param>
        internal delegate void ExternalSettingsChangeComplete(IEnumerable<CommsObjectState> changedObjects);
        internal event ExternalSettingsChangeComplete ExternalSettingsChangeCompleteEvent;

        /// <summary>
        /// A lock object for use to make CurrentValidationState thread safe
        /// </summary>
        private readonly object currentValidationStateLock = new object();

        /// <summary>
        /// A lock object for use to make canceltokegen thread safe
        /// </summary>
        private readonly object cancelTokensLock = new object();

        /// <summary>
        /// A lock object for use to make the AllAlgorithms collection thread safe. /// </summary>
        private readonly object allAlgorithmsLock =  new object();

        /// <summary>
        /// All the state an UI object can be in during validation, starting, sucessful, and failed...
        /// </summary>
        internal enum ValidationState
        {
            START,
            WAITING_ON_COMMS,
            CHECK_IDS,
            SET_IDS,
            GATHER_ERROR_STATE,
            CHECK_ERROR_STATE,
            GATHER_BUILD_VERSIONS,
            CHECK_BUILD_VERSIONS,
            GATHER_PROTOCOL_VERSIONS,
            CHECK_PROTOCOL_VERSIONS,
            GATHER_FLASH_TABLE,
            CHECK_LENS_TYPE,
            CHECK_RELAY_PRESENT,
            SET_RELAY_MASTER,
            GATHER_GROUPINGS_INFO,
            CREATE_GROUPINGS,
            END
        }

        /// <summary>
        /// The results from a validation step. Passed/failed etc.
        /// </summary>
        internal enum ValidationResult
        {
            PASSED,
            PASSED_NO_RELAYS,
            FAILED,
            FAILED_CANCELED,
            FAILED_ID_CLASH,
            FAILED_ID_SET,
            FAILED_UNCONFIGURED,
            FAILED_NETWORK_GROUPINGS,
            FAILED_NETWORK_FATAL_ERROR,
            FAILED_CHECK_MIXED_NETWORK,
            FAILED_CHECK_BUILD_VERSION,
            FAILED_CHECK_LENS_TYPE,
            FAILED_CHECK_PROTOCOL_VERSION,
            FAILED_RELAY_CHECK_NO_DETECT_FLAG,
            FAILED_RELAY_CHECK_INVALID_DETECT_FLAG,
            FAILED_RELAY_CHECK_AUTO_UNITS,
            FAILED_RELAY_CHECK_TOO_MANY_MASTERS,
            FAILED_RELAY_CHECK_NO_MASTER,
        }

        /// <summary>
        /// A pass event. Called on every passed step in validation.
        /// 
        /// Please call Invoking functions
        /// ContinueValidateNetworkLayer or ForceSkipToNextValidationState or ResetValidation
        ///    *After* these event handlers return. 
        /// Could mess the state of the layer up if called by the event handler 
        /// 
        /// </summary>
        public Action<ValidationState> ValidationStepPassed { get; set; }

        /// <summary>
        /// A failed event. Called by the validation process when there is an error.
        /// 
        /// Please call Invoking functions
        /// ContinueValidateNetworkLayer or ForceSkipToNextValidationState or ResetValidation
        ///    *After* these event handlers return. 
        /// Could mess the state of the layer up if called by the event handler 
        /// 
        /// </summary>
        public Action<ValidationState, ValidationResult, IEnumerable<string>> ValidationStepFailed { get; set; }

        /// <summary>
        /// Called when everything is paused
        /// </summary>
        public Action ValidationPausedEvent { get; set; }

        /// <summary>
        ///  Called when everything has resumed
        /// </summary>
        public Action ValidationResumedEvent { get; set; }

        /// <summary>
        /// Called when the validation needs to be restarted. If the param
        /// is true then it means only a tool was changed. Other wise normals unit changes
        /// </summary>
        public Action<bool> ValidationResetEvent { get; set; }

        /// <summary>
        /// A private member variable to hold the validation state machine state.
        /// 
        /// Made threada safe via the currentValidationStateLock object
        /// </summary>
        private ValidationState currentValidationState;
        public ValidationState CurrentValidationState
        {
            get
            {
                lock(currentValidationStateLock)
                {
                    return currentValidationState;
                }
            }
            private set
            {
                lock (currentValidationStateLock)
                {
                    currentValidationState = value;
                }
            }
        }

        /// <summary>
        /// AsyncCallback instance passed from the top layer in order to make event notifications capable of
        /// doing CrossAppDomain notifications.
        /// </summary>
        internal AsyncOperation AsyncOp
        {
            get { return asyncOp; }
            set { asyncOp = value; }
        }

        /// <summary>
        /// A readonly list of all the VBF groups
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<VirtualBlackfinGroupModel> AllVirtualBlackfinGroups
        {
            get { return readOnlyAllVirtualBlackfinGroups; }
        }

        /// <summary>
        /// A readonly list of all the CountAlgorithm layer objects.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<AlgorithmLayerBase> AllAlgorithms
        {
            get { return readOnlyAllAlgorithms; }
        }

        internal int ToolsConnected
        {
            get
            {
                // Tools are the comms objects left over once the tool-free list is subtracted.
                // Example: 5 objects and 3 non-tools give 2.
                return commsManager.CommsObjects.Count - commsManager.CommsObjectsMinusTools.Count;
            }
        }

        /// <summary>
        /// Forces the validation to a stand still, allows cleaning up timers and other async callbacks
        /// </summary>
        public void ForceToCleanCompletionState()
        {
            // Writing the field under the lock means no step callback that arrives later is
            // mistaken for a step in progress.
            lock (currentValidationStateLock)
            {
                // Clean state exit point 
                currentValidationState = ValidationState.END;
            }
        }

        /// <summary>
        /// Starts the validation process
        /// </summary>
        public bool StartValidateNetworkLayer()
        {
            if (ValidationStepPassed == null)
            {
                throw new InvalidOperationException("ValidationStepPassed can not be null");
            }

            if (ValidationStepFailed == null )
            {
                throw new InvalidOperationException("ValidationStepFailed can not be null");
            }

            if (ValidationResumedEvent == null)
            {
                throw new InvalidOperationException("ValidationResumedEvent can not be null");
            }

            if (ValidationResetEvent == null)
            {
                throw new InvalidOperationException("ValidationResetEvent can not be null");
            }

            if (ValidationPausedEvent == null)
            {
                throw new InvalidOperationException("ValidationPausedEvent can not be null");
            }

            // Enter the Start state
            CurrentValidationState = ValidationState.START;

            // Clear everything we know about any existing algorithms or groups
            lock (allAlgorithmsLock)
            {
                allAlgorithms.Clear();
            }
            allVirtualBlackfinGroups.Clear();

            commsManager.UpdateCommsObjectsList();

            // Returns false with the state left at START when there are no units, or only tools.
            if (commsManager.CommsObjects.Count == 0 || commsManager.CommsObjectsMinusTools.Count == 0)
            {
                return false;
            }

            // If there are any tools, wait a little bit for comms engine to settle..
            if (commsManager.CommsObjects.Count - commsManager.CommsObjectsMinusTools.Count > 0)
            {
                Thread.Sleep(3000);
            }

            // Start us off with validation 
            CurrentValidationState = ValidationState.CHECK_IDS;

            // Runs CHECK_IDS at once. Later steps advance only through further calls to
            // ContinueValidateNetworkLayer.
            ContinueValidateNetworkLayer();

            return true;
        }

        /// <summary>
        /// Jumps over the current step without running it. The state machine skips SET_IDS and
        /// SET_RELAY_MASTER, and leaves WAITING_ON_COMMS and END unchanged.
        /// </summary>
        public void ForceSkipToNextValidationState ()
        {
            switch(CurrentValidationState)
            {
                case ValidationState.START:
                    CurrentValidationState = ValidationState.CHECK_IDS;
                    break;
                case ValidationState.CHECK_IDS:
                    CurrentValidationState = ValidationState.GATHER_ERROR_STATE;
                    break;
                case ValidationState.SET_IDS:
                    CurrentValidationState = ValidationState.GATHER_ERROR_STATE;
                    break;
                case ValidationState.GATHER_ERROR_STATE:
                    CurrentValidationState = ValidationState.CHECK_ERROR_STATE;
                    break;
                case ValidationState.CHECK_ERROR_STATE:
                    CurrentValidationState = ValidationState.GATHER_BUILD_VERSIONS;
                    break;
                case ValidationState.GATHER_BUILD_VERSIONS:
                    CurrentValidationState = ValidationState.CHECK_BUILD_VERSIONS;
                    break;
                case ValidationState.CHECK_BUILD_VERSIONS:
                    CurrentValidationState = ValidationState.GATHER_PROTOCOL_VERSIONS;
                    break;
                case ValidationState.GATHER_PROTOCOL_VERSIONS:
                    CurrentValidationState = ValidationState.CHECK_PROTOCOL_VERSIONS;
                    break;
                case ValidationState.CHECK_PROTOCOL_VERSIONS:
                    CurrentValidationState = ValidationState.GATHER_FLASH_TABLE;
                    break;
                case ValidationState.GATHER_FLASH_TABLE:
                    CurrentValidationState = ValidationState.CHECK_LENS_TYPE;
                    break;
                case ValidationState.CHECK_LENS_TYPE:
                    CurrentValidationState = ValidationState.CHECK_RELAY_PRESENT;
                    break;
                case ValidationState.CHECK_RELAY_PRESENT:
                    CurrentValidationState = ValidationState.GATHER_GROUPINGS_INFO;
                    break;
                case ValidationState.SET_RELAY_MASTER:
                    CurrentValidationState = ValidationState.GATHER_FLASH_TABLE;
                    break;
                case ValidationState.GATHER_GROUPINGS_INFO:
                    CurrentValidationState = ValidationState.CREATE_GROUPINGS;
                    break;
                case ValidationState.CREATE_GROUPINGS:
                    CurrentValidationState = ValidationState.END;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Continue the validation process
        /// </summary>
        public void ContinueValidateNetworkLayer()
        {
            ValidationResult result;
            // Each CHECK step moves the state forward only on pass. On failure it stays put, so a
            // continue reruns the same check. The exceptions are CHECK_IDS, which moves to
            // SET_IDS, and CHECK_RELAY_PRESENT, which moves to SET_RELAY_MASTER.
            switch (CurrentValidationState)
            {
                case ValidationState.START:
                    CurrentValidationState = ValidationState.CHECK_IDS;
                    break;
                // Check the comms objects
                case ValidationState.CHECK_IDS:
                    result = CheckIDs(commsManager.CommsObjectsMinusTools);
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.GATHER_ERROR_STATE;
                        CallValidationStepPassed(ValidationState.CHECK_IDS);
                    }
                    else
                    {
                        CurrentValidationState = ValidationState.SET_IDS;
                        CallValidationStepFailed(ValidationState.CHECK_IDS, result, new List<string>{ result.ToString() });
                    }
                    break;

                //Attempt to set the IDs and check again
                case ValidationState.SET_IDS:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    SetIDs(commsManager.CommsObjectsMinusTools);
                    break;

                // We passed, gather the error states from the network
                case ValidationState.GATHER_ERROR_STATE:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    GatherErrorState(commsManager.CommsObjectsMinusTools);
                    break;

                // Check the error state is okay
                case ValidationState.CHECK_ERROR_STATE:
                    result = CheckErrorState(commsManager.CommsObjectsMinusTools);
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.GATHER_BUILD_VERSIONS;
                        CallValidationStepPassed(ValidationState.CHECK_ERROR_STATE);
                    }
                    else
                    {
                        CallValidationStepFailed(ValidationState.CHECK_ERROR_STATE, result, new List<string> { result.ToString() });
                    }
                    break;

                // Gather the build versions
                case ValidationState.GATHER_BUILD_VERSIONS:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    GatherBuildVersions(commsManager.CommsObjectsMinusTools);
                    break;

                // Check the build versions
                case ValidationState.CHECK_BUILD_VERSIONS:
                    result = CheckBuildVersions(commsManager.CommsObjectsMinusTools);
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.GATHER_PROTOCOL_VERSIONS;
                        CallValidationStepPassed(ValidationState.CHECK_BUILD_VERSIONS);
                    }
                    else
                    {
                        CallValidationStepFailed(ValidationState.CHECK_BUILD_VERSIONS, result, new List<string> { result.ToString() });
                    }
                    break;

                // Gather the protocol versions
                case ValidationState.GATHER_PROTOCOL_VERSIONS:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;

                    // Don't want to query any units that don't support the op
                    List<CommsObjectState> vbfsToQuery = new List<CommsObjectState>();
                    foreach (CommsObjectState vbf in commsManager.CommsObjectsMinusTools)
                    {
                        if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        {
                            vbfsToQuery.Add(vbf);
                        }
                    }

                    if(vbfsToQuery.Count > 0)
                    {
                        GatherProtocolVersions(vbfsToQuery);
                    }
                    else
                    {
                        CurrentValidationState = ValidationState.CHECK_PROTOCOL_VERSIONS;
                        CallValidationStepPassed(ValidationState.GATHER_PROTOCOL_VERSIONS);
                    }
                    break;

                // Gather the protocol versions
                case ValidationState.CHECK_PROTOCOL_VERSIONS:
                    result = CheckProtocolVersion(commsManager.CommsObjectsMinusTools);
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.GATHER_FLASH_TABLE;
                        CallValidationStepPassed(ValidationState.CHECK_PROTOCOL_VERSIONS);
                    }
                    else
                    {
                        CallValidationStepFailed(ValidationState.CHECK_PROTOCOL_VERSIONS, result, new List<string> { result.ToString() });
                    }
                    break;

                case ValidationState.GATHER_FLASH_TABLE:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    GatherFlashTable(commsManager.CommsObjectsMinusTools);
                    break;

                // We have the flash, check we're all blackfin tools in the relay configuration
                case ValidationState.CHECK_LENS_TYPE:
                    result = CheckLensType(commsManager.CommsObjectsMinusTools);
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.CHECK_RELAY_PRESENT;
                        CallValidationStepPassed(ValidationState.CHECK_LENS_TYPE);
                    }
                    else
                    {
                        CallValidationStepFailed(ValidationState.CHECK_LENS_TYPE, result, new List<string> { result.ToString() });
                    }
                    break;

                case ValidationState.CHECK_RELAY_PRESENT:
                    result = CheckRelaysPresent(commsManager.CommsObjectsMinusTools);
                    // The false here turns off the set relay master during validation check as it
                    // can not work with the airIOC mode.
                    if (result == ValidationResult.PASSED || ValidationResult.PASSED_NO_RELAYS == result)
                    {
                        CurrentValidationState = ValidationState.GATHER_GROUPINGS_INFO;
                        CallValidationStepPassed(ValidationState.CHECK_RELAY_PRESENT);
                    }
                    else
                    {
                        CurrentValidationState = ValidationState.SET_RELAY_MASTER;
                        CallValidationStepFailed(ValidationState.CHECK_RELAY_PRESENT, result, new List<string> { result.ToString() });
                    }
                    break;

                case ValidationState.SET_RELAY_MASTER:
                    CurrentValidationState = ValidationState.GATHER_FLASH_TABLE;
                    CallValidationStepPassed(ValidationState.SET_RELAY_MASTER);
                    break;

                // Gather the IOC groupings
                case ValidationState.GATHER_GROUPINGS_INFO:
                    CurrentValidationState = ValidationState.WAITING_ON_COMMS;
                    GatherGroupingsInfo(commsManager, commsManager.CommsObjects);
                    break;

                // Create the groupings 
                case ValidationState.CREATE_GROUPINGS:
                    result = CreateGroupings();
                    if (result == ValidationResult.PASSED)
                    {
                        CurrentValidationState = ValidationState.END;
                        CallValidationStepPassed(ValidationState.CREATE_GROUPINGS);
                    }
                    else
                    {
                        CallValidationStepFailed(ValidationState.CREATE_GROUPINGS, result, new List<string> { result.ToString() });
                    }
                    break;

                // At END, each continue posts another passed event for END.
                case ValidationState.END:
                    CallValidationStepPassed(ValidationState.END);
                    break;

                // Continuing while a comms operation is outstanding does nothing. Progress comes
                // from the completion callbacks.
                case ValidationState.WAITING_ON_COMMS:
                default:
                    // Do nothing, just waiting!
                    break;
            }
        }

        /// <summary>
        /// Given a collection of comms objects to configure, set the CAN IDs if required.
        /// The comms objects need to all be online and have no CAN ID Clashes, The CAN IDs
        /// all need to be in the factory configuration or 127... Once in this state we can set 
        /// valid CAN IDs
        /// </summary>
        /// <param name="commsObjects"></param>
        public void SetIDs(IEnumerable<CommsObjectState> commsObjects)
        {
            //If there is an id clash
            if (commsObjects.GroupBy(v => v.CanID).Any(c => c.Count() > 1) ||
                //If any of the CAN IDs are in TM or Factory mode
                commsObjects.Any(vbf => vbf.CanID == 127 || vbf.CanID == 0))
            { 
                Dictionary<CommsObjectState, byte> assignedIDs = AssignUniqueID(commsObjects);
                SetIDs(assignedIDs);
            }
            else
            {
                CurrentValidationState = ValidationState.GATHER_ERROR_STATE;
                CallValidationStepPassed(ValidationState.SET_IDS);
            }
        }

        /// <summary>
        /// Sets the new master relay
        /// </summary>
        /// <param name="newMaster"></param>
        /// <param name="commsObjects"></param>
        public void SetRelayMaster (CommsObjectState newMaster, IEnumerable<CommsObjectState> commsObjects)
        {
            // Results come back through the SET_RELAY_MASTER step events. On pass the state moves
            // to GATHER_FLASH_TABLE so the new flags are read back.
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> valuesToUpdate = null;
            valuesToUpdate = CreateRelayMasterFlashSettings(newMaster, commsObjects);
            ExecuteSetCommsTaskQueue(valuesToUpdate, ValidationState.SET_RELAY_MASTER, ValidationState.GATHER_FLASH_TABLE);
        }

        /// <summary>
        /// Lets you change the relay master. Possibly while in validation. Don't think I actually use it
        /// while in validation though.
        /// </summary>
        /// <param name="newMaster"></param>
        /// <param name="commsObjects"></param>
        /// <param name="handler"></param>
        public void ChangeRelayMaster(CommsObjectState newMaster, IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, List<string>> handler)
        {
            // Runs outside the validation state machine. The state is never changed, and results
            // go only to the optional handler.
            ExecuteCommsTaskQueueHelper.ExecuteSetCommsTaskQueue (commsManager,
                                                                  CreateRelayMasterFlashSettings (newMaster, commsObjects),
                                                                  delegate {
                                                                                if(handler != null)
                                                                                {
                                                                                     handler(CommsTaskResult.PASS, null);
                                                                                }
                                                                           },
                                                                  delegate (List<String> errorStrings) {
                                                                                if(handler != null)
                                                                                {
                                                                                     handler(CommsTaskResult.FAIL, errorStrings);
                                                                                }
                                                                           },
                                                                  delegate (List<String> errorStrings) {
                                                                                if(handler != null)
                                                                                {
                                                                                    handler(CommsTaskResult.CANCELED, errorStrings);
                                                                                }
                                                                           });
        }

        /// <summary>
        /// Cancels all comms tasks created by this network layer
        /// </summary>
        internal void CancelAllCommsTasks(string reason)
        {
            lock (cancelTokensLock)
            {
                foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                {
                    if (cancelToken != null)
                    {
                        cancelToken.Cancel(reason);
                    }
                }
            }

            lock (allAlgorithmsLock)
            {
                foreach (AlgorithmLayerBase algorithmLayer in allAlgorithms)
                {
                    if (algorithmLayer != null)
                    {
                        algorithmLayer.CancelAllCommsTasks(reason);
                    }
                }
            }
        }

        internal void StartFlashingLEDs(CommsObjectState commsObject)
        {
           FlashLEDs(commsObject, true);
        }

        internal void StopFlashingLEDs(CommsObjectState commsObject)
        {
            FlashLEDs(commsObject, false);
        }

        //Should only be called soon after a comms disconnect, called by the deriving class when
        //they receive the comms disconnected message
        internal void ConnectionDisconnectedEventHandler()
        {
            //Cancel all running tasks (for both this layer and its child algorithm layers)
            CancelAllCommsTasks("Disconnected");

            //Call the Disconnected handler for each of the algorithm layers
            lock (allAlgorithmsLock)
            {
                foreach (AlgorithmLayerBase layer in AllAlgorithms)
                {
                    layer.ConnectionDisconnected();
                }
                //Then remove the algorithm layers from this network layer...
                allAlgorithms.Clear();
            }
        }

        /// <summary>
        /// These lists ar read only public, and thus not threadsafe to edit, however thing that uses them
        /// do  so in a thread safe way.
        /// </summary>
        private readonly CommsManager commsManager;
        private readonly List<VirtualBlackfinGroupModel> allVirtualBlackfinGroups;
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<VirtualBlackfinGroupModel> readOnlyAllVirtualBlackfinGroups;

        /// <summary>
        /// This list contains the valid algorithms. Used to show results, create specific UI etc.
        /// Threadsafe 
        /// </summary>
        private readonly List<AlgorithmLayerBase> allAlgorithms;

        /// <summary>
        /// Algorithm used to group the comms objects into vbf groups
        /// </summary>
        private readonly INetworkGroupingAlgorithm groupingAlgorithm;

        /// <summary>
        /// Lit of Id's o'flash we check before assuming the cancel is required
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<AlgorithmLayerBase> readOnlyAllAlgorithms;
        private readonly List<ushort> externalChangeFlashIDsCheckList;

        /// <summary>
        /// List of cancel tokens to cancel out of comms tasks
        /// </summary>
        private readonly List<CommsTaskQueueCancellationToken> cancelTokens;

        /// <summary>
        /// Used to post event notifications to the top layer
        /// </summary>
        private AsyncOperation asyncOp;

        /// <summary>
        /// Called whenever an external change is detected. May be due to the linecrossing tool, or
        /// the tool recovery window
        /// </summary>
        /// <param name="changedObjects"></param>
        /// <param name="complete"></param>

        private void ExternalSettingsChangeEventHandler(IEnumerable<CommsObjectState> changedObjects, Action complete)
        {
            if(ExternalSettingsChangeStartingEvent != null)
            {
                ExternalSettingsChangeStartingEvent(changedObjects);
            }

            // Validation is paused while an external tool rewrites settings. After END the
            // algorithm layers are told once the read completes.
            if (CurrentValidationState != ValidationState.END)
            {
                PauseValidation();
            }

            //Start by creating an object we can use to configure the comms
            ICommsTask getTask = new GetAllFlashCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getQueue.AddTask(getTask);

            // The flash is read into fresh CommsObjectState copies built from CoreVbf, so the
            // originals keep their old flash for the comparison below.
            var cosList = new List<CommsObjectState>();
            foreach(var obj in changedObjects)
            {
                cosList.Add(new CommsObjectState(obj.CoreVbf));
            }

            //Start the operation
            CommsTaskQueueCancellationToken cancelToken = null;
            cancelToken = commsManager.ExecuteCommsTaskQueue(getQueue, cosList,
                delegate (CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors)
                {
                    //On completion, remove our token from the list...
                    lock(cancelTokensLock)
                    {
                        cancelTokens.Remove(cancelToken);
                    }

                    if (commsResult == CommsTaskResult.PASS)
                    {
                        bool connectionNeedsReset = false;
                        var returnMap = MatchAndExtractCommsObjectFlash(changedObjects, cosList);

                        //Check if we... need re-deetcting
                        foreach (var pair in returnMap)
                        {
                            // Only flash IDs 1, 6150 and 6147 decide whether revalidation is
                            // needed. An entry missing on either side also counts as different.
                            if (DoRequiredFlashEntriesDiffer(pair.Value.Item1, pair.Value.Item2, externalChangeFlashIDsCheckList))
                            {
                                connectionNeedsReset = true;
                                break;
                            }
                        }

                        //Replace the flash data
                        foreach (var pair in returnMap)
                        {
                            foreach (var entry in pair.Value.Item2)
                            {
                                pair.Key.UpsertFlashEntry(entry);
                            }
                        }

                        //If validation appears to be needed
                        if(connectionNeedsReset)
                        { 
                            //Call the reset
                            ResetValidation(false);
                        }
                        else
                        {
                            //If we're finished, inform the algorithm layers
                            if(CurrentValidationState == ValidationState.END)
                            {
                                //Inform the algorithm layers
                                lock (allAlgorithmsLock)
                                {
                                    foreach (var layer in AllAlgorithms)
                                    {
                                        layer.ExternalSettingsChanged(returnMap);
                                    }
                                }
                            }
                            else
                            {
                                ResumeValidation();
                            }
                        }
                    }
                    else
                    {
                        if(CurrentValidationState != ValidationState.END)
                        {
                            ResetValidation(false);
                        }
                        else
                        {
                            //Inform the algorithm layers
                            lock(allAlgorithmsLock)
                            {
                                foreach (var layer in AllAlgorithms)
                                {
                                    layer.ExternalSettingsChanged(null);
                                }
                            }
                            ResetValidation(false);
                        }
                    }

                    //Notify that the change is complete
                    if(ExternalSettingsChangeCompleteEvent != null)
                    {
                        ExternalSettingsChangeCompleteEvent(changedObjects);
                    }

                    //And return 
                    if (complete != null)
                    {
                        complete();
                    }
                });

            // The token is added after ExecuteCommsTaskQueue returns. If the completion delegate
            // runs first, its Remove finds nothing, and this Add leaves a token in the list that
            // is never removed.
            lock(cancelTokensLock)
            {
                cancelTokens.Add(cancelToken);
            }
        }

        private void ConnectionReestablishedWithChangesEventHandler(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
            //Determine if only a tool changed
            var toolChange = true;
            // DeviceType 2 is what the code treats as a tool. If every added and removed object is
            // a tool, the reset keeps the current state rather than restarting.
            foreach(var obj in newCommsObjects)
            {
                if(obj.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    toolChange = false;
                    break;
                }
            }

            foreach (var obj in removedCommsObjects)
            {
                if (obj.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    toolChange = false;
                    break;
                }
            }

            //If validation is being performed, just reset
            if(CurrentValidationState != ValidationState.END)
            {
                ResetValidation(toolChange);
            }
            else //If we're on the last step of the validation sm
            {
                //Otherwise algorithm layers need to be informed...
                lock(allAlgorithmsLock)
                {
                    foreach(var layer in AllAlgorithms)
                    {
                        layer.ConnectionReestablishedWithChanges(newCommsObjects, removedCommsObjects);
                    }
                }
            }

            CallConnectionReestablishedWithChanges (newCommsObjects, removedCommsObjects);
        }

        /// <summary>
        /// During validation, reconnection just resumes. Once at END, each algorithm layer is told
        /// instead.
        /// </summary>
        private void ConnectionReestablishedEventHandler()
        {
            //If validation is being performed, just resume
            if (CurrentValidationState != ValidationState.END)
            {
                ResumeValidation();
            }
            else //If we're on the last step of the validation sm
            {
                //Otherwise algorithm layers need to be informed...
                lock(allAlgorithmsLock)
                { 
                    foreach (var layer in AllAlgorithms)
                    {
                        layer.ConnectionReestablished();
                    }
                }
            }
         
            CallConnectionReestablished();
        }

        /// <summary>
        /// Consumers are notified before pausing. During validation the algorithm layers are not
        /// told, only the pause event is raised.
        /// </summary>
        private void ConnectionInterruptedEventHandler()
        {
            CallConnectionInterrupted();
            if (CurrentValidationState != ValidationState.END)
            { 
                PauseValidation();
            }
            else //If we're on the last step of the validation sm
            {
                //Otherwise algorithm layers need to be informed...
                lock(allAlgorithmsLock)
                { 
                    foreach (var layer in AllAlgorithms)
                    {
                        layer.ConnectionInterrupted();
                    }
                }
            } 

        }

        private void ResetValidation(bool onlyToolChange)
        {
            //Return to the top of the state machine if a tool hasn't changed
            if (!onlyToolChange)
            {
                lock (currentValidationStateLock)
                {
                    currentValidationState = ValidationState.START;
                }
            }

            CallValidationReset(onlyToolChange);
        }

        private void PauseValidation ()
        {
            CallValidationPaused();
        }

        private void ResumeValidation()
        {
            CallValidationResumed();
        }

        /// <summary>
        /// Creates a map of the comms object comparing the command and newly read flash settings
        /// </summary>
        /// <param name="originalObjects"></param>
        /// <param name="newObjects"></param>
        /// <returns></returns>
        private Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>> MatchAndExtractCommsObjectFlash(IEnumerable<CommsObjectState> originalObjects, IEnumerable<CommsObjectState> newObjects)
                {
                    // Pairs are matched by CoreVbf reference equality. Item1 holds the old entries
                    // and Item2 the newly read ones. A duplicate original key would make Add
                    // throw.
                    var returnMap = new Dictionary<CommsObjectState, Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>>>();

            //Copy the changed settings to the original values
            foreach(var original in originalObjects)
            {
                foreach(var newValue in newObjects)
                {
                    if(original.CoreVbf == newValue.CoreVbf)
                    {
                        var orgList = new List<BlackfinFlashEntry>();
                        var newList = new List<BlackfinFlashEntry>();

                        orgList.AddRange(original.FlashEntries);
                        newList.AddRange(newValue.FlashEntries);

                        returnMap.Add(original, new Tuple<List<BlackfinFlashEntry>, List<BlackfinFlashEntry>> (orgList, newList));
                    }
                }
            }
            return returnMap;
        }

        private bool DoRequiredFlashEntriesDiffer(IEnumerable<BlackfinFlashEntry> originalEntries,
                                                  IEnumerable<BlackfinFlashEntry> newEntries,
                                                  IEnumerable<ushort> requiredFlashIDs)
        {
            foreach(var id in requiredFlashIDs)
            {
                var originalEntry = FlashEntryHelpers.FindFlashEntry(originalEntries, id);
                var newEntry = FlashEntryHelpers.FindFlashEntry(newEntries, id);
                // A required ID that is absent from either list counts as changed.
                if (originalEntry == null || newEntry == null)
                {
                    return true;
                }

                if (!originalEntry.AreEntriesTheSame(newEntry.KeyID,
                                                     newEntry.KeySize,
                                                     newEntry.Data))
                { 
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the comms queue to set the IDs in the network. This is done over multiple parallel connections.
        /// 
        /// </summary>
        /// <param name="commsObjectsIDMappings"></param>
        private void SetIDs(Dictionary<CommsObjectState, byte> commsObjectsIDMappings)
        {
            var multiCommsList = new List<MultiWaitCommsEntry>();
            foreach (KeyValuePair<CommsObjectState, byte> mapping in commsObjectsIDMappings)
            {
                CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> commsTaskQueue = null;
                // A unit flagged as originally default (CAN ID 127, flagged in CheckIDs) gets the
                // queue that also writes a default height. Every other unit gets only its new ID.
                if (mapping.Key.WasOriginallyDefault)
                {
                    commsTaskQueue = CommsTaskQueueCreation.CreateSetIDAndDefaultHeightTaskQueue(mapping.Value);
                }
                else
                {
                    commsTaskQueue = CommsTaskQueueCreation.CreateSetIDTaskQueue(mapping.Value);
                }

                //Start the operation
                var commsEntry = new MultiWaitCommsEntry();
                CommsTaskQueueCancellationToken cancelToken = null;
                // Each unit gets its own queue so the ID writes run in parallel. The completion
                // delegate removes its own token and signals the entry's wait handle. The token is
                // read inside the delegate only when it runs, after the assignment below has
                // completed.
                cancelToken = commsManager.ExecuteCommsTaskQueue(
                    commsTaskQueue, new List<CommsObjectState> { mapping.Key },
                    delegate (CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors)
                        {
                            //On completion, remove our token from the list...
                            lock(cancelTokensLock)
                            { 
                                cancelTokens.Remove(cancelToken);
                            }
                            commsEntry.CommsResult = commsResult;
                            commsEntry.Errors = errors;
                            commsEntry.WaitHandle.Set();
                        }
                    );

                lock(cancelTokensLock)
                {
                    cancelTokens.Add(cancelToken);
                }
                multiCommsList.Add(commsEntry);
            }

            //Wait for the comms operations to complete 
            ThreadPool.QueueUserWorkItem(delegate(object target)
            {
                var waitList = new List<AutoResetEvent>();
                foreach (MultiWaitCommsEntry commsEntry in multiCommsList)
                {
                    waitList.Add(commsEntry.WaitHandle); //Create an array of MRE's that we can wait on...
                }

                // Blocks until every per-unit queue has signalled, whether it passed, failed or
                // was cancelled. The handles are disposed only after this returns.
                foreach (var handle in waitList)
                {
                    handle.WaitOne(); //Wait for all threads to finish
                }

                foreach (var entry in waitList)
                {
                    ((System.IDisposable)entry).Dispose();
                }

                // Process the results...
                var errorsList = new List<string>();
                var commsCancelList = new List<string>();
                foreach (MultiWaitCommsEntry commsEntry in multiCommsList)
                {
                    if (commsEntry.CommsResult == CommsTaskResult.FAIL)
                    {
                        foreach (KeyValuePair<CommsObjectState, List<string>> map in commsEntry.Errors)
                        {
                            errorsList.AddRange(map.Value);
                        }
                    }
                    else if (commsEntry.CommsResult == CommsTaskResult.CANCELED)
                    {
                        foreach (KeyValuePair<CommsObjectState, List<string>> map in commsEntry.Errors)
                        {
                            commsCancelList.AddRange(map.Value);
                        }
                    }
                }

                // A cancellation on any unit takes precedence over failures on others and is
                // reported as FAILED_CANCELED. Failures are reported only when nothing was
                // cancelled. The state is left at WAITING_ON_COMMS in both failure cases.
                if (commsCancelList.Count > 0)
                {
                    CallValidationStepFailed(ValidationState.SET_IDS, ValidationResult.FAILED_CANCELED, commsCancelList);
                }
                else if (errorsList.Count > 0)
                {
                    CallValidationStepFailed(ValidationState.SET_IDS, ValidationResult.FAILED_ID_SET, errorsList);
                }
                else
                {
                    // Back to start of the gather comms objects
                    CurrentValidationState = ValidationState.GATHER_ERROR_STATE;
                    CallValidationStepPassed(ValidationState.SET_IDS);
                }
            });
        }

        /// <summary>
        /// Right I have alot of CAN IDs to try an assign, 
        /// and then set them. No Easy time of it. I want to minimise the number
        /// of CAN ID changes to minimise comms™. So firstly I want to create a list of 
        /// free IDs between 1 and 120 (for 120 tools). Next I want to discard
        /// the comms units that are perfectly fine. Anydevice that has an id of 127 
        /// is free, A device that doesn't find any duplicates is also free. Once I 
        /// have the comms objects that need reassinging i need to do so, i can so
        /// by just grabbing then next free id on the *any* comms object with the 
        /// same ID... Once done I return the mapping...
        /// </summary>
        private Dictionary<CommsObjectState, byte> AssignUniqueID(IEnumerable<CommsObjectState> commsObjects)
        {
            // Maps every non-tool unit to the CAN ID it should end up with. Units whose current ID
            // is kept are included too, and SetIDs(Dictionary) writes every entry it is given.
            Dictionary<CommsObjectState, byte> commsObjectsIDMappings = new Dictionary<CommsObjectState, byte>();

            //Create a list of all possible IDs
            var freeIDs = new List<byte>();
            // The candidate pool is IDs 1 to 120. A byte loop bound of 121 keeps i from wrapping.
            // Any ID below 121 that a unit already holds, tool or not, is removed from the pool.
            for (byte i = 1; i < 121; ++i)
            {
                freeIDs.Add(i);
            }

            foreach (var cs in commsObjects)
            {
                //Remove any already in use...
                if (cs.CanID < 121)
                    freeIDs.Remove(cs.CanID);

                //If this is not a tool
                if (cs.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    // Non-tool units holding an ID from 121 to 126, or above 127, are never added
                    // to the mapping, so SetIDs(Dictionary) sends them nothing.
                    if (cs.CanID < 121 || cs.CanID == 127)
                        commsObjectsIDMappings.Add(cs, cs.CanID); //Keep the device's id...
                }
            }

            // Walks a snapshot of the keys because values are reassigned inside the loop. A unit
            // at 127 or 0 always takes the lowest remaining free ID. In a clash, only the unit
            // processed first moves. Example: units A and B both at 5, with IDs 1 to 4 free. A is
            // seen first, clashes with B and takes 1. When B is reached it no longer clashes, so
            // it keeps 5.
            foreach (var cs in commsObjectsIDMappings.Keys.ToList())
            {
                //If a device has an id of 127, it's a free ID...
                if (commsObjectsIDMappings[cs] == 127 || commsObjectsIDMappings[cs] == 0)
                {
                    // Each reassignment takes the lowest remaining free ID and removes it, so no
                    // two units are given the same new ID.
                    commsObjectsIDMappings[cs] = freeIDs.First();
                    freeIDs.Remove(freeIDs.First());
                }
                else
                {
                    foreach (var other in commsObjectsIDMappings.Keys.ToList())
                    {
                        if (other != cs && commsObjectsIDMappings[cs] == commsObjectsIDMappings[other]) //If there is an explict id clash...
                        {
                            commsObjectsIDMappings[cs] = freeIDs.First();
                            freeIDs.Remove(freeIDs.First());
                        }
                    }
                }
            }

            return commsObjectsIDMappings;
        }

        /// <summary>
        /// Create a master detection settings conft or updates the existing ones. Aiming to configure detection 
        /// </summary>
        /// <param name="newMaster"></param>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        private Dictionary<CommsObjectState, List<BlackfinFlashEntry>> CreateRelayMasterFlashSettings(CommsObjectState newMaster, IEnumerable<CommsObjectState> commsObjects)
        {
            // Works on a copy so the caller's collection is untouched. The new master is added if
            // missing so it is counted in the master tally, then removed so the loops below treat
            // only the other units as slaves.
            var commsObjectFlashList = new List<CommsObjectState>();
            commsObjectFlashList.AddRange(commsObjects);

            if (!commsObjectFlashList.Contains(newMaster))
            {
                commsObjectFlashList.Add(newMaster);
            }

            //Count all the masters (things who's detect flag is 1)
            int numberOfMasters = 0;
            // Masters are units whose DetectFlag is 1. The count decides the strategy: exactly one
            // means swap (or keep), more than one means force a single master, and none means
            // every unit is reset to defaults.
            foreach (var cos in commsObjectFlashList)
            {
                if (cos.DetectFlag == 1)
                {
                    numberOfMasters++;
                }
            }

            //You are not te mater I'm looo-kiiing for, take care...
            commsObjectFlashList.Remove(newMaster);

            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> returnValues = null;

            //This requires swapping of master units
            if (numberOfMasters == 1)
            {
                //Find the current master unit
                CommsObjectState oldMasterUnit = commsObjectFlashList.FirstOrDefault(cos => cos.DetectFlag == 1);

                //Catch if there is no location configured
                if (oldMasterUnit == null)
                {
                    // With exactly one master counted, a null here means the only master was the
                    // new master itself. Falling back to newMaster avoids the swap and returns an
                    // empty set of changes for it.
                    oldMasterUnit = newMaster;
                }

                commsObjectFlashList.Remove(oldMasterUnit);

                //If they're not the same then we need to swap them
                if (oldMasterUnit != newMaster)
                {
                    // The swap helper receives the list with both the old and new master already
                    // removed, so the slave loop below never overwrites the swap entries for those
                    // two units.
                    returnValues = RelayMasterSwapHelper.SwapMasters(newMaster, oldMasterUnit, commsObjectFlashList);
                }
                else
                {
                    returnValues = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
                }

                // Make sure everything is still set as a slave
                foreach (CommsObjectState cos in commsObjectFlashList)
                {
                    // Each slave gets default values for flash ID 6149 and for the IDs that the
                    // CAN IO, counters, count lines and relay models require for its build
                    // version. It also gets 2 written under flash ID 6150. For the new master the
                    // code writes 1 under 6150 instead.
                    var reqFlashList = new List<ushort>();
                    reqFlashList.Add((ushort)6149);
                    reqFlashList.AddRange(CANIOModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(CountersModel.GetRequiredFlashSettingIDs(cos.BuildVersion));
                    reqFlashList.AddRange(CountLinesModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(RelayModel.GetRequiredFlashSettingIDs(cos.BuildVersion));

                    var updateFlash = new List<BlackfinFlashEntry>();
                    updateFlash.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 2));
                    updateFlash.AddRange(FlashEntryCreation.CreateDefaultEntries(reqFlashList));

                    returnValues.Add(cos, updateFlash);
                }
            }
            else if (numberOfMasters > 1)
            {
                // Detect type isn't correct
                List<BlackfinFlashEntry> newMasterFlash = new List<BlackfinFlashEntry>();
                returnValues = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();

                // When several units claim to be master, the chosen one is reset to defaults only
                // if it was not already a master. Either way, 1 is written under 6150 for it.
                if (newMaster.DetectFlag != 1)
                {
                    var reqFlashList = new List<ushort>();
                    reqFlashList.Add((ushort)6149);
                    reqFlashList.AddRange(CANIOModel.GetRequiredFlashSettings(newMaster.BuildVersion));
                    reqFlashList.AddRange(CountersModel.GetRequiredFlashSettingIDs(newMaster.BuildVersion));
                    reqFlashList.AddRange(CountLinesModel.GetRequiredFlashSettings(newMaster.BuildVersion));
                    reqFlashList.AddRange(RelayModel.GetRequiredFlashSettingIDs(newMaster.BuildVersion));
                    newMasterFlash.AddRange(FlashEntryCreation.CreateDefaultEntries(reqFlashList));
                }

                // This list belongs to the new master. Every other unit below
                // gets the value 2 under 6150.
                newMasterFlash.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 1));
                returnValues.Add(newMaster, newMasterFlash);

                foreach (CommsObjectState cos in commsObjectFlashList)
                {
                    var reqFlashList = new List<ushort>();
                    var updateFlash = new List<BlackfinFlashEntry>();

                    reqFlashList.Add((ushort)6149);
                    reqFlashList.AddRange(CANIOModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(CountersModel.GetRequiredFlashSettingIDs(cos.BuildVersion));
                    reqFlashList.AddRange(CountLinesModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(RelayModel.GetRequiredFlashSettingIDs(cos.BuildVersion));
                    updateFlash.AddRange(FlashEntryCreation.CreateDefaultEntries(reqFlashList));

                    updateFlash.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 2));
                    returnValues.Add(cos, updateFlash);
                }
            }
            else
            {
                //This means no Master/Slave units results in all cameras are set in the default mode which is master train entry
                List<BlackfinFlashEntry> newMasterFlash = new List<BlackfinFlashEntry>();
                returnValues = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();

                var reqFlashList = new List<ushort>();
                reqFlashList.Add((ushort)6149);
                reqFlashList.AddRange(CANIOModel.GetRequiredFlashSettings(newMaster.BuildVersion));
                reqFlashList.AddRange(CountersModel.GetRequiredFlashSettingIDs(newMaster.BuildVersion));
                reqFlashList.AddRange(CountLinesModel.GetRequiredFlashSettings(newMaster.BuildVersion));
                reqFlashList.AddRange(RelayModel.GetRequiredFlashSettingIDs(newMaster.BuildVersion));

                newMasterFlash.AddRange(FlashEntryCreation.CreateDefaultEntries(reqFlashList));
                newMasterFlash.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 1));
                returnValues.Add(newMaster, newMasterFlash);

                foreach (CommsObjectState cos in commsObjectFlashList)
                {
                    var updateFlash = new List<BlackfinFlashEntry>();

                    reqFlashList = new List<ushort>();
                    reqFlashList.Add((ushort)6149);
                    reqFlashList.AddRange(CANIOModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(CountersModel.GetRequiredFlashSettingIDs(cos.BuildVersion));
                    reqFlashList.AddRange(CountLinesModel.GetRequiredFlashSettings(cos.BuildVersion));
                    reqFlashList.AddRange(RelayModel.GetRequiredFlashSettingIDs(cos.BuildVersion));
                    updateFlash.AddRange(FlashEntryCreation.CreateDefaultEntries(reqFlashList));

                    updateFlash.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 2));
                    returnValues.Add(cos, updateFlash);
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Verify that if any of the comms objects have relays, the detect flags
        /// describe exactly one master and the rest slaves
        /// </summary>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        private ValidationResult CheckRelaysPresent(IEnumerable<CommsObjectState> commsObjects)
        {
            // Skip over check if it was an older version of gazelle ok unit as well previous to CANIO support.
            ValidationResult returnValue = ValidationResult.PASSED_NO_RELAYS;

            // A single Gazelle unit anywhere skips the whole relay check and returns
            // PASSED_NO_RELAYS.
            if (commsObjects.Count(obj => obj.UnitGen == CommsObjectState.UnitGeneration.Gazelle) != 0)
            {
                return returnValue;
            }
            
            //Check to see if we have any tolls...
            foreach (CommsObjectState cos in commsObjects)
            {
                // Only a unit with BoardByte 4 switches the master/slave checks on. Without one
                // the result stays PASSED_NO_RELAYS.
                if (cos.BoardByte == 4)
                {
                    returnValue = ValidationResult.PASSED;
                }
            }

            if (returnValue == ValidationResult.PASSED)
            {
                int numInDB0 = 0;
                int numInDB1 = 0;

                // If there are old 'GP' build versions these don't have detect flags and interfere.
                var nonCanIOUnits = new List<CommsObjectState>();
                foreach (CommsObjectState comms in commsObjects)
                {
                    // Units whose main image build is 49 are left out of the detect flag tally.
                    if (comms.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion)
                    {
                        nonCanIOUnits.Add(comms);
                    }
                }

                //Check the integrity of the detect flags b4 we get to far ahead of ourselves
                foreach (CommsObjectState cos in nonCanIOUnits)
                {
                    // DetectFlag is nullable. A missing flag fails the step before the byte cast
                    // below, which would otherwise throw.
                    if (cos.DetectFlag == null)
                    {
                        return ValidationResult.FAILED_RELAY_CHECK_NO_DETECT_FLAG;
                    }

                    byte detectFlag = (byte)cos.DetectFlag;
                    switch (detectFlag)
                    {
                        case 0:
                            numInDB0++;
                            break;

                        case 1:
                            numInDB1++;
                            break;

                        case 2:
                            break;

                        default:
                            return ValidationResult.FAILED_RELAY_CHECK_INVALID_DETECT_FLAG;
                    }
                }

                // Accepted detect flags are 0, 1 and 2, and the order of the checks matters. Any
                // unit at 0 fails first. After that the network must have exactly one unit at 1.
                // Example: flags {1,2,2} pass, {1,1,2} give TOO_MANY_MASTERS, and {2,2} give
                // NO_MASTER.
                if (numInDB0 != 0)
                {
                    return ValidationResult.FAILED_RELAY_CHECK_AUTO_UNITS;
                }

                if (numInDB1 > 1)
                {
                    return ValidationResult.FAILED_RELAY_CHECK_TOO_MANY_MASTERS;
                }
                else if (numInDB1 == 0)
                {
                    return ValidationResult.FAILED_RELAY_CHECK_NO_MASTER;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Checks that no comms object is unconfigured and that there are no CAN ID clashes.
        /// </summary>
        /// <param name="commsObjects"></param>
        private ValidationResult CheckIDs(IEnumerable<CommsObjectState> commsObjects)
        {
            // First flag all those that are unconfigured as WasOriginallyDefault
            foreach (CommsObjectState cos in commsObjects)
            {
                if (cos.CanID == 127)
                {
                    cos.WasOriginallyDefault = true;
                }
            }

            //If there is still an unconfigured CAN ID
            if (commsObjects.Any(vbf => vbf.CanID == 127))
            {
                return ValidationResult.FAILED_UNCONFIGURED;
            }

            //If there is an ID clash
            if (commsObjects.GroupBy(v => v.CanID).Any(c => c.Count() > 1))
            {
                return ValidationResult.FAILED_ID_CLASH;
            }
            
            return ValidationResult.PASSED;
        } //Check canIDs

        private void GatherErrorState(IEnumerable<CommsObjectState> commsObjects)
        {
            ICommsTask getTask = new GetErrorStateCommsTask();
            // Error state, build versions and protocol versions use per-task queues. The flash
            // reads (GatherFlashTable and the external change read) use per-comms-object queues.
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getQueue.AddTask(getTask);
            ExecuteGetCommsTaskQueue(getQueue, commsObjects, ValidationState.GATHER_ERROR_STATE, ValidationState.CHECK_ERROR_STATE);
        }

        private ValidationResult CheckErrorState(IEnumerable<CommsObjectState> commsObjects)
        {
            foreach (CommsObjectState cos in commsObjects)
            {
                // Only bit 0 of ErrorLevel is treated as fatal. Example: 0x03 fails, 0x02 passes.
                if ((cos.ErrorLevel & 0x01) == 1)
                {
                    return ValidationResult.FAILED_NETWORK_FATAL_ERROR;
                }
            }
            return ValidationResult.PASSED;
        }

        private void GatherBuildVersions(IEnumerable<CommsObjectState> commsObjects)
        {
            // The 10000 passed to the build version task is a parameter of that task and is kept
            // as given.
            ICommsTask getTask = new GetBuildVersionCommsTask(10000);
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getQueue.AddTask(getTask);
            ExecuteGetCommsTaskQueue(getQueue, commsObjects, ValidationState.GATHER_BUILD_VERSIONS, ValidationState.CHECK_BUILD_VERSIONS);
        }

        /// <summary>
        /// Check the validity of the build versions. Don't check the SDIGateway units as these are enforced compatible versions
        /// </summary>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        private ValidationResult CheckBuildVersions(IEnumerable<CommsObjectState> commsObjects)
        {
            // Find the first one that is not gazelle ok.
            var nonCanIOUnits = new List<CommsObjectState>();
            foreach (CommsObjectState test in commsObjects)
            {
                // The board comparison ignores units whose main image build equals the major CAN
                // IO build. It takes its reference from the first unit left after that filter.
                if (test.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion)
                {
                    nonCanIOUnits.Add(test);
                }
            }

            byte compareBoardType = nonCanIOUnits.Count > 0 ? nonCanIOUnits[0].BoardByte : (byte)0;

            // Find a board that is not a gazelle ok.
            if (commsObjects.Count(obj => obj.UnitGen == CommsObjectState.UnitGeneration.Gazelle) == 0)
            {
                for (int i = 1; i < nonCanIOUnits.Count; ++i)
                {
                    if (nonCanIOUnits[i].BoardByte != compareBoardType)
                    {
                        if (compareBoardType == 4 || nonCanIOUnits[i].BoardByte == 4)
                        {
                            // Only allow gazelle with gazelle ok
                            return ValidationResult.FAILED_CHECK_MIXED_NETWORK;
                        }
                    }
                }
            }

            // Check for all the comms objects.
            if (commsObjects.Any(cso => (!BuildVersionValidator.IsCANIOModule(cso.BuildVersion) ?
                                         (!(BuildVersionValidator.BuildRevisionGreaterThan(cso.BuildVersion, BuildVersionValidator.MinBuildVersion))) :
                                         (!(BuildVersionValidator.BuildRevisionGreaterThan(cso.BuildVersion, BuildVersionValidator.MinCANIOBuildVersion))))))
            {
                return ValidationResult.FAILED_CHECK_BUILD_VERSION;
            }

            // Always return true if it gets this far.
            return ValidationResult.PASSED;
        }

        /// <summary>
        /// Collects the comms object protocol version numbers
        /// </summary>
        /// <param name="commsObjects"></param>
        private void GatherProtocolVersions(IEnumerable<CommsObjectState> commsObjects)
        {
            ICommsTask getTask = new GetProtocolVersionCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getQueue = new PerTaskCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getQueue.AddTask(getTask);
            ExecuteGetCommsTaskQueue(getQueue, commsObjects, ValidationState.GATHER_PROTOCOL_VERSIONS, ValidationState.CHECK_PROTOCOL_VERSIONS);
        }

        /// <summary>
        /// For each communications object create a class for FlashSettings in 
        /// Detector Model for comms manager
        /// </summary>
        private void GatherFlashTable(IEnumerable<CommsObjectState> commsObjects)
        {
            ICommsTask getTask = new GetAllFlashCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getQueue.AddTask(getTask);
            ExecuteGetCommsTaskQueue(getQueue, commsObjects, ValidationState.GATHER_FLASH_TABLE, ValidationState.CHECK_LENS_TYPE);
        }

        /// <summary>
        /// Make sure the Comms GUI recognises the lens type
        /// </summary>
        /// <returns></returns>
        private ValidationResult CheckLensType(IEnumerable<CommsObjectState> commsObjects)
        {
            // Uses the same exemptions as the protocol check. The try/catch also treats an
            // exception thrown while reading Lens as an unrecognised lens.
            foreach (CommsObjectState cos in from csoi in commsObjects where csoi.Board != "ValCam"
                                             && !BuildVersionValidator.IsCANIOModule(csoi.BuildVersion)
                                             && !BuildVersionValidator.VerifySDIGatewayNetworkUnitVersion(csoi.BuildVersion, 0)
                                             select csoi)
            {
                try
                {
                    switch (cos.Lens)
                    {
                        case LensType.TRK_LENS_60:
                        case LensType.TRK_LENS_40:
                        case LensType.TRK_LENS_20:
                        case LensType.TRK_LENS_90:
                        case LensType.TRK_LENS_50:
                            break;

                        default:
                            return ValidationResult.FAILED_CHECK_LENS_TYPE;
                    }
                }
                catch
                {
                    return ValidationResult.FAILED_CHECK_LENS_TYPE;
                }
            }
            return ValidationResult.PASSED;
        }

        /// <summary>
        /// Make sure the BGAPI version is correct...
        /// </summary>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        private ValidationResult CheckProtocolVersion(IEnumerable<CommsObjectState> commsObjects)
        {
            // ValCam boards, CAN IO modules and SDI gateway units are exempt. Any other unit with
            // a protocol version above 3 fails.
            foreach (CommsObjectState cos in from csoi in commsObjects where csoi.Board != "ValCam"
                                             && !BuildVersionValidator.IsCANIOModule(csoi.BuildVersion)
                                             && !BuildVersionValidator.VerifySDIGatewayNetworkUnitVersion(csoi.BuildVersion, 0) select csoi)
            {
                if (cos.ProtocolVersion > 3)
                {
                    return ValidationResult.FAILED_CHECK_PROTOCOL_VERSION;
                }
            }

            return ValidationResult.PASSED;
        }

        /// <summary>
        /// Gets all of the configred groupings data from the network ready to construct our groups model.
        /// 
        /// Completions is signaled in callback
        /// </summary>
        private void GatherGroupingsInfo(CommsManager commsManager, IEnumerable<CommsObjectState> commsObjects)
        {
            // Uses commsManager.CommsObjects, so tools are included here, unlike every other step,
            // which works on CommsObjectsMinusTools.
            groupingAlgorithm.GatherGroupingsInformation(this.commsManager, commsObjects,
                delegate (CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors)
                {
                    var errorStrings = new List<string>();

                    // Error text is collected only on a non-pass result. A result other than PASS,
                    // FAIL or CANCELED leaves the state at WAITING_ON_COMMS and raises no event.
                    if(commsResult != CommsTaskResult.PASS)
                    {
                        foreach (var pair in errors)
                        {
                            errorStrings.AddRange(pair.Value);
                        }
                    }

                    if (commsResult == CommsTaskResult.PASS)
                    {
                        CurrentValidationState = ValidationState.CREATE_GROUPINGS;
                        CallValidationStepPassed(ValidationState.GATHER_GROUPINGS_INFO);
                    }
                    else if (commsResult == CommsTaskResult.FAIL)
                    {
                        CurrentValidationState = ValidationState.GATHER_GROUPINGS_INFO;
                        CallValidationStepFailed(ValidationState.GATHER_GROUPINGS_INFO, ValidationResult.FAILED_NETWORK_GROUPINGS, errorStrings);
                    }
                    else if (commsResult == CommsTaskResult.CANCELED)
                    {
                        CurrentValidationState = ValidationState.GATHER_GROUPINGS_INFO;
                        CallValidationStepFailed(ValidationState.GATHER_GROUPINGS_INFO, ValidationResult.FAILED_CANCELED, errorStrings);
                    }
                });
        }

        /// <summary>
        /// Finalises the groupings, we now know which comms objects need to be grouped together.
        /// </summary>
        private ValidationResult CreateGroupings()
        {
            List<VirtualBlackfinGroupModel> extractedGroups = null;
            try
            {
                // ExtractGroupings signals failure either by throwing InvalidOperationException or
                // by returning null. Both map to FAILED_NETWORK_GROUPINGS before any existing
                // group is cleared.
                extractedGroups = groupingAlgorithm.ExtractGroupings();
            }
            catch (InvalidOperationException )
            {
                return ValidationResult.FAILED_NETWORK_GROUPINGS;
            }

            if(extractedGroups == null)
            {
                return ValidationResult.FAILED_NETWORK_GROUPINGS;
            }

            allVirtualBlackfinGroups.Clear();
            allVirtualBlackfinGroups.AddRange(extractedGroups);
   
            // Iterate through the overriden algorithm layers in the implementatin factory and
            // first check which class objects are suitable for the groupings model. 
            System.Collections.ObjectModel.ReadOnlyCollection<AlgorithmLayerFactoryBase> factories = AlgorithmLayerFactoryRegistry.GetInstance().Factories;
            foreach (VirtualBlackfinGroupModel group in this.allVirtualBlackfinGroups)
            {
                var objWasAdded = false;
                //Go through all registered factories until an appropriate algorithm layer is found
                foreach (AlgorithmLayerFactoryBase factory in factories)
                {
                    //If we find one...
                    if (factory.IsCompatibleWithGroupModel(group))
                    {
                        AlgorithmLayerBase algorithmLayer = factory.CreateAlgorithmLayerObject(group, commsManager);
                        // Layers share this model's AsyncOperation so their notifications are
                        // posted to the same context.
                        algorithmLayer.AsyncOp = this.asyncOp;

                        lock(allAlgorithmsLock)
                        { 
                            allAlgorithms.Add(algorithmLayer);
                        }
                        objWasAdded = true;
                    }
                }

                if(!objWasAdded)
                {
                    //We didn't find one, so add the unknown algorithm layer...
                    lock(allAlgorithmsLock)
                    {
                        allAlgorithms.Add(new UnknownAlgorithmLayer(group, commsManager));
                    }
                }
            }

            return ValidationResult.PASSED;
        }

        /// <summary>
        /// Fire and forget. The result is ignored, and the token is only tracked so
        /// CancelAllCommsTasks can stop it.
        /// </summary>
        private void FlashLEDs(CommsObjectState commsObject, bool LEDsOn)
        {
            ICommsTask setTask = new FlashLEDsCommsTask(LEDsOn);
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> setQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            setQueue.AddTask(setTask);

            //Start the operation
            CommsTaskQueueCancellationToken cancel = null;
            cancel = commsManager.ExecuteCommsTaskQueue(
            setQueue, new List<CommsObjectState> { commsObject },
            delegate (CommsTaskResult result, Dictionary<CommsObjectState, List<string>> errors)
            {
                lock(cancelTokensLock)
                { 
                    cancelTokens.Remove(cancel);
                }
            });

            lock(cancelTokensLock)
            {
                cancelTokens.Add(cancel);
            }
        }

        private void CallConnectionReestablishedWithChanges(IEnumerable<CommsObjectState> newValues,
                                                            IEnumerable<CommsObjectState> removedValues)
        {
            // With an AsyncOperation set, every notification is posted to its context. Otherwise
            // handlers run on the calling thread, which may be a comms or pool thread.
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ConnectionReestablishedWithChangesEvent != null)
                    {
                        ConnectionReestablishedWithChangesEvent(newValues, removedValues);
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ConnectionReestablishedWithChangesEvent != null)
                {
                    ConnectionReestablishedWithChangesEvent(newValues, removedValues);
                }
            }
        }

        private void CallConnectionReestablished()
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ConnectionReestablishedEvent != null)
                    {
                        ConnectionReestablishedEvent();
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ConnectionReestablishedEvent != null)
                {
                    ConnectionReestablishedEvent();
                }
            }
        }

        private void CallConnectionInterrupted()
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ConnectionInterruptedEvent != null)
                    {
                        ConnectionInterruptedEvent();
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ConnectionInterruptedEvent != null)
                {
                    ConnectionInterruptedEvent();
                }
            }
        }

        private void CallValidationStepPassed(ValidationState state)
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ValidationStepPassed != null)
                    {
                        ValidationStepPassed(state);
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ValidationStepPassed != null)
                {
                    ValidationStepPassed(state);
                }
            }
        }

        private void CallValidationStepFailed(ValidationState state, ValidationResult result, IEnumerable<string> errors)
        {  
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ValidationStepFailed != null)
                    {
                        ValidationStepFailed(state, result, errors);
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ValidationStepFailed != null)
                {
                    ValidationStepFailed(state, result, errors);
                }
            }
        }

        private void CallValidationPaused()
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ValidationPausedEvent != null)
                    {
                        ValidationPausedEvent();
                    }
                }, null);
            }
            else
            { 
                if (ValidationPausedEvent != null)
                {
                    ValidationPausedEvent();
                }
             }
        }

        private void CallValidationResumed()
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ValidationResumedEvent != null)
                    {
                        ValidationResumedEvent();
                    }
                }, null);
            }
            else
            { 
                if (ValidationResumedEvent != null)
                {
                    ValidationResumedEvent();
                }
            }
        }

        private void CallValidationReset(bool onlyToolChange)
        {
            if(asyncOp != null)
            {
                asyncOp.Post(delegate (object obj) 
                {
                    if(ValidationResetEvent != null)
                    {
                        ValidationResetEvent(onlyToolChange);
                    }
                }, null);
            }
            else
            { 
                // Notify any consumers
                if (ValidationResetEvent != null)
                {
                    ValidationResetEvent(onlyToolChange);
                }
            }
        }

        /// <summary>
        /// Excutes a comms task queue and deals with cancel tokens and state handling.
        /// </summary>
        /// <param name="commsTaskQueue"></param>
        /// <param name="commsObjects"></param>
        /// <param name="currentState"></param>
        /// <param name="passState"></param>
        private CommsTaskQueueCancellationToken ExecuteGetCommsTaskQueue(ICommsTaskQueue commsTaskQueue, IEnumerable<CommsObjectState> commsObjects, ValidationState currentState, ValidationState passState)
        {
            // The completion delegates read cancelToken only when they run, after the assignment
            // below. On pass, the state advances to passState before the passed event for
            // currentState is posted. On failure or cancel it returns to currentState so a
            // continue retries the gather.
            CommsTaskQueueCancellationToken cancelToken = null;
            try
            {
                cancelToken = ExecuteCommsTaskQueueHelper.ExecuteGetCommsTaskQueue (commsManager,
                                                                                    commsTaskQueue,
                                                                                    commsObjects,
                                                                                    delegate {
                                                                                                  lock(cancelTokensLock)
                                                                                                  {
                                                                                                      cancelTokens.Remove(cancelToken);
                                                                                                  }
                                                                                                  CurrentValidationState = passState;  
                                                                                                  CallValidationStepPassed(currentState);
                                                                                             },
                                                                                    delegate (List<String> errorStrings) {
                                                                                                  lock (cancelTokensLock)
                                                                                                  {
                                                                                                      cancelTokens.Remove(cancelToken);
                                                                                                  }
                                                                                                  CurrentValidationState = currentState;
                                                                                                  CallValidationStepFailed(currentState, ValidationResult.FAILED, errorStrings);
                                                                                             },
                                                                                    delegate (List<String> errorStrings) {
                                                                                                  lock (cancelTokensLock)
                                                                                                  {
                                                                                                      cancelTokens.Remove(cancelToken);
                                                                                                  }
                                                                                                  CurrentValidationState = currentState;
                                                                                                  CallValidationStepFailed(currentState, ValidationResult.FAILED_CANCELED, errorStrings);
                                                                                             });
                lock(cancelTokensLock)
                {
                    cancelTokens.Add(cancelToken);
                }
            }
            catch (InvalidOperationException ex)
            {
                CallValidationStepFailed(currentState, ValidationResult.FAILED_CANCELED, new List<string>() { ex.Message });
            }
            return cancelToken;
        }

        private List<CommsTaskQueueCancellationToken> ExecuteSetCommsTaskQueue(Dictionary<CommsObjectState, List<BlackfinFlashEntry>> values, ValidationState currentState, ValidationState nextState)
        {
            // This local shadows the field, so the delegates remove these tokens from
            // this.cancelTokens by going through the local list.
            List<CommsTaskQueueCancellationToken> cancelTokens = null;
            try
            {
                cancelTokens = ExecuteCommsTaskQueueHelper.ExecuteSetCommsTaskQueue (commsManager,
                                                                                     values,
                                                                                     delegate {
                                                                                                   lock (cancelTokensLock)
                                                                                                   {
                                                                                                       foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                                                                                                       {
                                                                                                           this.cancelTokens.Remove(cancelToken);
                                                                                                       }
                                                                                                   }
                                                                                                   CurrentValidationState = nextState;  
                                                                                                   CallValidationStepPassed(currentState);
                                                                                              },
                                                                                     delegate (List<string> errorStrings) {
                                                                                                  lock (cancelTokensLock)
                                                                                                  {
                                                                                                      foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                                                                                                      {
                                                                                                          this.cancelTokens.Remove(cancelToken);
                                                                                                      }
                                                                                                  }
                                                                                                  CurrentValidationState = currentState;
                                                                                                  CallValidationStepFailed(currentState, ValidationResult.FAILED, errorStrings);
                                                                                              },
                                                                                     delegate (List<string> errorStrings) {
                                                                                                  lock (cancelTokensLock)
                                                                                                  {
                                                                                                      foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                                                                                                      {
                                                                                                          this.cancelTokens.Remove(cancelToken);
                                                                                                      }
                                                                                                  }
                                                                                                  CurrentValidationState = currentState;
                                                                                                  CallValidationStepFailed(currentState, ValidationResult.FAILED_CANCELED, errorStrings);
                                                                                              });
                lock(cancelTokensLock)
                {
                    this.cancelTokens.AddRange(cancelTokens);
                }
            }
            catch (InvalidOperationException ex)
            {
                CallValidationStepFailed(currentState, ValidationResult.FAILED_CANCELED, new List<string> { ex.Message });
            }
            return cancelTokens;
        }
    }
} // End namespace UniversalModel
