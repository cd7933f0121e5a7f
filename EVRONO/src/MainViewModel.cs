/*
 * Root view model for the setup tool's main window. The constructor builds the long-lived child
 * view models, wires the menu commands, and subscribes to global events through
 * PritaraEventManager. StartNetworkValidation hands a CommsManager to the wizard, which later
 * calls back into NetworkValidationComplete with the algorithm layer and network model. That
 * callback builds the device-dependent view models, starts warning polling and groundplane
 * streams, and shows the menu; RestartNetworkValidation undoes that and runs validation again. The
 * stopSaveDiagnosticLog flag is set by connection and restart events and read when a
 * diagnostic-log download finishes, to choose which dialog follows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Pritara.ApiExtensions;
using JaldeRix;
using JaldeRix.Commands;
using VelriBex;
using Resource = EVRONO.Windows.Resource;
using PeopleCounterModel;
using CommsModel;
using UniversalModel;

namespace EVRONO
{
    /// <summary>
    /// Fields set in the constructor live for the whole window. The tuning, warnings, installation,
    /// backup and restore view models are rebuilt on every completed network validation and are
    /// null before the first one, apart from the restore view model.
    /// </summary>
    public sealed class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance shares one unit setting. The setter broadcasts a change event
        /// on each assignment.
        /// </summary>
        static UnitOfMeasurement currentUnitsOfMeasurement;

        readonly MainWizardViewModel mainWizardViewModel;
        readonly GroundplaneViewModel groundplaneViewModel;
        readonly GlobalDialogsViewModel globalDialogsViewModel;
        readonly CommsFailureViewModel commsFailureViewModel;
        readonly MenuViewModel menuViewModel;
        
        /// <summary>
        /// True while the connection is interrupted or validation is restarting. The diagnostic-log
        /// completion callback reads it to pick between the interrupted path and the normal success
        /// or retry dialogs.
        /// </summary>
        bool stopSaveDiagnosticLog;

        /// <summary>
        /// Null until NetworkValidationComplete first runs. StopAllComms and NumberOfToolsConnected
        /// check for null before using it.
        /// </summary>
        PeopleCounterAlgorithmLayer peopleCounterAlgorithmLayer;

        /// <summary>
        /// Starts true so the modal background covers the window during validation;
        /// NetworkValidationComplete clears it.
        /// </summary>
        bool showModalBackground = true;
        /// <summary>
        /// Only 1 (opaque) and 0 (transparent) are assigned in this class; 0 is used while a global
        /// button or error dialog is showing.
        /// </summary>
        double modalOpacity = 1;
        string version = string.Empty;

        /// <summary>
        /// These stay null until NetworkValidationComplete assigns them. The menu commands that
        /// dereference them only become reachable once MenuViewModel.ShowMenu is set true at the
        /// end of that method.
        /// </summary>
        InstallationDialogParentViewModel installationSettingsViewModel;
        BackupViewModel backupViewModel;
        TuningSettingsViewModel tuningSettingsViewModel;
        WarningsViewModel warningsViewModel;
        HelpViewModel helpViewModel;
        RestoreViewModel restoreViewModel;
        bool showFatalCommsModal;
        string remoteConnectionAddress;

        public MainViewModel()
        {
            // The wizard needs a RestoreViewModel at construction, so one is made here with null
            // arguments. It must be assigned before the next line, which reads it back through the
            // RestoreViewModel property.
            this.restoreViewModel = new RestoreViewModel(null, null);
            this.mainWizardViewModel = new MainWizardViewModel(RestoreViewModel);
            this.groundplaneViewModel = new GroundplaneViewModel();
            // The menu receives the groundplane's path-map callbacks and SaveTamperSettings, so
            // the groundplane must already exist.
            this.menuViewModel = new MenuViewModel(this.groundplaneViewModel.ShowPathMapsChanged, this.groundplaneViewModel.ResetPathMapsChanged, this.SaveTamperSettings);
            this.helpViewModel = new HelpViewModel();
            this.commsFailureViewModel = new CommsFailureViewModel();

            // ShowWarningsDialog dereferences warningsViewModel, which exists only after
            // validation completes.
            this.groundplaneViewModel.GroundPlaneWarningsIndicatorViewModel.ClickHandler = () => this.ShowWarningsDialog();
            this.menuViewModel.Warnings = new DelegateCommand((o) =>
            {
                this.menuViewModel.ShowMenuOptions = false;
                ShowWarningsDialog();    
            }, (o) => { return true; });

            this.globalDialogsViewModel = new GlobalDialogsViewModel();

            // A transparent request maps to opacity 0; any other request maps to opacity 1, with
            // visibility taken from Show.
            PritaraEventManager.GetInstance().HandleEvent<ModalDialogEvent>((payload) =>
            {
                this.ShowModalBackground = payload.Show;
                this.ModalOpacity = payload.Transparent ? 0 : 1;
            });

            PritaraEventManager.GetInstance().HandleEvent<RestartNetworkValidationEvent>((payload) =>
            {
                RestartNetworkValidation();
            });

            PritaraEventManager.GetInstance().HandleEvent<SaveDiagnosticLogEvent>((payload) =>
            {
                SaveDiagnosticLog(payload.FileStream, payload.SaveCompleted, payload.RetryHandler);
            });

            // Hides the modal background and the global button dialog by firing events. The first
            // of these is handled by this same class's ModalDialogEvent subscription above.
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) =>
            {
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = false });
                PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent
                {
                    Show = false
                });
            });

            // After a reconnect, the tool count bindings are refreshed, warning polling and both
            // groundplane streams are restarted, and the interrupted state set by
            // ConnectionInterruptedEvent is cleared.
            PritaraEventManager.GetInstance().HandleEvent<ConnectionReestablishedEvent>((payload) =>
            {
                this.NotifyPropertyChanged("NumberOfToolsConnected");
                this.NotifyPropertyChanged("HasToolsConnected");

                ErrorsAndWarningsModel.GetInstance().StartPollingForErrorsAndWarnings();
                this.groundplaneViewModel.TurnOnTargetStreams();
                this.groundplaneViewModel.TurnOnWarmupStream();
                
                // Clearing the flag lets a diagnostic-log download that finishes after the
                // reconnect show the normal success or retry dialogs.
                this.stopSaveDiagnosticLog = false;
                this.GlobalDialogsViewModel.GlobalButtonModalOpacity = 1;
            });

            // Only requests aimed at RestoreViewModel are handled here; show requests for other
            // dialog types are ignored by this handler.
            PritaraEventManager.GetInstance().HandleEvent<ShowDialogEvent>((payload) =>
            {
                if (payload.DialogType == typeof(RestoreViewModel))
                {
                    this.RestoreViewModel.ShowDialog = payload.Show;
                }
            });

            // Marks the connection as interrupted. A diagnostic-log download that then fails shows
            // only the plain error dialog, and the global button modal is made transparent.
            PritaraEventManager.GetInstance().HandleEvent<ConnectionInterruptedEvent>((payload) =>
            {
                this.stopSaveDiagnosticLog = true;
                this.GlobalDialogsViewModel.GlobalButtonModalOpacity = 0;
            });

            // Used as the Retry button of the warnings failure dialog in GetWarningsResult. It
            // closes that error dialog, shows the collecting dialog again, and reissues the
            // request with the same callback, so a second failure opens the dialog again.
            this.RetryGetWarnings = new DelegateCommand(o =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
                PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent() { Show = true });
                ErrorsAndWarningsModel.GetInstance().RequestErrorsAndWarnings(this.GetWarningsResult);
            }, o => true);

            // Each menu command closes the options list first and then opens its dialog through
            // the view model created in NetworkValidationComplete.
            this.MenuViewModel.Tuning = new DelegateCommand((o) =>
            {
                this.MenuViewModel.ShowMenuOptions = false;
                this.TuningSettingsViewModel.ShowTuningSettings = true;    
            }, (o) => { return true; });

            this.MenuViewModel.Help = new DelegateCommand((o) =>
            {
                this.MenuViewModel.ShowMenuOptions = false;
                this.HelpViewModel.ShowDialog = true;    
            }, (o) => { return true; });

            this.MenuViewModel.InstallationSettings = new DelegateCommand((o) =>
            {
                this.MenuViewModel.ShowMenuOptions = false;
                this.InstallationSettingsViewModel.ShowDialog = true;
            }, (o) => { return true; });

            this.MenuViewModel.Backup = new DelegateCommand((o) =>
            {
                this.MenuViewModel.ShowMenuOptions = false;
                this.BackupViewModel.ShowBackup = true;
            }, (o) => { return true; });

            Assembly current = Assembly.GetExecutingAssembly();
            var name = new AssemblyName(current.FullName);
            Version v = name.Version; 
            this.Version = "v" + v.ToString();
        }

        public static UnitOfMeasurement CurrentUnitsOfMeasurement
        {
            get
            {
                return currentUnitsOfMeasurement;
            }
            set
            {
                currentUnitsOfMeasurement = value;
                PritaraEventManager.GetInstance().FireEvent(new UnitsOfMeasurementChangedEvent());
            }
        }

        /// <summary>
        /// The setter also raises ApplicationTitle, because that title is computed from this value
        /// and has no setter of its own.
        /// </summary>
        public string RemoteConnectionAddress
        {
            get
            {
                return this.remoteConnectionAddress;
            }
            set
            {
                this.remoteConnectionAddress = value;
                this.NotifyPropertyChanged("RemoteConnectionAddress");
                this.NotifyPropertyChanged("ApplicationTitle");
            }
        }

        /// <summary>
        /// A null or empty address gives just the base title. An address of "host1" gives the base
        /// title followed by " - host1".
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                var sb = new System.Text.StringBuilder("People Counter Setup Tool");
                if (!string.IsNullOrEmpty(RemoteConnectionAddress))
                {
                    sb.Append(" - ");
                    sb.Append(RemoteConnectionAddress);
                }

                return sb.ToString();
            }
        }

        public ICommand RetryGetWarnings { get; set; }

        public string Version
        {
            get { return this.version; }
            private set
            {
                this.version = value;
                this.NotifyPropertyChanged("Version");
            }
        }

        /// <summary>
        /// Does nothing before the first completed validation. Otherwise it stops group streams,
        /// then warning polling, then cancels outstanding comms tasks with the reason "Shutdown".
        /// </summary>
        internal void StopAllComms()
        {
            if (this.peopleCounterAlgorithmLayer != null && this.peopleCounterAlgorithmLayer.DeviceModel != null)
            {
                this.peopleCounterAlgorithmLayer.DeviceModel.TurnOffGroupStreams();
                ErrorsAndWarningsModel.GetInstance().StopPollingForErrorsAndWarnings();
                this.peopleCounterAlgorithmLayer.CancelAllCommsTasks("Shutdown");
            }
        }

        /// <summary>
        /// The comms manager is stored on the wizard before validation starts. Later code reads it
        /// back from there, including RestartNetworkValidation, SaveDiagnosticLog and
        /// NumberOfToolsConnected.
        /// </summary>
        internal void StartNetworkValidation(CommsManager commsManager)
        {
            mainWizardViewModel.ShowCollectingCounterSettings = true;
            mainWizardViewModel.CommsManagerInstance = commsManager;
            mainWizardViewModel.StartNetworkValidation(NetworkValidationComplete);
        }

        /// <summary>
        /// Tears down what NetworkValidationComplete set up, then runs validation again with the
        /// comms manager already stored on the wizard.
        /// </summary>
        internal void RestartNetworkValidation()
        {
            // Polling and streams are stopped before the algorithm layer is cleared from the
            // groundplane.
            ErrorsAndWarningsModel.GetInstance().StopPollingForErrorsAndWarnings();
            this.groundplaneViewModel.TurnOffTargetStreams();
            this.groundplaneViewModel.TurnOffWarmupStream();
            this.groundplaneViewModel.AlgorithmLayerModel = null;
            this.GroundplaneViewModel.ShowGroundPlaneRightPanel = false;
            // The path-map handler is removed here because NetworkValidationComplete adds it
            // again. Without the removal, UpdatePathMapData would run once more for each restart
            // on every data set.
            if (this.peopleCounterAlgorithmLayer != null && peopleCounterAlgorithmLayer.DeviceModel != null && peopleCounterAlgorithmLayer.DeviceModel.PathMapModel != null)
            {
                this.peopleCounterAlgorithmLayer.DeviceModel.PathMapModel.PollingEnabled = false;
                this.peopleCounterAlgorithmLayer.DeviceModel.PathMapModel.GotPathmapDataSetHandler -= this.GroundplaneViewModel.UpdatePathMapData;
            }

            this.NotifyPropertyChanged("GroundplaneViewModel");
            this.MenuViewModel.ShowMenu = false;

            PritaraEventManager.GetInstance().FireEvent(new GlobalWaitingDialogEvent() { Show = false });
            // Marks the session as interrupted, so an in-flight diagnostic-log download that then
            // fails gets only the plain error dialog, and the opaque modal background covers the
            // window until validation completes again.
            this.stopSaveDiagnosticLog = true;
            this.ModalOpacity = 1;

            this.ShowModalBackground = true;

            mainWizardViewModel.ShowCollectingCounterSettings = true;
            mainWizardViewModel.StartNetworkValidation(NetworkValidationComplete);
        }

        /// <summary>
        /// Runs when the wizard finishes validation, on both the first run and restarts. Each call
        /// builds fresh device-dependent view models; the notifications at the end make bindings
        /// pick up the new instances.
        /// </summary>
        private void NetworkValidationComplete(PeopleCounterAlgorithmLayer alg, NetworkLayerModel netModel)
        {
            this.peopleCounterAlgorithmLayer = alg;

            tuningSettingsViewModel = new TuningSettingsViewModel(this.peopleCounterAlgorithmLayer);
            tuningSettingsViewModel.HelpCommand = new DelegateCommand((o) =>
            {
                // The help topic is opened without re-showing the global modal when help closes.
                PritaraEventManager.GetInstance().FireEvent(new ShowHelpTopicEvent() { TopicID = "help_tuningsettings", ShowGlobalModalOnClose = false });
            }, (o) => { return true; });

            this.warningsViewModel = new WarningsViewModel(this.peopleCounterAlgorithmLayer);

            installationSettingsViewModel = new InstallationDialogParentViewModel(this.peopleCounterAlgorithmLayer);

            // This replaces the placeholder, for the wizard too, so bindings need the change
            // notification that follows. Without it they would keep pointing at the null-backed
            // instance.
            this.restoreViewModel = new RestoreViewModel(this.mainWizardViewModel.CommsManagerInstance, alg);
            this.mainWizardViewModel.RestoreViewModel = this.restoreViewModel;
            this.NotifyPropertyChanged("RestoreViewModel");

            backupViewModel = new BackupViewModel(this.peopleCounterAlgorithmLayer);

            // Polling starts before the groundplane gets its models and streams, mirroring the
            // reverse order in RestartNetworkValidation.
            ErrorsAndWarningsModel.GetInstance().StartPollingForErrorsAndWarnings();

            groundplaneViewModel.NetworkModel = netModel;
            groundplaneViewModel.AlgorithmLayerModel = alg;
            groundplaneViewModel.TurnOnTargetStreams();
            groundplaneViewModel.TurnOnWarmupStream();
            if (this.peopleCounterAlgorithmLayer.DeviceModel.PathMapModel != null)
            {
                // Subscribed only when a path-map model exists. RestartNetworkValidation removes
                // the same handler under the same null checks.
                this.peopleCounterAlgorithmLayer.DeviceModel.PathMapModel.GotPathmapDataSetHandler += this.GroundplaneViewModel.UpdatePathMapData;
            }

            // Takes the address of the first connection, so at least one connection must exist
            // here. Setting it also refreshes the window title.
            this.RemoteConnectionAddress = JaldeRix.ConnectionManager.Instance.Connections[0].RemoteAddress;
            
            this.ShowModalBackground = false;
            this.GroundplaneViewModel.ShowGroundPlaneRightPanel = true;

            this.MenuViewModel.AlgorithmLayer = alg;
            this.MenuViewModel.ShowMenu = true;

            var boardType = this.peopleCounterAlgorithmLayer.GroupModel.Master.Board;

            // IP settings are offered only when the comms link is IP and the master board reports
            // one of the four listed IP board names. Otherwise the flag keeps whatever value the
            // new instance starts with.
            if (this.mainWizardViewModel.CommsManagerInstance.GetConnectionType() == CommsConnectionPoint.ConnectionType.IP)
            {
                if (boardType == "IP" || boardType == "Video IP Master" || boardType == "IP Master" || boardType == "IP (Unverified)")
                {
                    this.installationSettingsViewModel.DisplayIPConfigSettings = true;
                }
            }

            // IO settings appear if the device is IO-capable or its relay has at least one
            // counter. For example, a relay with two counters on a device that is not IO-capable
            // still gives true.
            this.installationSettingsViewModel.DisplayIOConfigSettings = (this.peopleCounterAlgorithmLayer.DeviceModel.CanIOCapable || this.peopleCounterAlgorithmLayer.DeviceModel.Relay.RelayCounters.Count > 0);
            this.installationSettingsViewModel.DisplayBluetoothConfigSettings = this.peopleCounterAlgorithmLayer.DeviceModel.BluetoothCapable;

            // A completed validation clears the interrupted state and restores the global button
            // modal opacity, as a reconnect does.
            this.stopSaveDiagnosticLog = false;
            this.GlobalDialogsViewModel.GlobalButtonModalOpacity = 1;

            this.NotifyPropertyChanged("GroundplaneViewModel");
            this.NotifyPropertyChanged("TuningSettingsViewModel");
            this.NotifyPropertyChanged("WarningsViewModel");
            this.NotifyPropertyChanged("InstallationSettingsViewModel");
            this.NotifyPropertyChanged("NumberOfToolsConnected");
            this.NotifyPropertyChanged("HasToolsConnected");
        }

        /// <summary>
        /// Hides any open warnings view and shows the collecting dialog. The result arrives
        /// asynchronously in GetWarningsResult.
        /// </summary>
        private void ShowWarningsDialog()
        {
            this.warningsViewModel.ShowWarningsView = false;
            PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent() { Show = true });
            ErrorsAndWarningsModel.GetInstance().RequestErrorsAndWarnings(this.GetWarningsResult);
        }

        /// <summary>
        /// Both the collecting and error dialogs are closed first, whatever the outcome. On success
        /// the modal background and the warnings view are shown with the received model; on failure
        /// an error dialog offers RetryGetWarnings.
        /// </summary>
        private void GetWarningsResult(bool result, WarningsModel model)
        {
            PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent() { Show = false });
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
            if (result)
            {
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = true });
                this.warningsViewModel.ShowWarningsView = true;
                this.warningsViewModel.WarningsModel = model;
            }
            else
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent()
                {
                    Show = true,
                    ErrorTitle = Resource.GET_WARNINGS_FAIL_TITLE,
                    ErrorDescription = Resource.GET_WARNINGS_FAIL_DESCRIPTION,
                    ErrorCode = Resource.GET_WARNINGS_FAIL_CODE,
                    ShowRetryButton = true,
                    RetryHandler = this.RetryGetWarnings,
                });
            }
        }

        /// <summary>
        /// Called by the menu. When enable is true it creates the tamper register on the device;
        /// when false it asks before deleting the register, and only if no countline depends on it.
        /// </summary>
        private void SaveTamperSettings(bool enable)
        {
            if (enable)
            {
                var result = this.groundplaneViewModel.AlgorithmLayerModel.DeviceModel.CreateTamperRegister(MainViewModel.tamperRegisterName);
                // On failure only a Done button is offered, and it just closes the dialog. The
                // countlines are not saved back.
                if (result.Item1 == false)
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent()
                    {
                        Show = true,
                        ErrorTitle = Resource.ENABLE_TAMPER_FAILED_TITLE,
                        ErrorDescription = Resource.ENABLE_TAMPER_FAILED_DESC,
                        ErrorCode = Resource.ENABLE_TAMPER_FAILED_CODE,
                        ShowRetryButton = false,
                        ShowDoneButton = true,
                        DoneHandler = new DelegateCommand((obj) => { PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false }); }, (canobj) => { return true; })
                    });
                    return;
                }
                else
                {
                    // The countlines are saved only after the register was created.
                    this.GroundplaneViewModel.GroundPlaneCountsViewModel.SaveBackCountlines(false, null);
                }
            }
            else
            {
                // When countlines depend on the tamper register, nothing is shown and nothing is
                // removed.
                if (this.GroundplaneViewModel.GroundPlaneCountsViewModel.AreThereDependenciesOnTheTamperRegister() == false)
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent()
                    {
                        Show = true,
                        Title = Resource.REGISTER_DELETE_CONFIRM_TITLE,
                        Message = Resource.REGISTER_DELETE_CONFIRM_DESCRIPTION,
                        LeftButtonText = Resource.BUTTON_CONFIRM_YES,
                        RightButtonText = Resource.BUTTON_CONFIRM_NO,
                        LeftButtonIsDefault = true,
                        RightButtonIsCancel = true,
                        RightButtonCommand = new DelegateCommand(o => PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false }), o => true),
                        LeftButtonCommand = new DelegateCommand(o =>
                        {
                            PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });
                            // The register is matched by both type and name, so a tamper counter
                            // with another name is left alone. If none matches, the Yes button
                            // only closes the dialog.
                            var tamperRegister = this.groundplaneViewModel.AlgorithmLayerModel.DeviceModel.Counters.Counters.FirstOrDefault(t => t.CounterType == AvailableCounterTypes.TAMPER && t.CounterName == tamperRegisterName);
                            if (tamperRegister != null)
                            {
                                this.groundplaneViewModel.AlgorithmLayerModel.DeviceModel.RemoveCounterAndAssociatedEntities(tamperRegister);
                                this.GroundplaneViewModel.GroundPlaneCountsViewModel.SaveBackCountlines(true, null);
                            }
                        }, o => true),
                    });
                }
            }
        }

        /// <summary>
        /// Start saving the diagnostic log to the given file stream
        /// </summary>
        /// <param name="fileStream">The stream to write the diagnostic log to.  It will be closed when this method finishes with it.</param>
        /// <param name="saveCompleted">Action called when operation completed or failed</param>
        /// <param name="retryHandler">The retry handler for continuing the save</param>
        private void SaveDiagnosticLog(Stream fileStream, Action saveCompleted, Action retryHandler)
        {
            // Clears any button dialog and resets the interrupted flag before the download starts.
            // A ConnectionInterruptedEvent or a restart during the download sets it again.
            PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent{ Show = false });
            this.ModalOpacity = 1;
            this.stopSaveDiagnosticLog = false;

            PritaraEventManager.GetInstance().FireEvent(new GlobalWaitingDialogEvent() { Message = Resource.SAVING_DIAGNOSTIC_LOG, Show = true });

            ErrorsAndWarningsModel.GetInstance().DownloadAndSaveDiagnosticLog(mainWizardViewModel.CommsManagerInstance, mainWizardViewModel.CommsManagerInstance.CommsObjects, fileStream, (pass) =>
            {
                // The stream is flushed and closed on both outcomes before any dialog appears, so
                // the file is complete whether or not the user dismisses the dialog.
                fileStream.Flush();
                fileStream.Close();

                PritaraEventManager.GetInstance().FireEvent(new GlobalWaitingDialogEvent() { Show = false });

                // In the interrupted state a successful download shows no dialog; a failed one
                // shows a single OK dialog. Neither saveCompleted nor retryHandler is called on
                // this path.
                if (this.stopSaveDiagnosticLog)
                {
                    // if FORCE QUIT (Ex:  Power removed) the download fails with a timeout
                    // stopSaveDiagnosticLog flag set
                    if (!pass)
                    {
                        this.ModalOpacity = 0;
                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent()
                        {
                            Show = true,
                            Title = Resource.DIAGNOSTIC_LOG_ERROR_TITLE,
                            Message = Resource.DIAGNOSTIC_LOG_ERROR_DESC,
                            LeftButtonVisibility = Visibility.Collapsed,
                            RightButtonText = Resource.BUTTONTEXT_OK,
                            RightButtonIsDefault = true,
                            Height = 30,
                            RightButtonCommand = new DelegateCommand((o) =>
                            {
                                this.ModalOpacity = 1;
                                PritaraEventManager.GetInstance().FireEvent( new GlobalButtonDialogEvent() { Show = false });  
                            }, (o) => { return true; })
                        });
                    }
                }
                else
                {
                    // Made transparent while the result dialog is up; each dialog button sets it
                    // back to 1.
                    this.ModalOpacity = 0;

                    // SaveMode or Retry mode
                    if (pass)
                    {
                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent()
                        {
                            Show = true,
                            Title = Resource.DIAGNOSTIC_LOG_SUCCESS_TITLE,
                            Message = Resource.DIAGNOSTIC_LOG_SUCCESS_DESCRIPTION,
                            LeftButtonVisibility = Visibility.Collapsed,
                            RightButtonText = Resource.BUTTONTEXT_OK,
                            RightButtonIsDefault = true,
                            Height = 30,
                            RightButtonCommand = new DelegateCommand((o) =>
                            {
                                this.ModalOpacity = 1;
                                PritaraEventManager.GetInstance().FireEvent( new GlobalButtonDialogEvent() { Show = false});  

                                // saveCompleted runs only after the user dismisses the success
                                // dialog or picks Done on the failure dialog.
                                if (saveCompleted != null)
                                {
                                    saveCompleted();
                                }
                            }, (o) => { return true; })
                        });
                    }
                    else
                    {
                        PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent()
                        {
                            ErrorTitle = Resource.DIAGNOSTIC_LOG_ERROR_TITLE,
                            ErrorCode = Resource.DIAGNOSTIC_LOG_ERROR_CODE,
                            ErrorDescription = Resource.DIAGNOSTIC_LOG_ERROR_DESC,
                            ShowDoneButton = true,
                            ShowRetryButton = true,
                            DoneHandler = new DelegateCommand((o) =>
                            {
                                this.ModalOpacity = 1;
                                PritaraEventManager.GetInstance().FireEvent( new GlobalErrorDialogEvent() { Show = false});  

                                if (saveCompleted != null)
                                {
                                    saveCompleted();
                                }
                            }, (o) => { return true; }),
                            RetryHandler = new DelegateCommand((o) =>
                            {
                                this.ModalOpacity = 1;
                                PritaraEventManager.GetInstance().FireEvent( new GlobalErrorDialogEvent() { Show = false});  

                                // Retry closes the error dialog and passes control back to the
                                // caller's handler. This method does not restart the download
                                // itself.
                                if (retryHandler != null)
                                {
                                    retryHandler();
                                }
                            }, (o) => { return true; }),
                            Show = true
                        });
                    }
                }
            });
        }

        public HelpViewModel HelpViewModel
        {
            get { return this.helpViewModel; }
        }

        public RestoreViewModel RestoreViewModel
        {
            get { return this.restoreViewModel; }
        }

        public GlobalDialogsViewModel GlobalDialogsViewModel
        {
            get { return this.globalDialogsViewModel; }
        }

        public CommsFailureViewModel CommsFailureViewModel
        {
            get { return this.commsFailureViewModel; }
        }

        public MenuViewModel MenuViewModel
        {
            get { return this.menuViewModel; }
        }

        public bool HasToolsConnected
        {
            get { return this.NumberOfToolsConnected >= 1; }
        }

        /// <summary>
        /// Returns 0 until a validation has completed and the wizard holds a comms manager. After
        /// that it is the layer's ToolsConnected plus one; for example, 2 gives 3. So
        /// HasToolsConnected is true whenever both objects exist.
        /// </summary>
        public int NumberOfToolsConnected
        {
            get 
            {
                if (this.peopleCounterAlgorithmLayer == null || mainWizardViewModel.CommsManagerInstance == null)
                    return 0;

                return this.peopleCounterAlgorithmLayer.ToolsConnected + 1; 
            }
        }

        public bool ShowFatalCommsModal
        {
            get { return this.showFatalCommsModal; }
            // Also raises NumberOfToolsConnected, so bindings re-read the count when the fatal
            // modal toggles.
            set 
            {
                this.showFatalCommsModal = value;
                this.NotifyPropertyChanged("ShowFatalCommsModal");
                this.NotifyPropertyChanged("NumberOfToolsConnected");
            }
        }

        public MainWizardViewModel WizardViewModel
        {
            get { return this.mainWizardViewModel; }
        }
        public GroundplaneViewModel GroundplaneViewModel
        {
            get { return this.groundplaneViewModel; }
        }

        public InstallationDialogParentViewModel InstallationSettingsViewModel
        {
            get { return this.installationSettingsViewModel; }
        }

        public BackupViewModel BackupViewModel
        {
            get { return this.backupViewModel; }
        }

        public TuningSettingsViewModel TuningSettingsViewModel
        {
            get { return this.tuningSettingsViewModel; }
        }

        public WarningsViewModel WarningsViewModel
        {
            get { return this.warningsViewModel; }
        }

        public bool ShowModalBackground
        {
            get { return this.showModalBackground; }
            set
            {
                this.showModalBackground = value;
                this.NotifyPropertyChanged("ShowModalBackground");
            }
        }

        public double ModalOpacity
        {
            get { return this.modalOpacity; }
            set
            {
                this.modalOpacity = value;
                this.NotifyPropertyChanged("ModalOpacity");
            }
        }

        /// <summary>
        /// The same name is used to create the register and to find it for deletion; a register
        /// created under another name would not be found.
        /// </summary>
        private static string tamperRegisterName = "Tamper";
    }
}
