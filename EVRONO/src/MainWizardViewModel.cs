/*
 * Runs the device setup wizard's validation in two phases and turns each outcome into a screen.
 * The first phase checks the network layer. The second checks the people-counter algorithm layer
 * found when CREATE_GROUPINGS passes. Setting CommsManagerInstance builds the network layer model
 * and attaches connection handlers, and StartNetworkValidation must come after that.
 * StartNetworkValidation installs step handlers that either continue validation or show something
 * that needs the user: the relay wizard, counting-network selection, the new-network and
 * configuration screens, a node-list dialog or the error screen. Those screens resume validation
 * through callbacks. ShowCollectingCounterSettings is switched off while any of them is showing
 * and back on when validation resumes. Connection and pause events are forwarded to
 * PritaraEventManager as global events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using CommsModel;
using JaldeRix.Commands;
using VelriBex;
using Microsoft.Win32;
using EVRONO.Windows;
using UniversalModel;

namespace EVRONO
{
    /// <summary>
    /// Sub-view models rebuilt during a run (relay, selection, configuration) raise
    /// NotifyPropertyChanged when replaced. The error and new-network view models are built once
    /// and only have their fields rewritten.
    /// </summary>
    public sealed class MainWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once and reused for every error. Each error branch sets the title, code and
        /// button flags before making it visible.
        /// </summary>
        private readonly ErrorScreenViewModel errorScreenViewModel = new ErrorScreenViewModel();
        /// <summary>
        /// Stays null until CHECK_RELAY_PRESENT fails during network validation. A new instance
        /// replaces it on each such failure.
        /// </summary>
        private NewRelayWizardViewModel relayWizardViewModel;
        private readonly NewNetworkDetectedViewModel newNetworkDetectedViewModel = new NewNetworkDetectedViewModel();
        /// <summary>
        /// Stays null until the network layer reports more than one algorithm after
        /// CREATE_GROUPINGS.
        /// </summary>
        private CountingNetworkSelectionViewModel countingNetworkSelectionViewModel;
        /// <summary>
        /// Stays null until the user presses Next on the new-network screen. The
        /// CommsManagerInstance setter passes a replacement manager on to it if it exists.
        /// </summary>
        private ConfigurationWizardViewModel configurationWizardViewModel;
        /// <summary>
        /// The setter keeps this paired with networkLayerModel: each new manager gets its own
        /// model. Cleanup drops the model but keeps this reference.
        /// </summary>
        private CommsManager commsManager;
        private NetworkLayerModel networkLayerModel;
        /// <summary>
        /// Stored by StartNetworkValidation and called only when the algorithm layer passes
        /// SET_DIAGNOSTICS_STREAMING.
        /// </summary>
        private Action<PeopleCounterAlgorithmLayer, NetworkLayerModel> validationComplete;
        /// <summary>
        /// Backing field for the bound collecting-settings flag.
        /// </summary>
        private bool showCollectingCounterSettings;
        /// <summary>
        /// The layer most recently given to ValidatePeopleCounterAlgorithmLayer. IsValidating reads
        /// its state.
        /// </summary>
        private PeopleCounterAlgorithmLayer peopleCounterAlgorithmLayer;
        /// <summary>
        /// Passed to ConfigurationWizardViewModel when that wizard is built. Replacing it later
        /// affects only wizards built afterwards.
        /// </summary>
        private RestoreViewModel restoreViewModel;

        /// <summary>
        /// Only stores the restore view model. No manager or model exists yet, so
        /// StartNetworkValidation throws until CommsManagerInstance is set.
        /// </summary>
        internal MainWizardViewModel(RestoreViewModel restoreVM)
        {
            this.restoreViewModel = restoreVM;
        }

        /// <summary>
        /// The restore dialog that the configuration wizard opens: the one the window shows.
        /// </summary>
        internal RestoreViewModel RestoreViewModel
        {
            set { this.restoreViewModel = value; }
        }

        /// <summary>
        /// May be null before the relay step is first needed.
        /// </summary>
        public NewRelayWizardViewModel RelayWizardViewModel
        {
            get { return relayWizardViewModel; }
        }

        public ErrorScreenViewModel ErrorScreenViewModel
        {
            get { return errorScreenViewModel; }
        }

        public NewNetworkDetectedViewModel NewNetworkDetectedViewModel
        {
            get { return newNetworkDetectedViewModel; }
        }

        /// <summary>
        /// May be null unless more than one algorithm was found.
        /// </summary>
        public CountingNetworkSelectionViewModel NetworkSelectionViewModel
        {
            get { return this.countingNetworkSelectionViewModel; }
        }

        /// <summary>
        /// May be null until the configuration wizard has been opened.
        /// </summary>
        public ConfigurationWizardViewModel ConfigWizardViewModel
        {
            get { return this.configurationWizardViewModel; }
        }

        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public Boolean ShowCollectingCounterSettings
        {
            get
            {
                return this.showCollectingCounterSettings;
            }
            set
            {
                this.showCollectingCounterSettings = value;
                this.NotifyPropertyChanged("ShowCollectingCounterSettings");
            }
        }

        /// <summary>
        /// Swaps the active manager. The old manager and its model are torn down before the new
        /// pair is built, so at most one model is subscribed at a time.
        /// </summary>
        internal CommsManager CommsManagerInstance
        {
            get { return this.commsManager; }
            set
            {
                // The old manager has its queues cancelled and is then shut down. Any exception is
                // swallowed so the replacement still goes ahead.
                if (this.commsManager != null)
                {
                    try
                    {
                        this.commsManager.CancelAllTaskQueues("Being replaced");
                        this.commsManager.Shutdown();
                    }
                    catch (Exception)
                    {
                    }

                    // Detaching here stops the old model from calling back into this object once
                    // the new manager is in place.
                    if (this.networkLayerModel != null)
                    {
                        this.networkLayerModel.ConnectionInterruptedEvent -= this.NetworkLayerModel_ConnectionInterruptedEvent;
                        this.networkLayerModel.ConnectionReestablishedEvent -= this.NetworkLayerModel_ConnectionReestablishedEvent;
                        this.networkLayerModel.ConnectionReestablishedWithChangesEvent -= this.NetworkLayerModel_ConnectionReestablishedWithChangesEvent;
                        this.networkLayerModel.ExternalSettingsChangeCompleteEvent -= this.NetworkLayerModel_ExternalSettingsChangeCompleteEvent;
                        this.networkLayerModel.ExternalSettingsChangeStartingEvent -= this.NetworkLayerModel_ExternalSettingsChangeStartingEvent;
                        // The disconnected handler is invoked directly on the old model before it
                        // is dropped.
                        this.networkLayerModel.ConnectionDisconnectedEventHandler();

                        this.networkLayerModel = null;
                    }
                    this.commsManager = null;
                }

                // Assigning null leaves both manager and model null, and StartNetworkValidation
                // then throws.
                if (value != null)
                {
                    this.commsManager = value;
                    // Each manager gets a fresh model with a fresh TopologyBasedGroupingAlgorithm,
                    // so earlier grouping state is never carried over.
                    this.networkLayerModel = new NetworkLayerModel(this.commsManager, new TopologyBasedGroupingAlgorithm());
                    // AsyncOperationManager.CreateOperation captures the SynchronizationContext
                    // current at this call. The thread that assigns this property therefore
                    // decides where operations posted through AsyncOp run.
                    this.networkLayerModel.AsyncOp = AsyncOperationManager.CreateOperation(null);

                    this.networkLayerModel.ConnectionInterruptedEvent += this.NetworkLayerModel_ConnectionInterruptedEvent;
                    this.networkLayerModel.ConnectionReestablishedEvent += this.NetworkLayerModel_ConnectionReestablishedEvent;
                    this.networkLayerModel.ConnectionReestablishedWithChangesEvent += this.NetworkLayerModel_ConnectionReestablishedWithChangesEvent;
                    this.networkLayerModel.ExternalSettingsChangeCompleteEvent += this.NetworkLayerModel_ExternalSettingsChangeCompleteEvent;
                    this.networkLayerModel.ExternalSettingsChangeStartingEvent += this.NetworkLayerModel_ExternalSettingsChangeStartingEvent;

                    // Only a configuration wizard from an earlier run exists here. It gets the new
                    // manager but keeps the algorithm layer it was built with.
                    if (this.configurationWizardViewModel != null)
                    {
                        this.configurationWizardViewModel.CommsManagerInstance = value;
                    }
                }
            }
        }

        /// <summary>
        /// Shuts down the comms manager, unless a lost connection has already done so, and detaches
        /// from the network layer model. The manager reference itself is kept, unlike in the
        /// CommsManagerInstance setter.
        /// </summary>
        internal void Cleanup()
        {
            // Checking IsShutdown stops a second shutdown of a manager that has already stopped.
            if (this.commsManager != null && !this.commsManager.IsShutdown)
            {
                this.commsManager.CancelAllTaskQueues("Cleanup");
                this.commsManager.Shutdown();
            }

            // Same detach sequence as the setter, so the model stops raising into this object.
            if (this.networkLayerModel != null)
            {
                this.networkLayerModel.ConnectionInterruptedEvent -= this.NetworkLayerModel_ConnectionInterruptedEvent;
                this.networkLayerModel.ConnectionReestablishedEvent -= this.NetworkLayerModel_ConnectionReestablishedEvent;
                this.networkLayerModel.ConnectionReestablishedWithChangesEvent -= this.NetworkLayerModel_ConnectionReestablishedWithChangesEvent;
                this.networkLayerModel.ExternalSettingsChangeCompleteEvent -= this.NetworkLayerModel_ExternalSettingsChangeCompleteEvent;
                this.networkLayerModel.ExternalSettingsChangeStartingEvent -= this.NetworkLayerModel_ExternalSettingsChangeStartingEvent;
                this.networkLayerModel.ConnectionDisconnectedEventHandler();

                this.networkLayerModel = null;
            }
        }

        /// <summary>
        /// Begins network-layer validation. CommsManagerInstance must be set first, otherwise this
        /// throws. The handler is called once the chosen algorithm layer passes its last step, SET_DIAGNOSTICS_STREAMING.
        /// </summary>
        internal void StartNetworkValidation(Action<PeopleCounterAlgorithmLayer, NetworkLayerModel> validationCompleteHandler)
        {
            // Both guards name the calling method through reflection, giving messages such as
            // "StartNetworkValidation Communications Manager can not be null".
            if (this.commsManager == null)
            {
                throw new InvalidOperationException((MethodBase.GetCurrentMethod().Name) + " Communications Manager can not be null");
            }
            if (this.networkLayerModel == null)
            {
                throw new InvalidOperationException((MethodBase.GetCurrentMethod().Name) + " Network Layer Model can not be null");
            }

            // Replaces any handler from an earlier call. Only the latest caller is told of
            // completion.
            this.validationComplete = validationCompleteHandler;

            // These are single delegate slots assigned with "=". Each call therefore replaces the
            // handlers from any earlier run instead of adding to them.
            this.networkLayerModel.ValidationStepPassed = null;
            this.networkLayerModel.ValidationStepFailed = null;
            this.networkLayerModel.ValidationResumedEvent = null;
            this.networkLayerModel.ValidationResetEvent = null;
            this.networkLayerModel.ValidationPausedEvent = null;

            this.networkLayerModel.ValidationStepPassed = (state) =>
            {
                // Any passed step other than CREATE_GROUPINGS simply advances validation.
                // Finding a counting network means stopping here to choose or validate an
                // algorithm layer.
                if (state == NetworkLayerModel.ValidationState.CREATE_GROUPINGS)
                {
                    // Raising the change with null first, then with the new instance, makes
                    // bindings drop the old selection view model before the new one appears.
                    if (this.networkLayerModel.AllAlgorithms.Count > 1)
                    {
                        this.countingNetworkSelectionViewModel = null;
                        this.NotifyPropertyChanged("NetworkSelectionViewModel");

                        this.countingNetworkSelectionViewModel = new CountingNetworkSelectionViewModel(this.networkLayerModel.AllAlgorithms);
                        this.NotifyPropertyChanged("NetworkSelectionViewModel");
                        this.ShowCollectingCounterSettings = false;
                        this.countingNetworkSelectionViewModel.ShowCountingNetworkSelectionView = true;
                        // The chosen algorithm is cast with "as". A choice that is not a
                        // PeopleCounterAlgorithmLayer becomes null, and
                        // ValidatePeopleCounterAlgorithmLayer then throws ArgumentException.
                        this.countingNetworkSelectionViewModel.SelectedCountingNetworkHandler = algo =>
                        {
                            this.countingNetworkSelectionViewModel.ShowCountingNetworkSelectionView = false;
                            this.ShowCollectingCounterSettings = true;
                            var algorithm = algo as PeopleCounterAlgorithmLayer;
                            this.ValidatePeopleCounterAlgorithmLayer(algorithm);
                        };
                    }
                    else if (this.networkLayerModel.AllAlgorithms.Count == 1)
                    {
                        // With exactly one algorithm there is nothing to choose. It is validated
                        // directly if it is a people counter; otherwise error D1 is shown with no
                        // buttons, which ends the wizard there.
                        if (this.networkLayerModel.AllAlgorithms[0] is PeopleCounterAlgorithmLayer)
                        {
                            var algorithm = this.networkLayerModel.AllAlgorithms[0] as PeopleCounterAlgorithmLayer;
                            this.ValidatePeopleCounterAlgorithmLayer(algorithm);
                        }
                        else
                        {
                            this.ShowCollectingCounterSettings = false;
                            this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_TITLE_UNABLE_TO_CONTINUE;
                            this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_UNABLE_TO_FIND_PEOPLE_COUNTER_NETWORK;
                            this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D1;
                            this.ErrorScreenViewModel.ShowDoneButton = false;
                            this.ErrorScreenViewModel.ShowRetryButton = false;
                            this.ErrorScreenViewModel.ShowErrorScreen = true;
                        }
                    }
                    else
                    {
                        // No algorithms at all gives error D2, again with no way forward.
                        this.ShowCollectingCounterSettings = false;
                        this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_TITLE_INCOMPAT_ALG;
                        this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_DESC_INCOMPAT_ALG;
                        this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D2;
                        this.ErrorScreenViewModel.ShowDoneButton = false;
                        this.ErrorScreenViewModel.ShowRetryButton = false;
                        this.ErrorScreenViewModel.ShowErrorScreen = true;
                    }
                }
                else
                {
                    this.networkLayerModel.ContinueValidateNetworkLayer();
                }
            };

            // Maps each failed network step to a response. CHECK_IDS is tolerated, a missing relay
            // opens the relay wizard, and the rest show the error screen, either as a dead end or
            // with a retry.
            this.networkLayerModel.ValidationStepFailed = (state, result, errors) =>
            {
                if (state == NetworkLayerModel.ValidationState.CHECK_IDS)
                {
                    // A failed ID check does not stop validation; it simply moves on to the next
                    // step.
                    this.networkLayerModel.ContinueValidateNetworkLayer();

                }
                else if (state == NetworkLayerModel.ValidationState.CHECK_RELAY_PRESENT)
                {
                    // Built with the current manager and model. When the user assigns a master,
                    // SetRelayMaster is given the master and nodes, and any further progress is
                    // left to the model.
                    this.relayWizardViewModel = new NewRelayWizardViewModel(this.commsManager, this.networkLayerModel);
                    this.NotifyPropertyChanged("RelayWizardViewModel");
                    this.ShowCollectingCounterSettings = false;
                    this.RelayWizardViewModel.ShowRelayView = true;
                    this.RelayWizardViewModel.RelayMasterAssignedHandler = (master, nodes) =>
                    {
                        this.RelayWizardViewModel.ShowRelayView = false;
                        this.ShowCollectingCounterSettings = true;
                        this.networkLayerModel.SetRelayMaster(master, nodes);
                    };
                }
                else if (state == NetworkLayerModel.ValidationState.CHECK_ERROR_STATE)
                {
                    // Failures from CHECK_ERROR_STATE through CREATE_GROUPINGS are fatal. They
                    // offer no retry, and the Done button becomes Save diagnostic log, which runs
                    // SaveDiagnosticLog.
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_FATAL;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D7;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }
                else if (state == NetworkLayerModel.ValidationState.CHECK_BUILD_VERSIONS)
                {
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_BUILD_VERSIONS;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D8;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }
                else if (state == NetworkLayerModel.ValidationState.CHECK_LENS_TYPE)
                {
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_LENS;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D9;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }
                else if (state == NetworkLayerModel.ValidationState.CHECK_PROTOCOL_VERSIONS)
                {
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_PROTCOL_VERSION;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D10;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }
                else if (state == NetworkLayerModel.ValidationState.CREATE_GROUPINGS)
                {
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_INCORRECTLY_CONFIGURED_NETWORK;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D12;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }

                else if (state == NetworkLayerModel.ValidationState.GATHER_ERROR_STATE ||
                    state == NetworkLayerModel.ValidationState.SET_IDS ||
                    state == NetworkLayerModel.ValidationState.GATHER_BUILD_VERSIONS ||
                    state == NetworkLayerModel.ValidationState.GATHER_PROTOCOL_VERSIONS ||
                    state == NetworkLayerModel.ValidationState.GATHER_GROUPINGS_INFO ||
                    state == NetworkLayerModel.ValidationState.GATHER_FLASH_TABLE ||
                    state == NetworkLayerModel.ValidationState.SET_RELAY_MASTER)
                {
                    // These steps only exchange data with devices, so they are treated as comms
                    // errors (D3). Retry hides the screen and continues validation from the
                    // model's current state rather than restarting.
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_COMMS_ERROR_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_COMMS_ERROR_DESC;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D3;
                    this.ErrorScreenViewModel.ShowDoneButton = false;
                    this.ErrorScreenViewModel.ShowRetryButton = true;
                    this.ErrorScreenViewModel.RetryHandler = () =>
                    {
                        this.ErrorScreenViewModel.ShowErrorScreen = false;
                        this.ShowCollectingCounterSettings = true;

                        this.networkLayerModel.ContinueValidateNetworkLayer();
                    };
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                }
                else
                {
                    // Any state not listed above shows D4 with neither button.
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D4;
                    this.ErrorScreenViewModel.ShowDoneButton = false;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                }

            };

            // A paused validation is reported as a global connection interruption.
            this.networkLayerModel.ValidationPausedEvent = () =>
            {
                PritaraEventManager.GetInstance().FireEvent(new ConnectionInterruptedEvent());
            };

            // When only tool-side changes caused the reset, validation resumes in place. Any other
            // reset cancels work and requests a full restart through CallRestartNetworkValidation.
            this.networkLayerModel.ValidationResetEvent = onlyToolChanges =>
            {
                if (onlyToolChanges)
                {
                    PritaraEventManager.GetInstance().FireEvent(new ResumeNetworkValidationEvent());
                    PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
                    this.ShowCollectingCounterSettings = true;

                    // END means validation has finished, so there is nothing to
                    // continue.
                    if (this.networkLayerModel.CurrentValidationState != NetworkLayerModel.ValidationState.END)
                    {
                        this.networkLayerModel.ContinueValidateNetworkLayer();
                    }
                }
                else
                {
                    this.CallRestartNetworkValidation();
                }
            };

            // Resuming redisplays the modal collecting screen and continues unless the model has
            // already reached END.
            this.networkLayerModel.ValidationResumedEvent = () =>
            {
                PritaraEventManager.GetInstance().FireEvent(new ResumeNetworkValidationEvent());
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
                this.ShowCollectingCounterSettings = true;

                if (this.networkLayerModel.CurrentValidationState != NetworkLayerModel.ValidationState.END)
                {
                    this.networkLayerModel.ContinueValidateNetworkLayer();
                }
            };

            // Validation starts only after all five handlers are in place.
            this.networkLayerModel.StartValidateNetworkLayer();
        }

        /// <summary>
        /// Second validation phase. It is reached from the single-algorithm branch or the selection
        /// handler, and it installs the same kind of handler set on the algorithm layer before
        /// starting it.
        /// </summary>
        internal void ValidatePeopleCounterAlgorithmLayer(PeopleCounterAlgorithmLayer alg)
        {
            #region Precondition
            if (alg == null)
            {
                // Null is rejected before anything is stored, so peopleCounterAlgorithmLayer never
                // becomes null through this call.
                throw new ArgumentException("alg can not be null");
            }
            #endregion Precondition
            // Stored before the handlers are attached, so IsValidating can see this layer's state
            // from the first step on.
            this.peopleCounterAlgorithmLayer = alg;
            alg.ValidationStepPassed = (state) =>
            {
                // SET_DIAGNOSTICS_STREAMING is the terminal success step: the collecting screen is hidden,
                // the unit check timer starts, and the completion handler is called.
                if (state == PeopleCounterAlgorithmLayer.ValidationState.SET_DIAGNOSTICS_STREAMING)
                {
                    this.ShowCollectingCounterSettings = false;
                    // The unit check timer is started before the completion handler runs. The null
                    // check covers a call made without StartNetworkValidation having stored a
                    // handler.
                    this.commsManager.StartUnitCheckTimer();
                    if (this.validationComplete != null)
                    {
                        this.validationComplete(alg, this.networkLayerModel);
                    }
                }
                else
                {
                    alg.ContinueValidateAlgorithmLayer();
                }
            };

            // Maps each failed algorithm step. Position and node-list failures ask the user for
            // input; the rest show the error screen.
            alg.ValidationStepFailed = delegate(PeopleCounterAlgorithmLayer.ValidationState state, PeopleCounterAlgorithmLayer.ValidationResult result, IEnumerable<string> errorStrings)
            {
                // A failed position check is treated as a new network. Next opens a configuration
                // wizard for this layer, and its saved position data is fed back through
                // SetUnitPositions.
                if (state == PeopleCounterAlgorithmLayer.ValidationState.VALIDATE_POSITION)
                {
                    this.ShowCollectingCounterSettings = false;
                    newNetworkDetectedViewModel.ShowNewNetworkDetectedView = true;
                    newNetworkDetectedViewModel.NextHandler = () =>
                    {
                        newNetworkDetectedViewModel.ShowNewNetworkDetectedView = false;
                        this.configurationWizardViewModel = new ConfigurationWizardViewModel(alg, this.commsManager, this.restoreViewModel);
                        this.NotifyPropertyChanged("ConfigWizardViewModel");
                        this.ShowCollectingCounterSettings = false;
                        this.configurationWizardViewModel.ShowConfigWizardView = true;
                        this.configurationWizardViewModel.SaveCompleted = (positionData) =>
                        {
                            this.configurationWizardViewModel.ShowConfigWizardView = false;
                            this.ShowCollectingCounterSettings = true;
                            alg.SetUnitPositions(positionData);
                        };
                    };
                }
                else if (state == PeopleCounterAlgorithmLayer.ValidationState.VALIDATE_NODE_LIST)
                {
                    // A non-modal two-button dialog. Cancel is the default and cancel button and
                    // calls ForceToValidationState. OK calls SetNodeList. Both close the dialog
                    // and show the collecting screen again.
                    var expectedNodesDialog = new GlobalButtonDialogEvent()
                    {
                        Show = true,
                        Title = Resource.WIZARD_EXPECTED_NODES_TITLE,
                        Message = Resource.WIZARD_EXPECTED_NODES_DESC,
                        RightButtonText = Resource.BUTTONTEXT_CANCEL,
                        RightButtonVisibility = Visibility.Visible,
                        RightButtonIsDefault = true,
                        RightButtonIsCancel = true,
                        LeftButtonText = Resource.BUTTONTEXT_OK,
                        LeftButtonVisibility = Visibility.Visible,
                        Width = 400,
                        ShowModal = false,
                        RightButtonCommand = new DelegateCommand(
                            exeObj =>
                            {
                                PritaraEventManager.GetInstance()
                                    .FireEvent(new GlobalButtonDialogEvent() { Show = false });
                                this.ShowCollectingCounterSettings = true;
                                alg.ForceToValidationState();
                            },
                            canExeObj => true),
                        LeftButtonCommand = new DelegateCommand(exeObj =>
                        {
                            PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });
                            this.ShowCollectingCounterSettings = true;
                            alg.SetNodeList();
                        },
                            canExeObj => true),

                    };
                    PritaraEventManager.GetInstance().FireEvent(expectedNodesDialog);
                }

                else if (state == PeopleCounterAlgorithmLayer.ValidationState.CHECK_BUILD_VERSIONS)
                {
                    // Build-version failure at this phase is fatal with code D11 and offers the
                    // diagnostic log save.
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_UNABLE_TO_CONTINUE_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_BUILD_VERSIONS;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D11;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowDoneButton = true;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                    this.ErrorScreenViewModel.DoneButtonText = Resource.WIZARD_SAVE_DIAGNOSTIC_LOG;
                    this.ErrorScreenViewModel.DoneHandler = this.SaveDiagnosticLog;
                }
                else if (state == PeopleCounterAlgorithmLayer.ValidationState.SET_COUNTER_STATUS || state == PeopleCounterAlgorithmLayer.ValidationState.RESET_DEVICE_LOGS ||
                         state == PeopleCounterAlgorithmLayer.ValidationState.SAVE_NODE_LIST ||
                         state == PeopleCounterAlgorithmLayer.ValidationState.CONFIGURE_POSITION ||
                         state == PeopleCounterAlgorithmLayer.ValidationState.GET_WORLD_INFO || state == PeopleCounterAlgorithmLayer.ValidationState.SET_DIAGNOSTICS_STREAMING ||
                         state == PeopleCounterAlgorithmLayer.ValidationState.SAVE_VIDEO_IDS)
                {
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_COMMS_ERROR_TITLE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_COMMS_ERROR_DESC;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D5;
                    this.ErrorScreenViewModel.ShowDoneButton = false;
                    this.ErrorScreenViewModel.ShowRetryButton = true;
                    this.ErrorScreenViewModel.RetryHandler = () =>
                    {
                        this.ErrorScreenViewModel.ShowErrorScreen = false;
                        this.ShowCollectingCounterSettings = true;

                        alg.ContinueValidateAlgorithmLayer();
                    };
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                }
                else
                {
                    // Any other algorithm-layer failure shows D6 with no buttons.
                    this.ShowCollectingCounterSettings = false;
                    this.ErrorScreenViewModel.ErrorTitle = Resource.WIZARD_ERROR_TITLE_UNABLE_TO_CONTINUE;
                    this.ErrorScreenViewModel.ErrorDescription = Resource.WIZARD_ERROR_VALID_NETWORK_CAN_NOT_BE_FOUND;
                    this.ErrorScreenViewModel.ErrorCode = Resource.WIZARD_ERROR_CODE_D6;
                    this.ErrorScreenViewModel.ShowDoneButton = false;
                    this.ErrorScreenViewModel.ShowRetryButton = false;
                    this.ErrorScreenViewModel.ShowErrorScreen = true;
                }
            };

            alg.ValidationPaused = () =>
            {
                PritaraEventManager.GetInstance().FireEvent(new ConnectionInterruptedEvent());
            };

            // Same split as the network-layer reset: a tool-only change resumes in place, anything
            // else requests a full restart.
            alg.ValidationReset = onlyToolsChanged =>
            {
                if (onlyToolsChanged)
                {
                    PritaraEventManager.GetInstance().FireEvent(new ResumeNetworkValidationEvent());
                    PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
                    this.ShowCollectingCounterSettings = true;

                    if (alg.CurrentValidationState != PeopleCounterAlgorithmLayer.ValidationState.END)
                    {
                        alg.ContinueValidateAlgorithmLayer();
                    }
                }
                else
                {
                    this.CallRestartNetworkValidation();
                }
            };

            // Unlike the tool-only reset above, resuming also restarts the unit check timer, even
            // when the layer is already at END.
            alg.ValidationResumed = () =>
            {
                PritaraEventManager.GetInstance().FireEvent(new ResumeNetworkValidationEvent());
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
                this.ShowCollectingCounterSettings = true;

                if (alg.CurrentValidationState != PeopleCounterAlgorithmLayer.ValidationState.END)
                {
                    alg.ContinueValidateAlgorithmLayer();
                }
                this.commsManager.StartUnitCheckTimer();
            };

            alg.StartValidateAlgorithmLayer();
        }

        private void NetworkLayerModel_ExternalSettingsChangeStartingEvent(IEnumerable<CommsObjectState> changedObjects)
        {

        }

        private void NetworkLayerModel_ExternalSettingsChangeCompleteEvent(IEnumerable<CommsObjectState> changedObjects)
        {

        }

        /// <summary>
        /// Outside validation, any added or removed device that is not a relay box forces a full
        /// restart. For example, one relay box added and nothing removed fires only
        /// ConnectionReestablishedEvent, while a relay added and one counter removed restarts.
        /// During validation the change lists are ignored.
        /// </summary>
        private void NetworkLayerModel_ConnectionReestablishedWithChangesEvent(IEnumerable<CommsObjectState> newCommsObjects, IEnumerable<CommsObjectState> removedCommsObjects)
        {
            if (!this.IsValidating())
            {
                Boolean somethingOtherThanRelayChanged = false;
                foreach (CommsObjectState cos in newCommsObjects)
                {
                    if (cos.DeviceType != DeviceTypes.RelayBox)
                    {
                        somethingOtherThanRelayChanged = true;
                    }
                }
                foreach (CommsObjectState cos in removedCommsObjects)
                {
                    if (cos.DeviceType != DeviceTypes.RelayBox)
                    {
                        somethingOtherThanRelayChanged = true;
                    }
                }

                if (somethingOtherThanRelayChanged)
                {
                    this.CallRestartNetworkValidation();
                }
                else
                {
                    PritaraEventManager.GetInstance().FireEvent(new ConnectionReestablishedEvent());
                }
            }
            // The unit check timer is restarted whether or not validation is running.
            this.commsManager.StartUnitCheckTimer();
        }

        /// <summary>
        /// During validation the reconnection is not broadcast, but the timer still restarts.
        /// </summary>
        private void NetworkLayerModel_ConnectionReestablishedEvent()
        {
            if (!this.IsValidating())
            {
                PritaraEventManager.GetInstance().FireEvent(new ConnectionReestablishedEvent());
            }
            this.commsManager.StartUnitCheckTimer();
        }

        /// <summary>
        /// Interruptions are broadcast only outside validation. The timer is not touched here.
        /// </summary>
        private void NetworkLayerModel_ConnectionInterruptedEvent()
        {
            if (!this.IsValidating())
            {
                PritaraEventManager.GetInstance().FireEvent(new ConnectionInterruptedEvent());
            }
        }

        /// <summary>
        /// Example: if the network layer is at END but no algorithm layer has been set, as on the
        /// D1 or D2 screens or while a selection is pending, this returns true.
        /// </summary>
        private Boolean IsValidating()
        {
            // Only two states count as not validating: the network layer has ended, having found a counting
            // network and the chosen algorithm layer has reached END. Every other
            // combination, including a null network layer, reports true.
            if (this.networkLayerModel != null && NetworkLayerModel.ValidationState.END == this.networkLayerModel.CurrentValidationState)
            {
                if (this.peopleCounterAlgorithmLayer == null)
                {
                    return true;
                }
                else if (PeopleCounterAlgorithmLayer.ValidationState.END == this.peopleCounterAlgorithmLayer.CurrentValidationState)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hides every dialog, removes the modal overlay and cancels queued comms tasks before
        /// firing RestartNetworkValidationEvent. The event is fired after the cancel. This class
        /// does not restart validation itself.
        /// </summary>
        private void CallRestartNetworkValidation()
        {
            PritaraEventManager.GetInstance().FireEvent(new HideAllDialogsEvent());
            PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = false });
            this.commsManager.CancelAllTaskQueues("Restart network validation");
            PritaraEventManager.GetInstance().FireEvent(new RestartNetworkValidationEvent());
        }

        /// <summary>
        /// Used as the Done handler on fatal error screens. If the user cancels the dialog, the
        /// error screen stays up.
        /// </summary>
        private void SaveDiagnosticLog()
        {
            // Configure save file dialog box
            var dlg = new SaveFileDialog();
            // Only the .iew filter is offered, and the dialog starts in the user's Personal folder
            // with an empty file name.
            dlg.DefaultExt = ".iew";
            dlg.Filter = "Diagnostic logs (.iew)|*.iew";
            dlg.FilterIndex = 1;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.FileName = String.Empty;
            // A new file name is accepted, since the file need not exist yet.
            dlg.CheckFileExists = false;

            // Call the ShowDialog method to show the dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results 
            if (result == true)
            {
                // After a file is chosen, the error screen and modal overlay are hidden. The event
                // then carries the stream opened by OpenFile. This method neither writes nor
                // closes that stream.
                this.ErrorScreenViewModel.ShowErrorScreen = false;
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = false });
                PritaraEventManager.GetInstance().FireEvent(new SaveDiagnosticLogEvent()
                {
                    FileStream = dlg.OpenFile(),
                    SaveCompleted = () => PritaraEventManager.GetInstance().FireEvent(new ConnectionDisconnectEvent()),
                    RetryHandler = () => this.SaveDiagnosticLog(),
                });
            }
        }
    }
}
