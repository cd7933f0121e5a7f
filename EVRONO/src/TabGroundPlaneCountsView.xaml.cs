/*
 * Drives the register list of the counts tab: it builds one RegisterViewModel per enabled counter
 * or count line on the unit, lets the user add, edit and delete entries, and shows user or system
 * count values. The AlgorithmLayer setter must run before most members, because PopulateRegisters
 * reads its device and group models and creates the CountValuesModel that AboutToShow, the reset
 * commands and the event handlers use. Confirmed deletes and older-build adds end in
 * SaveBackCountlines, which writes the settings to the unit and, on success, fires
 * CounterSettingsUpdateEvent, which this view model handles by rebuilding the list. Dialogs are
 * opened and closed only by firing events on the shared event manager, with DelegateCommands
 * carrying the user's answer back.
 */
#region Usings

using JaldeRix.Commands;
using VelriBex;
using EVRONO.Windows;
using PeopleCounterModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using UniversalModel;

#endregion

namespace EVRONO
{
    /// <summary>
    /// Expects its owner to set AlgorithmLayer and EditBasicRegisterHandler and to call AboutToShow
    /// before the tab is shown.
    /// </summary>
    public class GroundPlaneCountsViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor and exposed to the view as AddRegisterViewModel; the
        /// AlgorithmLayer setter passes each new layer on to it.
        /// </summary>
        private readonly AddRegisterViewModel addRegisterViewModel;
        /// <summary>
        /// Null until the AlgorithmLayer setter runs; CanClickAddLine treats null as allowed, while
        /// the other members dereference it.
        /// </summary>
        private PeopleCounterAlgorithmLayer algorithmLayer;
        /// <summary>
        /// Rebuilt by every PopulateRegisters call and null before the first; it supplies the
        /// per-register values and carries out user offset and system count resets.
        /// </summary>
        private CountValuesModel countValesModel;
        /// <summary>
        /// Built once so that every system count reset started here, whether from the reset button,
        /// a retry or a save, reports back to ResetSystemCountsCompleted.
        /// </summary>
        private Action<bool> resetSystemCountCallback;

        #endregion

        #region Constructor

        ///<summary>
        /// Initializes a new instance of the <see cref="GroundPlaneCountsViewModel"/> class.
        ///</summary>
        public GroundPlaneCountsViewModel()
        {
            // algorithmLayer is still null at this point; the AlgorithmLayer setter later passes
            // the real layer to this view model.
            this.addRegisterViewModel = new AddRegisterViewModel(this.algorithmLayer);

            // Whether AddLine is enabled is re-evaluated through RaiseCanExecuteChanged after
            // settings updates, in AboutToShow and after each add.
            this.AddLine = new DelegateCommand(new Action<object>(this.AddLineClicked), CanClickAddLine);

            this.ResetCounts = new DelegateCommand(new Action<object>(this.ResetCountsClicked), this.CanClickResetCounts);
            
            // Used as the retry action of the dialog shown when a count line write fails; it
            // repeats the save with the arguments stored at the failure.
            this.RetryCountlineWrite = new DelegateCommand(this.ExecuteRetryCountlineSave, this.CanExecuteRetryCountlineSave);

            // Retry and Done are handed to the error dialogs; Retry repeats a failed system count
            // reset, and Done only hides the error dialog.
            this.RetryButton = new DelegateCommand((obj) => { this.ExecuteRetry(obj); }, (obj) => { return true; });
            
            this.DoneButton = new DelegateCommand((obj) => { this.ExecuteDone(obj); }, (obj) => { return true; });

            // populate the count types available...
            this.CountTypes = new List<CountType>
            {
                new CountType { Identity = Resource.COUNTTYPE_USER, Type = CountEnum.USER},
                new CountType { Identity = Resource.COUNTTYPE_SYSTEM, Type = CountEnum.SYSTEM}
            };

            this.contextMenuSettings = new DelegateCommand(this.ContextMenuSettingsClicked, this.CanClickSettingsConextMenu);

            this.Registers = new ObservableCollection<RegisterViewModel>();

            // SaveBackCountlines fires this event after a passed write, so every successful save
            // rebuilds the register list and re-evaluates AddLine, whose limit depends on the free
            // and custom counters.
            PritaraEventManager.GetInstance().HandleEvent<CounterSettingsUpdateEvent>((CounterSettingsUpdateEvent payload) =>
            {
                this.PopulateRegisters();

                (this.AddLine as DelegateCommand).RaiseCanExecuteChanged();
            });

            // A restore that ends asks for the system counts to be reset; its handler runs when
            // the unit has answered.
            PritaraEventManager.GetInstance().HandleEvent<ResetSystemCountsEvent>((ResetSystemCountsEvent payload) =>
            {
                // Uses the CountValuesModel from the last PopulateRegisters and hands the event's
                // own completion handler through, so the reply goes to the code that fired the
                // event rather than to ResetSystemCountsCompleted.
                this.countValesModel.ResetSystemCounts(payload.CompletionHandler);
            });

            this.resetSystemCountCallback = new Action<bool>(this.ResetSystemCountsCompleted);
            
            this.NotifyPropertyChanged(null);
        }

        #endregion

        #region Public Properties

        ///<summary>
        /// Gets the CountTypes.
        ///</summary>
        public List<CountType> CountTypes { get; private set; }

        ///<summary>
        /// Gets or sets the RetryButton.
        ///</summary>
        public ICommand RetryButton { get; set; }

        ///<summary>
        /// Gets or sets the DoneButton.
        ///</summary>
        public ICommand DoneButton { get; set; }

        /// <summary>
        /// Starts as USER; the ShowSystemCounts binding and ResetCountsClicked both follow it.
        /// </summary>
        private CountEnum selectedCountType = CountEnum.USER;
        ///<summary>
        /// Gets or sets the SelectedCountType.
        ///</summary>
        public CountEnum SelectedCountType
        {
            get
            {
                return this.selectedCountType;
            }
            set
            {
                this.selectedCountType = value;
                // Only ShowSystemCounts is announced here, so callers that change this property
                // must raise SelectedCountType themselves, as AboutToShow does.
                this.NotifyPropertyChanged("ShowSystemCounts");
            }
        }

        ///<summary>
        /// Gets a value indicating whether ShowSystemCounts.
        ///</summary>
        public bool ShowSystemCounts
        {
            get { return this.selectedCountType == CountEnum.SYSTEM; }
        }

        ///<summary>
        /// Gets the Registers.
        ///</summary>
        public ObservableCollection<RegisterViewModel> Registers { get; private set; }

        ///<summary>
        /// Gets the AddRegisterViewModel.
        ///</summary>
        public AddRegisterViewModel AddRegisterViewModel
        {
            get { return this.addRegisterViewModel; }
        }


        private Action resetCountsHandler;
        ///<summary>
        /// Gets or sets the ResetCountsHandler.
        ///</summary>
        public Action ResetCountsHandler
        {
            get
            {
                return this.resetCountsHandler;
            }
            set
            {
                this.resetCountsHandler = value;
            }
        }

        private ICommand contextMenuSettings;
        ///<summary>
        /// Gets or sets the ContextMenuSettings.
        ///</summary>
        public ICommand ContextMenuSettings
        {
            get
            {
                return this.contextMenuSettings;
            }
            set
            {
                this.contextMenuSettings = value;
            }
        }
        ///<summary>
        /// Gets or sets the AddLine.
        ///</summary>
        public ICommand AddLine { get; set; }

        ///<summary>
        /// Gets or sets the ResetCounts.
        ///</summary>
        public ICommand ResetCounts { get; set; }
        ///<summary>
        /// Gets or sets the RetryCountlineWrite.
        ///</summary>
        public ICommand RetryCountlineWrite { get; set; }

        ///<summary>
        /// Gets or sets the EditBasicRegisterHandler.
        ///</summary>
        internal Action<IndividualCountLineModel> EditBasicRegisterHandler { get; set; }
        ///<summary>
        /// Gets or sets the AlgorithmLayer.
        ///</summary>
        internal PeopleCounterAlgorithmLayer AlgorithmLayer
        {
            get
            {
                return this.algorithmLayer;
            }
            set
            {
                // Setting the layer pushes it to the add register view model and rebuilds the list
                // at once, which also creates the count values model; the layer's group and device
                // models must therefore be ready when it is assigned.
                this.algorithmLayer = value;
                this.addRegisterViewModel.AlgorithmLayer = this.algorithmLayer;
                this.PopulateRegisters();
            }
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// PopulateRegisters
        /// </summary>
        public void PopulateRegisters()
        {
            // Each call starts from an empty list, so any ShowDelete or ShowEdit state on the old
            // entries is lost and set again below.
            this.Registers.Clear();
            int lineIndex;

            // Units whose master build revision is above CANIOSupportMinBuildVersion get one
            // register per counter; older units get one per enabled count line.
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                foreach(IndividualCounterModel individualCounterModel in this.AlgorithmLayer.DeviceModel.Counters.Counters)
                {
                    // don't add any disabled counter lines.
                    if(individualCounterModel.CounterType != AvailableCounterTypes.DISABLED)
                    {
                        IndividualCountLineModel countLine = null;
                        if (individualCounterModel.CounterType == AvailableCounterTypes.BASIC_LINE)
                        {
                            // A basic counter's line is found from the first operand of type
                            // L in its first script stack; a counter with no stack or no such
                            // operand throws here, and First throws if no count line has that
                            // index.
                            lineIndex = individualCounterModel.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L)[0].OperandIndex;
                            countLine = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.First(line => line.Index == lineIndex);
                        }
                        // countLine stays null for every counter type other than BASIC_LINE.
                        RegisterModel registerModel = new RegisterModel(individualCounterModel, countLine, this.AlgorithmLayer.GroupModel.Master.BuildVersion);
                            
                        RegisterViewModel regModel = new RegisterViewModel(registerModel);
                        // Custom and tamper registers show no edit button; only basic and other
                        // editable types can be opened for editing.
                        regModel.ShowEdit = !(registerModel.CounterType == AvailableCounterTypes.CUSTOM || registerModel.CounterType == AvailableCounterTypes.TAMPER);
                        // The delete command's CanExecute also updates ShowDelete on the
                        // registers, which the loop further down relies on.
                        regModel.DeleteButton = new DelegateCommand(this.DeleteRegister, this.CanDeleteRegister);
                        regModel.EditButton = new DelegateCommand(this.EditRegister, this.CanEditRegister);
                        this.Registers.Add(regModel);
                    }
                }
            }
            else
            {
                foreach(IndividualCountLineModel individualCountLineModel in this.AlgorithmLayer.DeviceModel.CountLines.CountLines)
                {
                    // don't add any disabled counter lines.
                    if(individualCountLineModel.Enabled)
                    {
                        RegisterModel registerModel = new RegisterModel(null, individualCountLineModel, this.AlgorithmLayer.GroupModel.Master.BuildVersion);
                        RegisterViewModel regModel = new RegisterViewModel(registerModel);
                        // Older units delete the count line itself, and their edit command can
                        // never execute.
                        regModel.DeleteButton = new DelegateCommand(this.DeleteCountLine, this.CanDeleteCountLine);
                        regModel.EditButton = new DelegateCommand(this.EditRegister, (obj) => { return false; });
                        this.Registers.Add(regModel);
                    }
                }
            }

            {
                bool enableTamper = false;
                bool tamperAvailable = false;
                // Below MinTamperDetectBuildVersion both flags stay false, so the tamper setting
                // is reported as off and not available.
                if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.MinTamperDetectBuildVersion))
                {
                    enableTamper = this.Registers.Any(r => r.Model.CounterType == AvailableCounterTypes.TAMPER);
                    // With 32 registers the tamper option is available only if a tamper register
                    // already exists; with fewer it is available. For example, 32 registers with
                    // no tamper register give Enable false and Available false, while 10 registers
                    // without one give Enable false and Available true.
                    tamperAvailable = this.Registers.Count == 32 ? enableTamper : true; ;
                }

                PritaraEventManager.GetInstance().FireEvent<TamperSettingEvent>(new TamperSettingEvent() { Enable = enableTamper, Available = tamperAvailable });

                // CanExecute is called for its effect: CanDeleteRegister and CanDeleteCountLine
                // set ShowDelete for the new entries, and the returned values are dropped.
                foreach (RegisterViewModel regModel in this.Registers)
                {
                    regModel.DeleteButton.CanExecute(null);
                    regModel.EditButton.CanExecute(null);
                }

                // The old model is unsubscribed and cleaned up before it is replaced, so a
                // discarded model no longer pushes values into the rebuilt list.
                if (this.countValesModel != null)
                {
                    this.countValesModel.CountLineValuesUpdatedEvent -= this.CountValesModel_CountLineValuesUpdatedEvent;
                    this.countValesModel.Cleanup();
                    this.countValesModel = null;
                }

                // A new model is created on each rebuild from the current group's master and
                // subscribed so its value updates reach the registers.
                this.countValesModel = new CountValuesModel(this.algorithmLayer.GroupModel.Master);
                this.countValesModel.CountLineValuesUpdatedEvent += this.CountValesModel_CountLineValuesUpdatedEvent;
            }
        }

        #region Form Validation
        /// <summary>
        /// Called to see if there is an issue before saving a system setting (system, event timing etc) that could impact other things - e.g. deleting a count line that by turning off the 
        /// tamper detect would stop other counter lines working.
        /// </summary>
        /// <returns>true if there is a dependency issue</returns>
        public bool AreThereDependenciesOnTheTamperRegister()
        {
            // Only the first register of TAMPER type is checked; with none, the method returns
            // false without showing anything.
            RegisterViewModel regModel = this.Registers.FirstOrDefault(r => r.Model.CounterType == AvailableCounterTypes.TAMPER);
            if (regModel != null)
            {
                // C_TYPE_ONLY is passed as in DeleteRegister, so the same dependants that would
                // block deleting the tamper register make this check return true.
                List<IndividualCounterModel> dependencies = this.algorithmLayer.DeviceModel.Counters.GetDependantCounters(regModel.Model.CounterModel, CountersModel.DepedancySearchType.C_TYPE_ONLY);
                if (dependencies.Count > 0)
                {
                    // The error names the dependent counters before true is returned, so the
                    // caller only needs to stop.
                    this.ShowDependenciesError(dependencies);
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// AboutToShow
        /// </summary>
        public void AboutToShow()
        {
            // Each showing starts on the user counts with a fresh user offset; countValesModel
            // must already exist, so the AlgorithmLayer setter has to have run.
            this.SelectedCountType = CountEnum.USER;
            this.countValesModel.ResetUserCountsOffset();
            (this.AddLine as DelegateCommand).RaiseCanExecuteChanged();
            (this.ResetCounts as DelegateCommand).RaiseCanExecuteChanged();
            this.NotifyPropertyChanged("SelectedCountType");

            // Delete buttons raise CanExecuteChanged so the view queries them again, and the edit
            // command is queried directly; the delete queries also refresh ShowDelete.
            foreach(RegisterViewModel regModel in this.Registers)
            {
                (regModel.DeleteButton as DelegateCommand).RaiseCanExecuteChanged();
                regModel.EditButton.CanExecute(null);
            }
        }

        /// <summary>
        /// Settings button clicked
        /// </summary>
        /// <param name="value">sender</param>
        public void ContextMenuSettingsClicked(object value)
        {
            BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
        }

        /// <summary>
        /// CanClickSettingsConextMenu
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>bool</returns>
        internal bool CanClickSettingsConextMenu(object value)
        {
            // The settings menu is enabled on the same build condition that selects counter-based
            // registers in PopulateRegisters.
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// SaveBackCountlines
        /// </summary>
        internal void SaveBackCountlines(bool resetSystemCounts = false, Action savePassed = null)
        {
            // Any earlier error dialog is hidden and the saving dialog shown before the write
            // starts; the callback hides the saving dialog whatever the result.
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent { Show = true });
            this.AlgorithmLayer.DeviceModel.WriteCountlineAndCounterSettings((result) =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent { Show = false });

                // On PASS the order is: announce the updated settings, which rebuilds the list
                // here, query the buttons again, run the caller's savePassed action, then reset
                // system counts if asked.
                if (result == CommsModel.CommsTaskResult.PASS)
                {
                    PritaraEventManager.GetInstance().FireEvent(new CounterSettingsUpdateEvent());

                    foreach (RegisterViewModel regModel in this.Registers)
                    {
                        regModel.DeleteButton.CanExecute(null);
                        regModel.EditButton.CanExecute(null);
                    }

                    if (savePassed != null)
                        savePassed();

                    // Deletes pass true, so the system counts are reset after the changed layout
                    // is written; the add in AddLineClicked passes false.
                    if (resetSystemCounts)
                        this.countValesModel.ResetSystemCounts(this.resetSystemCountCallback);
                }
                else if (result == CommsModel.CommsTaskResult.FAIL)
                {
                    // On FAIL the arguments are kept in the retry fields so the dialog's Retry
                    // button repeats the same save; any result other than PASS or FAIL only hides
                    // the saving dialog.
                    GlobalErrorDialogEvent errEvt = new GlobalErrorDialogEvent
                    {
                        Show = true,
                        ErrorTitle = Resource.COUNTLINE_WRITE_FAIL_TITLE,
                        ErrorDescription = Resource.COUNTLINE_WRITE_FAIL_DESCRIPTION,
                        ErrorCode = Resource.COUNTLINE_WRITE_FAIL_ERROR_CODE,
                        ShowRetryButton = true,
                        RetryHandler = this.RetryCountlineWrite,
                        ShowDoneButton = true,
                        DoneHandler = this.DoneButton
                    };

                    this.retryResetSystemCounts = resetSystemCounts;
                    this.retrySavePassed = savePassed;

                    PritaraEventManager.GetInstance().FireEvent(errEvt);
                }
            });
        }
        #endregion

        #region Private Methods


        #region Registers Tab
        #region PBST Counters
        /// <summary>
        /// DeleteRegister
        /// </summary>
        /// <param name="obj">RegisterViewModel</param>
        private void DeleteRegister(object obj)
        {
            // An argument that is null or not a RegisterViewModel does nothing.
            RegisterViewModel regModel = obj as RegisterViewModel;
            if (regModel != null)
            {
                // Deletion is refused while other counters depend on this one; the user sees their
                // names and the model is left unchanged.
                List<IndividualCounterModel> dependencies = this.algorithmLayer.DeviceModel.Counters.GetDependantCounters(regModel.Model.CounterModel, CountersModel.DepedancySearchType.C_TYPE_ONLY);
                if (dependencies.Count > 0)
                {
                    this.ShowDependenciesError(dependencies);
                    return;
                }

                {
                    GlobalButtonDialogEvent msg = new GlobalButtonDialogEvent();
                    msg.Show = true;
                    msg.Title = Resource.REGISTER_DELETE_CONFIRM_TITLE;
                    msg.Message = Resource.REGISTER_DELETE_CONFIRM_DESCRIPTION;

                    msg.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
                    msg.RightButtonText = Resource.BUTTON_CONFIRM_NO;
                    msg.LeftButtonIsDefault = true;
                    msg.RightButtonIsCancel = true;
                    msg.Show = true;
                    // No only closes the dialog and leaves the counter in place; only Yes changes
                    // the model.
                    msg.RightButtonCommand = new DelegateCommand((o) =>
                    {
                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                    }, (o) => { return true; });

                    msg.LeftButtonCommand = new DelegateCommand((o) =>
                    {
                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                        // The type and count line are read before the counter is removed so they
                        // are still known for the check below.
                        AvailableCounterTypes type = regModel.Model.CounterType;
                        IndividualCountLineModel iclm = regModel.Model.CountLineModel;
                        // Only the counter is removed; its count line stays in the device model
                        // until the user agrees to drop it.
                        this.algorithmLayer.DeviceModel.Counters.RemoveCounterLeaveAssociatedEntities(regModel.Model.CounterModel);
                        this.Registers.Remove(regModel);
                        // When a basic register's count line is left with no counters, the user is
                        // asked whether to remove the line too; that dialog saves on both answers,
                        // so this path returns without saving.
                        if(type == AvailableCounterTypes.BASIC_LINE && 
                            this.algorithmLayer.DeviceModel.Counters.GetDependantCounters(iclm).Count == 0)
                        {
                            this.QueryUserDeleteCountLineForBasicRegister(iclm);
                            return;
                        }
                        // Every other confirmed delete writes at once and resets the system
                        // counts.
                        this.SaveBackCountlines(true, null);
                    }, (o) => { return true; });
                    PritaraEventManager.GetInstance().FireEvent(msg);
                }
            }
        }

        /// <summary>
        /// CanDeleteRegister
        /// </summary>
        /// <param name="obj">IndividualCountLineModel</param>
        /// <returns>is deleteable</returns>
        private bool CanDeleteRegister(object obj)
        {
            if (this.Registers.Count != 0)
            {
                if (this.Registers.Count > 1)
                {
                    // Called from CanExecute, so it also updates which delete buttons are shown:
                    // with more than one register every non-custom one can be deleted, and a
                    // single remaining register cannot.
                    foreach (RegisterViewModel regModel in this.Registers.Where(r => r.ShowDelete == false))
                    {
                        if(regModel.Model.CounterType != AvailableCounterTypes.CUSTOM)
                        {
                            regModel.ShowDelete = true;
                        }
                    }
                }
                else
                {
                    this.Registers[0].ShowDelete = false;
                }
            }

            // For example, with three registers of which one is CUSTOM, the two others get
            // ShowDelete true and the method returns true; with one register its ShowDelete
            // becomes false and it returns false. An empty list changes nothing and returns false.
            return this.Registers.Count > 1;
        }

        /// <summary>
        /// ShowDependenciesError
        /// </summary>
        /// <param name="dependencies">List of dependency</param>
        private void ShowDependenciesError(List<IndividualCounterModel> dependencies)
        {
            // Names are joined with a comma and a space, so counters named Entry and Exit give
            // Entry, Exit; both callers pass this method a list with at least one entry.
            string ids = string.Empty;
            foreach (IndividualCounterModel depedancy in dependencies)
            {
                if (ids.Length > 0)
                {
                    ids += ", ";
                }

                ids += depedancy.CounterName;
            }

            GlobalButtonDialogEvent msg = new GlobalButtonDialogEvent();
            msg.Show = true;
            msg.Title = Resource.REGISTER_DELETE_ERROR_DEPENDENCIES_TITLE;
            msg.Message = Resource.REGISTER_DELETE_ERROR_DEPENDENCIES_DESCRIPTION + Environment.NewLine + Environment.NewLine + ids;

            // Only the right button is shown, as OK, and it just closes the dialog.
            msg.LeftButtonVisibility = System.Windows.Visibility.Collapsed;
            msg.RightButtonText = Resource.BUTTONTEXT_OK;
            msg.RightButtonIsDefault = true;
            msg.Show = true;
            msg.RightButtonCommand = new DelegateCommand((o) =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
            }, (o) => { return true; });
            PritaraEventManager.GetInstance().FireEvent(msg);
        }

        /// <summary>
        /// Let's the user know they can go from basic line counter to advanced counter if they want to continue, or if they hit cancel the line and counter remain exactly as they are.
        /// </summary>
        /// <param name="iclm">some basic line counter</param>
        private void QueryUserDeleteCountLineForBasicRegister(IndividualCountLineModel iclm)
        {
            GlobalButtonDialogEvent msg = new GlobalButtonDialogEvent();
            msg.Title = Resource.REGISTER_DELETE_BASIC_REGISTER_COUNTLINE_TITLE;
            msg.Message = Resource.REGISTER_DELETE_BASIC_REGISTER_COUNTLINE_DESCRIPTION;

            msg.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
            msg.RightButtonText = Resource.BUTTON_CONFIRM_NO;
            msg.LeftButtonIsDefault = true;
            msg.RightButtonIsCancel = true;
            msg.Show = true;
            // Yes removes the count line as well before saving; No keeps the line but still saves,
            // because DeleteRegister already removed the counter from the model.
            msg.LeftButtonCommand = new DelegateCommand((o) =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                this.algorithmLayer.DeviceModel.CountLines.RemoveCountLine(iclm);
                this.SaveBackCountlines(true, null);
            }, (o) => { return true; });
            msg.RightButtonCommand = new DelegateCommand((o) =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                this.SaveBackCountlines(true, null);
            }, (o) => { return true; });
            PritaraEventManager.GetInstance().FireEvent(msg);
        }
        #endregion

        /// <summary>
        /// DeleteCountLine
        /// </summary>
        /// <param name="obj">RegisterViewModel</param>
        private void DeleteCountLine(object obj)
        {
            RegisterViewModel regModel = obj as RegisterViewModel;

            if (regModel != null)
            {
                GlobalButtonDialogEvent msg = new GlobalButtonDialogEvent();
                msg.Show = true;
                msg.Title = Resource.COUNTLINE_DELETE_CONFIRM_TITLE;
                msg.Message = Resource.COUNTLINE_DELETE_CONFIRM_DESCRIPTION;

                msg.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
                msg.RightButtonText = Resource.BUTTON_CONFIRM_NO;
                msg.LeftButtonIsDefault = true;
                msg.RightButtonIsCancel = true;
                msg.Show = true;
                msg.RightButtonCommand = new DelegateCommand((o) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                }, (o) => { return true; });
                msg.LeftButtonCommand = new DelegateCommand((o) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });

                    // The index is copied before the count line is removed, because the relay
                    // clean-up runs later, after the write has passed.
                    ushort countlineIndex = regModel.Model.CountLineModel.Index;
                    this.algorithmLayer.DeviceModel.CountLines.RemoveCountLine(regModel.Model.CountLineModel);
                    this.Registers.Remove(regModel);
                    // Relay counters with the same index as the deleted line are disabled and
                    // cleared only once the write passes; on a failure the retry keeps this action
                    // for the next attempt.
                    this.SaveBackCountlines(true, () =>
                    {
                        RelayCounterModel rcm = AlgorithmLayer.DeviceModel.Relay.RelayCounters.FirstOrDefault(x => x.Index == countlineIndex);
                        if (rcm != null)
                        {
                            rcm.Enabled = false;
                            rcm.OnRelay = null;
                        }
                    });
                    
                }, (o) => { return true; });
                PritaraEventManager.GetInstance().FireEvent(msg);
            }
        }

        /// <summary>
        /// CanDeleteCountLine
        /// </summary>
        /// <param name="obj">IndividualCountLineModel</param>
        /// <returns>is deleteable</returns>
        private bool CanDeleteCountLine(object obj)
        {
            // Same rule as CanDeleteRegister except that no type is excluded, so with several
            // count lines every one gets a delete button.
            if (this.Registers.Count != 0)
            {
                if (this.Registers.Count > 1)
                {
                    foreach (RegisterViewModel regModel in this.Registers.Where(r => r.ShowDelete == false))
                    {
                        regModel.ShowDelete = true;
                    }
                }
                else
                {
                    this.Registers[0].ShowDelete = false;
                }
            }

            return this.Registers.Count > 1;
        }

        /// <summary>
        /// EditRegister
        /// </summary>
        /// <param name="obj">RegisterViewModel</param>
        private void EditRegister(object obj)
        {
            RegisterViewModel regModel = obj as RegisterViewModel;

            // regModel is used without a null check, so the command parameter must be a
            // RegisterViewModel. Basic registers go with their count line to
            // EditBasicRegisterHandler, which must have been assigned; all other types open the
            // advanced editor.
            if(regModel.Model.CounterType == AvailableCounterTypes.BASIC_LINE)
            {
                this.EditBasicRegisterHandler(regModel.Model.CountLineModel);
            }
            else
            {
                this.addRegisterViewModel.EditAdvancedRegister(regModel);
            }
        }

        /// <summary>
        /// CanEditRegister
        /// </summary>
        /// <param name="obj">RegisterViewModel</param>
        /// <returns>is editable</returns>
        private bool CanEditRegister(object obj)
        {
            // Always true; whether editing is offered on newer units is decided by ShowEdit in
            // PopulateRegisters.
            return true;
        }

        #endregion

        /// <summary>
        /// AddLineClicked
        /// </summary>
        /// <param name="obj">Add line clicked</param>
        private void AddLineClicked(object obj)
        {
            // Newer units open the add register view with default values; this method writes
            // nothing on that path.
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                this.addRegisterViewModel.SetDefaultValues();
                this.addRegisterViewModel.ShowAddRegisterView = true;
            }
            else
            {
                // Older units create a basic line counter at once with an empty name; Item1 of the
                // returned tuple reports success, and a success is saved without a system count
                // reset.
                var results = this.AlgorithmLayer.DeviceModel.CreateBasicLineCounter(string.Empty);
                if (results.Item1)
                {
                    this.SaveBackCountlines();
                }
                else
                {
                    // On failure an error with no retry is shown; its Done button hides both the
                    // modal dialog and the error dialog.
                    GlobalErrorDialogEvent err = new GlobalErrorDialogEvent
                    {
                        Show = true,
                        ErrorTitle = Resource.COUNTLINE_CREATION_FAILURE_TITLE,
                        ErrorDescription = Resource.COUNTLINE_CREATION_FAILURE_DESCRIPTION,
                        ErrorCode = Resource.COUNTLINE_CREATION_FAILURE_ERROR_CODE,
                        ShowRetryButton = false,
                        RetryHandler = null,
                        ShowDoneButton = true,
                        DoneHandler = new DelegateCommand((o) =>
                        {
                            PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent{Show = false});
                            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false });
                        },
                        (o) => { return true; })
                    };
                    PritaraEventManager.GetInstance().FireEvent(err);
                }
            }
            (this.AddLine as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// CanClickAddLine
        /// </summary>
        /// <param name="obj">param</param>
        /// <returns>state</returns>
        private bool CanClickAddLine(object obj)
        {
            // Before a layer is assigned the command is enabled.
            if (this.AlgorithmLayer != null)
            {
                if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
                {
                    // Newer units need at least one free counter and no custom counter; for
                    // example, 2 free counters alongside one CUSTOM counter still disable the
                    // command.
                    if (this.AlgorithmLayer.DeviceModel.Counters.GetNumberOfFreeCounters() <= 0)
                    {
                        return false;
                    }
                    else
                    {
                        foreach (IndividualCounterModel counter in this.AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            // While any custom counter exists, no new register can be
                            // added even if free counters remain.
                            if (counter.CounterType == AvailableCounterTypes.CUSTOM)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                else
                {
                    // Older units defer to the device model's own check.
                    return this.AlgorithmLayer.DeviceModel.CanCreateBasicLineCounter();
                }
            }

            return true;
        }

        /// <summary>
        /// ResetCountsClicked
        /// </summary>
        /// <param name="obj">param</param>
        private void ResetCountsClicked(object obj)
        {
            // Any collecting dialog still shown is hidden first.
            PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent { Show = false });

            // System counts need confirmation and a round trip to the unit, which ends in
            // ResetSystemCountsCompleted; user counts are reset by a local offset with no
            // confirmation.
            if (this.ShowSystemCounts)
            {
                GlobalButtonDialogEvent msg = new GlobalButtonDialogEvent();
                msg.Title = Resource.RESET_SYSTEM_COUNTS_TITLE;
                msg.Message = Resource.RESET_SYSTEM_COUNTS_MESSAGE;
                msg.LeftButtonText = Resource.BUTTONTEXT_OK;
                msg.RightButtonText = Resource.BUTTONTEXT_CANCEL;
                msg.LeftButtonIsDefault = true;
                msg.RightButtonIsCancel = true;
                msg.Show = true;
                msg.LeftButtonCommand = new DelegateCommand((obj2) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                    PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent { Show = true });
                    // The collecting dialog stays up until ResetSystemCountsCompleted hides it.
                    this.countValesModel.ResetSystemCounts(this.resetSystemCountCallback);
                }, (obj2) => { return true; });
                msg.RightButtonCommand = new DelegateCommand((obj2) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent { Show = false });
                }, (obj2) => { return true; });
                PritaraEventManager.GetInstance().FireEvent(msg);
            }
            else
            {
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
                // The modal dialog is shown only around the offset reset and hidden right after
                // it.
                this.countValesModel.ResetUserCountsOffset();
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = false });
            }
        }

        /// <summary>
        /// CanClickResetCounts
        /// </summary>
        /// <param name="obj">test</param>
        /// <returns>can add</returns>
        private bool CanClickResetCounts(object obj)
        {
            return true;
        }

        /// <summary>
        /// Set when a count line write fails and read by ExecuteRetryCountlineSave; each failure
        /// overwrites the previous values.
        /// </summary>
        private bool retryResetSystemCounts = false;
        private Action retrySavePassed = null;

        /// <summary>
        /// ExecuteRetryCountlineSave
        /// </summary>
        /// <param name="obj">obj</param>
        private void ExecuteRetryCountlineSave(object obj)
        {
            // Repeats the save with the arguments of the last failed write; a further failure
            // stores them again and shows the dialog anew.
            this.SaveBackCountlines(this.retryResetSystemCounts, this.retrySavePassed);
        }

        /// <summary>
        /// CanExecuteRetryCountlineSave
        /// </summary>
        /// <param name="obj">obj</param>
        /// <returns>bool</returns>
        private bool CanExecuteRetryCountlineSave(object obj)
        {
            return true;
        }

        /// <summary>
        /// CountValesModel_CountLineValuesUpdatedEvent
        /// </summary>
        /// <param name="sender">sendeer</param>
        private void CountValesModel_CountLineValuesUpdatedEvent(CountValuesModel sender)
        {
            // Values are matched to registers by position: register i gets entry i. The loop stops
            // when SystemCounts runs out, so with 3 registers and 2 system counts the third
            // register keeps its old values.
            if(this.Registers != null)
            {
                int i = 0;
                foreach(RegisterViewModel regModel in this.Registers)
                {
                    if(i >= sender.SystemCounts.Count())
                    {
                        break;
                    }

                    regModel.UserCount = sender.UserCounts[i];
                    regModel.SystemCount = sender.SystemCounts[i];

                    i++;
                }
            }
        }

        /// <summary>
        /// ResetSystemCountsCompleted
        /// </summary>
        /// <param name="result">result true if ok</param>
        private void ResetSystemCountsCompleted(bool result)
        {
            // The collecting dialog is hidden whatever the result; on success nothing else is
            // shown.
            PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent { Show = false });

            if (!result)
            {
                // On failure the dialog's Retry runs ExecuteRetry, which starts the reset again
                // with the same callback, and Done only closes the dialog.
                GlobalErrorDialogEvent evt = new GlobalErrorDialogEvent
                {
                    Show = true,
                    ErrorTitle = Resource.RESET_SYSTEM_COUNTS_FAILED_TITLE,
                    ErrorDescription = Resource.RESET_SYSTEM_COUNTS_FAILED_MESSAGE,
                    ErrorCode = Resource.RESET_SYSTEM_COUNTS_FAILED_CODE,
                    ShowDoneButton = true,
                    DoneHandler = this.DoneButton,
                    ShowRetryButton = true,
                    RetryHandler = this.RetryButton,
                };
                PritaraEventManager.GetInstance().FireEvent(evt);
            }
        }

        /// <summary>
        /// ExecuteRetry
        /// </summary>
        /// <param name="obj">param</param>
        private void ExecuteRetry(object obj)
        {
            // The error dialog is hidden and the collecting dialog shown again before the new
            // request, as in the confirmed reset in ResetCountsClicked.
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent(new GlobalCollectingCounterSettingsDialogEvent { Show = true });
            this.countValesModel.ResetSystemCounts(this.resetSystemCountCallback);
        }
        
        /// <summary>
        /// ExecuteDone
        /// </summary>
        /// <param name="obj">param</param>
        private void ExecuteDone(object obj)
        {
            // Shared by the count line write failure and the system count reset failure dialogs;
            // in both it only closes the dialog and leaves the model as it was.
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false });
        }
        #endregion
    }
}
