/*
 * Drives the restore dialog. It lists the connected units in LiveUnits and, once a backup file has
 * been parsed and matched against the network, the units stored in that file in RestoreUnits. The
 * user pairs one unit from each list, and the stored settings are written onto the live unit.
 * Opening through ShowDialog switches off group streams and error polling and rebuilds the live
 * list; closing switches both back on and stops LED flashing. A selection change in either list
 * goes through UnitSelectionChanged and RestoreUnitSelectionChanged, which flash the chosen unit's
 * LEDs, enable only live units compatible with the chosen file unit, and re-query RestoreCommand.
 * After a restore, ExecuteCloseDialog resets system counts if the master was restored, then fires
 * a network revalidation event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using VelriBex;
using JaldeRix.Commands;

using DetectorModel;

using CommsModel;
using UniversalModel;

using EVRONO.Windows;

namespace EVRONO
{
    public class RestoreViewModel : ViewModelBase
    {
        private CommsManager commsManager;
        private PeopleCounterAlgorithmLayer algorithmlayer;

        private bool showDialog;
        private bool hasRestoreFile;

        /// <summary>
        /// Set when a restore passes; together with restoringFromWizard it decides whether
        /// ExecuteCloseDialog does any follow-up, and that method clears it again.
        /// </summary>
        private bool hasRestoredUnit;
        /// <summary>
        /// Set by ExecuteRestore whenever the chosen live unit is the master, before the outcome is
        /// known; ExecuteCloseDialog uses it to decide whether counts are reset before validation
        /// restarts.
        /// </summary>
        private bool restoredMaster;

        private bool isSaving;

        /// <summary>
        /// Replaced by UpdateInternalState each time the dialog opens; it parses the file, checks
        /// compatibility and runs the restore, so nothing parsed earlier carries over.
        /// </summary>
        private PeopleCounterRestoreModel restoreModel;

        private bool applyIPSettings;

        /// <summary>
        /// Set by RestoreFromWizard and cleared on HideAllDialogsEvent or after the close
        /// follow-up; while set, closing resets counts with a direct command to the master instead
        /// of ResetSystemCountsEvent.
        /// </summary>
        private bool restoringFromWizard;

        /// <summary>
        /// commsManager and algorithmlayer may be null here; IsConnectedViaSerial and ShowDialog
        /// check for that, and RestoreFromWizard can replace both later.
        /// </summary>
        internal RestoreViewModel(CommsManager commsManager, PeopleCounterAlgorithmLayer algorithmlayer)
        {
            this.commsManager = commsManager;
            this.algorithmlayer = algorithmlayer;

            // Whether RestoreCommand can run comes from CanExecuteRestore, re-queried through
            // RaiseCanExecuteChanged whenever UnitSelectionChanged runs.
            RestoreCommand = new DelegateCommand(ExecuteRestore, CanExecuteRestore);
            UploadFileCommand = new DelegateCommand(ExecuteUploadFile, o => true);
            DialogClosed = new DelegateCommand(ExecuteCloseDialog, o => true);

            SettingsDifferences = new System.Collections.ObjectModel.ObservableCollection<string>();
            LiveUnits = new System.Collections.ObjectModel.ObservableCollection<UnitViewModel>();
            RestoreUnits = new System.Collections.ObjectModel.ObservableCollection<UnitViewModel>();

            // Builds LiveUnits from the connection as it is at construction; ShowDialog runs this
            // again on each open.
            UpdateInternalState();

            // A request to hide all dialogs also ends a wizard restore, so a later close does not
            // take the wizard path.
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(
                delegate(HideAllDialogsEvent payload)
                {
                    restoringFromWizard = false;
                    ShowDialog = false;
                }
            );

            // CurrentUnitsOfMeasurement only reads MainViewModel, so this forwards the global
            // change to anything bound to it here.
            PritaraEventManager.GetInstance().HandleEvent<UnitsOfMeasurementChangedEvent>(
                delegate(UnitsOfMeasurementChangedEvent payload)
                {
                    NotifyPropertyChanged("CurrentUnitsOfMeasurement");
                }
            );
            
            //Command
            HelpCommand = new DelegateCommand(
                        delegate(object o)
                        {
                            // The backing field is written directly rather than through
                            // ShowDialog, so hiding for help skips the open and close side effects
                            // (streams, polling, LED flashing, list rebuilds); DialogClosedAction
                            // restores it the same way.
                            PritaraEventManager.GetInstance().FireEvent(
                                new ShowHelpTopicEvent() 
                                { 
                                    TopicID = "help_backuprestore",
                                    DialogClosedAction = () => { showDialog = true; NotifyPropertyChanged("ShowDialog"); }
                                }
                            );

                            // Hide the restore dialog until the help dialog is complete
                            showDialog = false;
                            NotifyPropertyChanged("ShowDialog");
                        },
                        o => true);  // This command can ALWAYS execute
        }

        public ICommand HelpCommand { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<UnitViewModel> RestoreUnits { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<UnitViewModel> LiveUnits { get; set; }

        /// <summary>
        /// Assigned only in UnitSelectionChanged, to the first selected live unit or null;
        /// CanExecuteRestore, ExecuteRestore and the completion handler all read it.
        /// </summary>
        public UnitViewModel SelectedLiveUnit { get; set; }

        public int NumDifferences { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> SettingsDifferences { get; set; }

        public ICommand RestoreCommand { get; set; }
        public ICommand UploadFileCommand { get; set; }
        public ICommand DialogClosed { get; set; }

        public bool IsConnectedViaSerial
        {
            get
            {
                // False when there is no comms manager, and for any link type other than serial.
                return commsManager != null && commsManager.GetConnectionType() == CommsConnectionPoint.ConnectionType.SERIAL;
            }
        }

        public JaldeRix.UnitOfMeasurement CurrentUnitsOfMeasurement
        {
            get
            {
                return MainViewModel.CurrentUnitsOfMeasurement;
            }
        }

        public bool ApplyIPSettings
        {
            get
            {
                return applyIPSettings;
            }
            set
            {
                applyIPSettings = value;
                NotifyPropertyChanged("ApplyIPSettings");
            }
        }

        public bool ShowDialog
        {
            get
            {
                return showDialog;
            }
            set
            {
                // SetProperty is called first; the code after it runs on every set, even when the
                // value has not changed.
                this.SetProperty(ref showDialog, value, () => this.ShowDialog);

                if (showDialog)
                {
                    // Each opening starts with no file loaded, so the file units and
                    // HasRestoreFile from a previous session are discarded.
                    HasRestoreFile = false;

                    RestoreUnits.Clear();

                    if (algorithmlayer != null)
                    {
                        try
                        {
                            // A failure while switching streams off is ignored, so the dialog
                            // still opens.
                            algorithmlayer.DeviceModel.TurnOffGroupStreams();
                        }
                        catch {}
                    }

                    // Polling stays off while the dialog is up; the close branch restarts it.
                    ErrorsAndWarningsModel.GetInstance().StopPollingForErrorsAndWarnings();

                    // Rebuilds LiveUnits and replaces restoreModel, so every opening works on
                    // fresh state.
                    UpdateInternalState();
                }
                else
                {
                    if (algorithmlayer != null)
                    {
                        // Re-enable group streams
                        algorithmlayer.DeviceModel.TurnOnGroupStreams();
                    }

                    ErrorsAndWarningsModel.GetInstance().StartPollingForErrorsAndWarnings();

                    // Stops the LED flashing that UnitSelectionChanged starts; a failure on one
                    // unit is ignored so the rest are still stopped.
                    foreach (UnitViewModel lu in LiveUnits)
                    {
                        try
                        {
                            algorithmlayer.StopFlashingLEDs(lu.CommsObject);
                        }
                        catch { }
                    }
                }

                // Listeners learn the modal state on both open and close.
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent()
                {
                    Show = showDialog
                });


                // A null property name raises the change for every property, so all bindings
                // refresh after the switch.
                NotifyPropertyChanged(null);
            }
        }

        /// <summary>
        /// True from the start of ExecuteRestore until RestoreCompletionHandler runs.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return isSaving;
            }
            set
            {
                this.SetProperty(ref isSaving, value, () => this.IsSaving);
            }
        }

        /// <summary>
        /// True only after a file parses and matches the live network; it is reset on each open and
        /// on each new file pick.
        /// </summary>
        public bool HasRestoreFile
        {
            get
            {
                return hasRestoreFile;
            }
            set
            {
                this.SetProperty(ref hasRestoreFile, value, () => this.HasRestoreFile);
            }
        }

        /// <summary>
        /// The wizard supplies its own connection and layer; the flag is set before ShowDialog so
        /// the open already runs with it true.
        /// </summary>
        internal void RestoreFromWizard(CommsManager commsManager, PeopleCounterAlgorithmLayer algorithmlayer)
        {
            this.commsManager = commsManager;
            this.algorithmlayer = algorithmlayer;

            restoringFromWizard = true;

            ShowDialog = true;
        }

        /// <summary>
        /// Rebuilds LiveUnits from the comms manager in X then Y order, leaving out units whose
        /// main image build is either of the two BuildVersionValidator major builds and units whose
        /// board is ValCam. With no comms manager the list stays empty. ApplyIPSettings is switched
        /// off each time.
        /// </summary>
        private void UpdateInternalState()
        {
            LiveUnits.Clear();
            ApplyIPSettings = false;
            
            if (commsManager != null)
            {
                var lvUnits = from c in commsManager.CommsObjectsMinusTools
                              where c.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion && c.MainImage.Build != BuildVersionValidator.MajorSDIGatewayBuildVersion && c.Board != "ValCam"
                              orderby c.X, c.Y
                              select c;

                foreach (var cos in lvUnits)
                {
                    // Exclude CANIO devices from restore
                    if (cos.MainImage.Build == BuildVersionValidator.MajorCANIOBuildVersion || cos.MainImage.Build == BuildVersionValidator.MajorSDIGatewayBuildVersion || cos.Board == "ValCam")
                        continue;

                    // Y is held negated in the view model; for example, a unit at X=2, Y=3 is
                    // stored with X=2, Y=-3. Selection changes on live units go to
                    // UnitSelectionChanged.
                    LiveUnits.Add(new UnitViewModel(cos)
                    {
                        IsMaster = cos.WorldInfo.Master,
                        X = cos.X,
                        Y = -cos.Y,
                        IsSelectedChangedHandler = cvm => UnitSelectionChanged()
                    });
                }

                if (LiveUnits.Count > 0)
                {
                    LiveUnits[0].IsSelected = true;
                }
            }

            // A new model per rebuild, so parse results from an earlier file are not reused.
            restoreModel = new PeopleCounterRestoreModel();
        }

        /// <summary>
        /// Takes the first selected live unit as SelectedLiveUnit, flashes that unit's LEDs and
        /// stops them on every other live unit, clears the difference list and re-queries
        /// RestoreCommand. RestoreUnitSelectionChanged also calls it, so it runs on a selection
        /// change in either list.
        /// </summary>
        private void UnitSelectionChanged()
        {
            SelectedLiveUnit = LiveUnits.FirstOrDefault(lu => lu.IsSelected);
                        
            // Raise changed event so UI can update
            // When binding to properties on a selected item, this is needed to trigger an update whenever the selection changes
            if (SelectedLiveUnit != null)
            {
                SelectedLiveUnit.NotifyPropertyChanged(null);
            }

            // Flash LED for selected unit

            foreach (var unit in LiveUnits)
            {
                if (unit.IsSelected)
                {
                    algorithmlayer.StartFlashingLEDs(unit.CommsObject);
                }
                else
                {
                    algorithmlayer.StopFlashingLEDs(unit.CommsObject);
                }
            }

            SettingsDifferences.Clear();
            // NumDifferences is taken from the list just cleared, so it is 0 after every selection
            // change.
            NumDifferences = SettingsDifferences.Count;

            (RestoreCommand as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Lets the user pick one .irb file, parses it into fileSettings, checks the file against
        /// the live network and fills RestoreUnits. A parse failure or a network mismatch shows a
        /// one-button message instead and leaves HasRestoreFile false and RestoreUnits empty.
        /// </summary>
        private void ExecuteUploadFile(object obj)
        {
            var openFileDlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension
            openFileDlg.Filter = "Counter backup files (*.irb)|*.irb";
            openFileDlg.FilterIndex = 1;
            openFileDlg.Multiselect = false;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = openFileDlg.ShowDialog();
            if (result == true)
            {
                // Nothing is loaded unless the restore dialog is still showing when the picker
                // returns.
                if (showDialog == false)
                {
                    return;
                }

                // The old file's units are cleared and the live-unit state is refreshed before the
                // new file is read, so a failed load leaves no stale pairing.
                HasRestoreFile = false;
                RestoreUnits.Clear();
                UnitSelectionChanged();

                // Starts as FAIL, so an exception from ParseRestoreFile, swallowed by the empty
                // catch, ends in the corrupt-file branch.
                var parseResult = new PeopleCounterRestoreModel.ParseRestoreInfo() { Result = PeopleCounterRestoreModel.ParseRestoreResult.FAIL };

                List<CommsObjectState> fileSettings = new List<CommsObjectState>();

                using (var fileStream = openFileDlg.OpenFile())
                {
                    try
                    {
                        // The parser fills fileSettings; the list is read only when the result is
                        // PASS.
                        parseResult = restoreModel.ParseRestoreFile(fileStream, fileSettings);
                    }
                    catch
                    {
                    }
                }

                if (parseResult.Result == PeopleCounterRestoreModel.ParseRestoreResult.PASS)
                {
                    // Item1 tells whether the live units match the file; Item2 is text appended to
                    // the incompatible-file message.
                    Tuple<bool, string> networkMatchResult = restoreModel.ValidatePhysicalNetworkAgainstFileData(parseResult, LiveUnits.Select(lu => lu.CommsObject), fileSettings);

                    if (!networkMatchResult.Item1)
                    {
                        GlobalButtonDialogEvent gbd = new GlobalButtonDialogEvent
                        {
                            Show = true,
                            Title = Resource.RESTORE_INCOMPATIBLE_FILE_TITLE,
                            Message = Resource.RESTORE_INCOMPATIBLE_FILE_TEXT + "\r\n\r\n" + networkMatchResult.Item2,
                            LeftButtonVisibility = Visibility.Collapsed,
                            RightButtonVisibility = Visibility.Visible,
                            RightButtonIsDefault = true,
                            RightButtonText = Resource.RESTORE_BUTTON_OK,
                            RightButtonCommand = new DelegateCommand(
                                delegate(object o)
                                {
                                    // Close dialog
                                    PritaraEventManager.GetInstance().FireEvent(
                                        new GlobalButtonDialogEvent()
                                        {
                                            Show = false
                                        }
                                    );

                                    // Show restore window with no shadow behind
                                    PritaraEventManager.GetInstance().FireEvent(
                                        new ModalDialogEvent()
                                        {
                                            Show = true,
                                            Transparent = false
                                        }
                                    );
                                },
                                o =>
                                {
                                    return true;
                                }
                            )
                        };

                        PritaraEventManager.GetInstance().FireEvent(gbd);


                        // Show Window with no Shadow behind it
                        PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = true, Transparent = true });
                        // Returning here leaves HasRestoreFile false and RestoreUnits empty, so
                        // CanExecuteRestore stays false.
                        return;
                    }

                    HasRestoreFile = true;
                    
                    // File units use the same X then Y order as the live list; units whose build
                    // is the CANIO major build are left out.
                    var fileUnits = from c in fileSettings
                                  where c.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion
                              orderby c.X, c.Y
                              select c;

                    foreach (var cos in fileUnits)
                    {
                        UnitViewModel uvm = new UnitViewModel(cos);

                        uvm.IsMaster = cos.WorldInfo.Master;
                        uvm.IsEnabled = true;

                        uvm.X = cos.X;
                        uvm.Y = -cos.Y;

                        // Selection in this list goes through RestoreUnitSelectionChanged, which
                        // also re-evaluates which live units are enabled.
                        uvm.IsSelectedChangedHandler = RestoreUnitSelectionChanged;

                        RestoreUnits.Add(uvm);
                    }

                    if (RestoreUnits.Count > 0)
                    {
                        RestoreUnits[0].IsSelected = true;
                    }
                }
                else
                {
                    GlobalButtonDialogEvent gbd = new GlobalButtonDialogEvent
                    {
                        Show = true,
                        Title = Resource.RESTORE_CORRUPT_FILE_TITLE,
                        Message = Resource.RESTORE_CORRUPT_FILE_TEXT,
                        LeftButtonVisibility = Visibility.Collapsed,
                        RightButtonVisibility = Visibility.Visible,
                        RightButtonIsDefault = true,
                        RightButtonText = Resource.RESTORE_BUTTON_OK,
                        RightButtonCommand = new DelegateCommand(
                            delegate(object o)
                            {
                                // Close dialog
                                PritaraEventManager.GetInstance().FireEvent(
                                    new GlobalButtonDialogEvent()
                                    {
                                        Show = false
                                    }
                                );

                                // Show restore window with no shadow behind
                                PritaraEventManager.GetInstance().FireEvent(
                                    new ModalDialogEvent()
                                    {
                                        Show = true,
                                        Transparent = false
                                    }
                                );
                            },
                            o =>
                            {
                                return true;
                            }
                        )
                    };

                    PritaraEventManager.GetInstance().FireEvent(gbd);


                    // Show Window with no Shadow behind it
                    PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = true, Transparent = true });
                }
            }
        }

        /// <summary>
        /// Refreshes live-unit state first. When the change came from the restore list and a file
        /// unit is selected, each live unit is enabled only if AreUnitsCompatible accepts it with
        /// that file unit. A selected live unit that is now disabled loses the selection, which
        /// goes to the nearest enabled unit above it or else to the first enabled unit. If no live
        /// unit is enabled, the selection is dropped.
        /// </summary>
        private void RestoreUnitSelectionChanged(UnitViewModel changedUnit)
        {
            UnitSelectionChanged();

            // Only update when the changed unit is actually in the restore list. This allows for other objects on the page to raise this event and not cause an exception
            if (RestoreUnits.Contains(changedUnit))
            {
                UnitViewModel ru = RestoreUnits.FirstOrDefault(u => u.IsSelected);

                if (ru != null)
                {
                    foreach (UnitViewModel lu in LiveUnits)
                    {
                        // Whenever the selection changes re-evaluate to see if the equipment are still compatible
                        Tuple<bool, string> compatible = restoreModel.AreUnitsCompatible(lu.CommsObject, ru.CommsObject);
                        lu.IsEnabled = compatible.Item1;
                    }
                }
            }

            // Validate selection
            if (LiveUnits.Any(lu => lu.IsEnabled))
            {
                if (SelectedLiveUnit == null)
                {
                    // Should never happen, live units will always have something selected
                    LiveUnits[0].IsSelected = true;
                }
                else if (!SelectedLiveUnit.IsEnabled)
                {
                    SelectedLiveUnit.IsSelected = false;

                    int i;

                    // Example: live units [A, B, C] with C selected and disabled, B disabled and A
                    // enabled; the loop starts at index 1, skips B and selects A.
                    for (i = LiveUnits.IndexOf(SelectedLiveUnit) - 1; i >= 0; i--)
                    {
                        if (LiveUnits[i].IsEnabled)
                        {
                            LiveUnits[i].IsSelected = true;
                            break;
                        }
                    }

                    // Nothing enabled above the old selection, so the search falls back to the top
                    // of the list.
                    if (LiveUnits.FirstOrDefault(lu => lu.IsSelected) == null)
                    {
                        // Item above selected is not valid, so select the next available enabled item
                        foreach (UnitViewModel uvm in LiveUnits)
                        {
                            if (uvm.IsEnabled)
                            {
                                uvm.IsSelected = true;
                                break;
                            }
                        }
                    }

                }
            }
            else
            {
                // No live units can be enabled, just clear everything...
                if (SelectedLiveUnit != null)
                {
                    SelectedLiveUnit.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Closes the dialog first, then runs follow-up only if a restore passed or the wizard
        /// opened it. For a restored master, counts are reset before validation restarts. Outside
        /// the wizard this goes through ResetSystemCountsEvent, with a retry dialog on failure.
        /// From the wizard it sends the reset-stream-counts command straight to the master. In all
        /// other cases validation restarts at once.
        /// </summary>
        private void ExecuteCloseDialog(object obj)
        {
            ShowDialog = false;

            if (hasRestoredUnit || restoringFromWizard)
            {
                if (restoredMaster)
                {
                    if (!restoringFromWizard)
                    {
                        ResetSystemCounts(
                            (bool pass) =>
                            {
                                if (pass)
                                {
                                    // Restart communications
                                    VelriBex.PritaraEventManager.GetInstance().FireEvent(new RestartNetworkValidationEvent());
                                }
                                else
                                {
                                    ShowResetSystemCountsFailure();
                                }
                            }
                        );
                    }
                    else
                    {
                        DorlaTia.BlackfinCore.PeopleCounterCommands.PeopleCounterPacketEventArgs commandArgs = new DorlaTia.BlackfinCore.PeopleCounterCommands.PeopleCounterPacketEventArgs();

                        DorlaTia.BlackfinCore.PeopleCounterCommands.PeopleCounterPacketEventArgs.ReplyHandler commandHandler = null;
                        // The handler is declared as null first so the lambda can refer to itself
                        // and detach from ReplyHandlerEvent on the first reply; validation
                        // restarts whatever the reply result.
                        commandHandler = (DorlaTia.BlackfinCore.PacketEventArgs.Result result, DorlaTia.BlackfinCore.PeopleCounterCommands.PeopleCounterPacketEventArgs resultArgs) =>
                        {
                            resultArgs.ReplyHandlerEvent -= commandHandler;

                            // Restart communications
                            VelriBex.PritaraEventManager.GetInstance().FireEvent(new RestartNetworkValidationEvent());
                        };

                        commandArgs.ReplyHandlerEvent += commandHandler;

                        // Reset system counts after restoring from Wizard
                        var master = commsManager.CommsObjectsMinusTools.First(d => d.WorldInfo.Master);

                        master.CoreVbf.PeopleCounterCommands.WriteResetStreamCountsAsync(10000, commandArgs);
                    }
                }
                else
                {
                    // Restart communications
                    PritaraEventManager.GetInstance().FireEvent(new RestartNetworkValidationEvent());
                }

                // restoredMaster and hasRestoredUnit are cleared here, so a later close does not
                // repeat the follow-up.
                hasRestoredUnit = false;
                restoredMaster = false;
                restoringFromWizard = false;
            }
        }

        /// <summary>
        /// Shows an error dialog whose only button is Retry. Retry hides it and calls
        /// ResetSystemCounts again; another failure brings this dialog back, so the user can retry
        /// until the reset passes.
        /// </summary>
        private void ShowResetSystemCountsFailure()
        {
            GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent();

            errorEvent.Show = true;
            errorEvent.ErrorTitle = Resource.RESET_SYSTEM_COUNTS_FAILED_TITLE;
            errorEvent.ErrorDescription = Resource.RESET_SYSTEM_COUNTS_FAILED_MESSAGE;
            errorEvent.ErrorCode = Resource.RESET_SYSTEM_COUNTS_FAILED_CODE;

            errorEvent.ShowDoneButton = false;
            errorEvent.DoneHandler = null;

            errorEvent.ShowRetryButton = true;
            errorEvent.RetryHandler = new DelegateCommand(
                (Object obj) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });

                    ResetSystemCounts(
                            (bool pass) =>
                            {
                                if (pass)
                                {
                                    // Restart communications
                                    VelriBex.PritaraEventManager.GetInstance().FireEvent(new RestartNetworkValidationEvent());
                                }
                                else
                                {
                                    ShowResetSystemCountsFailure();
                                }
                            }
                        );
                },
                (Object canObj) => true
            );

            PritaraEventManager.GetInstance().FireEvent(errorEvent);
        }

        /// <summary>
        /// Fires ResetSystemCountsEvent and passes its pass or fail result to handler when one is
        /// given; a null handler just drops the result.
        /// </summary>
        private void ResetSystemCounts(Action<bool> handler)
        {
            ResetSystemCountsEvent resetSystemCountsEvent = new ResetSystemCountsEvent();

            resetSystemCountsEvent.CompletionHandler =
                (bool pass) =>
                {
                    if (handler != null)
                    {
                        handler(pass);
                    }
                };

            PritaraEventManager.GetInstance().FireEvent(resetSystemCountsEvent);
        }
        ///////////////////////////////////////////////////////////
        ///  Restore
        ///
        private bool CanExecuteRestore(object arg)
        {
            // Restore is allowed only when both lists have a selection and AreUnitsCompatible
            // accepts the selected live unit with the selected file unit.
            UnitViewModel ru = RestoreUnits.FirstOrDefault(u => u.IsSelected);

            if (ru == null || SelectedLiveUnit == null)
                return false;

            Tuple<bool, string> canRestore = restoreModel.AreUnitsCompatible(SelectedLiveUnit.CommsObject, ru.CommsObject);

            return canRestore.Item1;
        }

        private void ExecuteRestore(object obj)
        {
            // Relies on CanExecuteRestore having already found a selected file unit and
            // SelectedLiveUnit.
            UnitViewModel ru = RestoreUnits.FirstOrDefault(u => u.IsSelected);

            IsSaving = true;

            if (SelectedLiveUnit.IsMaster)
                restoredMaster = true;

            // ApplyIPSettings is read at this moment, so the setting at the time of the restore
            // decides whether IP settings are written.
            restoreModel.RestoreUnit(commsManager, SelectedLiveUnit.CommsObject, ru.CommsObject, RestoreCompletionHandler, ApplyIPSettings);
        }

        /// <summary>
        /// Builds one result message whose OK button hides it and re-shows the restore window, then
        /// fills in the success or failure text before showing it.
        /// </summary>
        private void RestoreCompletionHandler(CommsTaskResult result)
        {
            IsSaving = false;
            
            GlobalButtonDialogEvent gbd = new GlobalButtonDialogEvent
            {
                Show = true,
                LeftButtonVisibility = Visibility.Collapsed,
                RightButtonVisibility = Visibility.Visible,
                RightButtonIsDefault = true,
                RightButtonText = Resource.RESTORE_BUTTON_OK,
                RightButtonCommand = new DelegateCommand(
                    delegate(object o)
                    {
                        // Close dialog
                        PritaraEventManager.GetInstance().FireEvent(
                            new GlobalButtonDialogEvent()
                            {
                                Show = false
                            }
                        );

                        // Show restore window with no shadow behind
                        PritaraEventManager.GetInstance().FireEvent(
                            new ModalDialogEvent()
                            {
                                Show = true,
                                Transparent = false
                            }
                        );
                    },
                    o =>
                    {
                        return true;
                    }
                )
            };
            
            if (result == CommsTaskResult.PASS)
            {
                hasRestoredUnit = true;
                
                // The restore can move the unit, so its position is read again from the comms
                // object, with Y negated as in UpdateInternalState.
                SelectedLiveUnit.X = SelectedLiveUnit.CommsObject.X;
                SelectedLiveUnit.Y = -SelectedLiveUnit.CommsObject.Y;

                // Re-runs the compatibility pass against the still-selected file unit, because the
                // live unit's settings have changed.
                RestoreUnitSelectionChanged(RestoreUnits.FirstOrDefault(u => u.IsSelected));

                gbd.Title = Resource.RESTORE_COMPLETE_TITLE;
                gbd.Message = Resource.RESTORE_COMPLETE_TEXT;

                // Post restore units may have moved in the unit control so force a sort
                LiveUnits = new System.Collections.ObjectModel.ObservableCollection<UnitViewModel>(
                    LiveUnits.OrderBy(s => s.X).ThenBy(s => s.Y)
                );
                NotifyPropertyChanged("LiveUnits");
            }
            else
            {
                gbd.Title = Resource.RESTORE_UNSUCCESSFUL_TITLE;
                gbd.Message = Resource.RESTORE_UNSUCCESSFUL_TEXT;
            }

            PritaraEventManager.GetInstance().FireEvent(gbd);

            // Show Window with no Shadow behind it
            PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = true, Transparent = true });
        }
    }
}
