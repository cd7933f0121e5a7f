namespace EVRONO
{
    using System.Windows.Input;
    using CommsModel;
    using global::EVRONO.Windows;
    using JaldeRix.Commands;
    using VelriBex;
    using PeopleCounterModel;
    using UniversalModel;

    /// <summary>
    /// Viewmodel to handle adding of a register
    /// </summary>
    public class AddRegisterViewModel : RegisterDescriptionValidationViewModelBase
    {
        /// <summary>
        /// internal to show the add counter view 
        /// </summary>
        private bool showAddRegisterView;

        /// <summary>
        /// Containing if select option is Sequential Option
        /// </summary>
        private bool addSequentialRegister;

        /// <summary>
        /// The Alternative Result Option
        /// </summary>
        private bool addAlternativeRegister;

        /// <summary>
        /// Containing if the select option is Summation Option
        /// </summary>
        private bool addSummationRegister;

        /// <summary>
        /// Storage for the AddAtlernativeRegisterViewModel
        /// </summary>
        private AddAlternativeRegisterViewModel addAlternativeRegisterViewModel;

        /// <summary>
        /// Storage for the AddSequentialRegisterViewModel
        /// </summary>
        private AddSequentialRegisterViewModel addSequentialRegisterViewModel;

        /// <summary>
        /// Storage for the AddSummationRegisterViewModel
        /// </summary>
        private AddSummationRegisterViewModel addSummationRegisterViewModel;
        
        /// <summary>
        /// Storage for the AddBasicRegister property
        /// </summary>
        private bool addBasicRegister = true;

        /// <summary>
        /// Initializes a new instance of the AddRegisterViewModel class.
        /// </summary>
        /// <param name="algIn">Algorithm layer</param>
        internal AddRegisterViewModel(PeopleCounterAlgorithmLayer algIn) : base(string.Empty, algIn)
        {
            // Closing the dialog is always allowed.
            this.DialogClosed = new DelegateCommand(this.ExecuteDialogClose, o => true);
            this.NextButton = new DelegateCommand(this.ExecuteNext, this.CanExecuteNext);
            this.RetryCountlineWrite = new DelegateCommand(this.ExecuteRetryCountlineSave, this.CanExecuteRetryCountlineSave);
            this.DoneCountlineWrite = new DelegateCommand(this.ExecuteDoneCountlineSave, this.CanExecuteDoneCountlineSave);
            // Showing help hides this dialog and reopens it when the help topic is closed, so the
            // two modal views never overlap.
            this.HelpCommand = new DelegateCommand(
                o =>
                    {
                        PritaraEventManager.GetInstance().FireEvent<ShowHelpTopicEvent>(
                            new ShowHelpTopicEvent
                                {
                                    DialogClosedAction = () =>
                                                       {
                                                           this.ShowAddRegisterView = true;
                                                       }, 
                                    TopicID = "help_registertypes" 
                                });
                        this.ShowAddRegisterView = false;
                    }, 
                o => true);

            // Any request to hide all dialogs also hides this one, which fires a ModalDialogEvent
            // with Show set to false.
            PritaraEventManager.GetInstance().HandleEvent(
                (HideAllDialogsEvent payload) =>
                    {
                        this.ShowAddRegisterView = false;
                    });
        }

        /// <summary>
        /// Gets the AddAlternativeRegisterViewModel property.
        /// </summary>
        /// <value>
        /// The AddAtlernativeRegisterViewModel.
        /// </value>
        public AddAlternativeRegisterViewModel AddAlternativeRegisterViewModel
        {
            get
            {
                return this.addAlternativeRegisterViewModel;
            }
        }

        /// <summary>
        /// Gets the AddSequentialRegisterViewModel property.
        /// </summary>
        /// <value>
        /// The AddSequentialRegisterViewModel.
        /// </value>
        public AddSequentialRegisterViewModel AddSequentialRegisterViewModel
        {
            get
            {
                return this.addSequentialRegisterViewModel;
            }
        }

        /// <summary>
        /// Gets the AddSummationRegisterViewModel property.
        /// </summary>
        /// <value>
        /// The AddSummationRegisterViewModel.
        /// </value>
        public AddSummationRegisterViewModel AddSummationRegisterViewModel
        {
            get
            {
                return this.addSummationRegisterViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the dialog close command.
        /// </summary>
        /// <value>Command executed to close dialog</value>
        public ICommand DialogClosed { get; set; }

        /// <summary>
        /// Gets or sets the help command.
        /// </summary>
        /// <value>Command executed to show the register types help topic</value>
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether counter description is shown
        /// </summary>
        /// <value>Flag indicating whether counter description is shown</value>
        public bool ShowAddRegisterView
        {
            get
            {
                return this.showAddRegisterView;
            }

            set
            {
                // Each assignment fires a ModalDialogEvent, even when the value does not change,
                // so the shared modal state follows this flag.
                this.showAddRegisterView = value;
                PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent { Show = value });                
                NotifyPropertyChanged("ShowAddRegisterView");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Register option is passed through as Add Basic Register
        /// </summary>
        public bool AddBasicRegister
        {
            get
            {
                return this.addBasicRegister;
            }

            set
            {
                // Setting a register type does not clear the other type flags; ExecuteNext and
                // CanExecuteNext act on the first flag set, in the order basic, alternative,
                // sequential, summation.
                this.addBasicRegister = value;
                NotifyPropertyChanged("AddBasicRegister");
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Sequential option is passed through as Add Sequential Register
        /// </summary>
        public bool AddSequentialRegister
        {
            get
            {
                return this.addSequentialRegister;
            }

            set
            {
                this.addSequentialRegister = value;
                NotifyPropertyChanged("AddSequentialRegister");
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Alternative Result option is passed through as Add Alternative Register
        /// </summary>
        public bool AddAlternativeRegister
        {
            get
            {
                return this.addAlternativeRegister;
            }
            
            set
            {
                this.addAlternativeRegister = value;
                NotifyPropertyChanged("AddAlternativeRegister");
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Summation option is passed through as Add Summation Register
        /// </summary>
        public bool AddSummationRegister
        {
            get
            {
                return this.addSummationRegister;
            }

            set
            {
                this.addSummationRegister = value;
                NotifyPropertyChanged("AddSummationRegister");
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Gets a value indicating whether basic register option can be created
        /// </summary>
        public bool CanCreateBasicRegister
        {
            get
            {
                // False when there is no layer, so the basic option cannot be picked without a
                // device model.
                return this.AlgorithmLayer != null && this.AlgorithmLayer.DeviceModel.CanCreateBasicLineCounter();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether sequential register option can be created
        /// </summary>
        public bool CanCreateSequentialRegister { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether alternative register option can be created
        /// </summary>
        public bool CanCreateAlternativeRegister { get; set; }

        /// <summary>
        /// Gets or sets the next command.
        /// </summary>
        /// <value>Command executed when dialog next button is clicked</value>
        public ICommand NextButton { get; set; }

        /// <summary>
        /// Gets or sets the RetryCountlineWrite command.
        /// </summary>
        /// <value>Command executed when dialog RERTY button is clicked</value>
        public ICommand RetryCountlineWrite { get; set; }

        /// <summary>
        /// Gets or sets the DoneCountlineWrite command.
        /// </summary>
        /// <value>Command executed when dialog DONE button is clicked</value>
        public ICommand DoneCountlineWrite { get; set; }

        /// <summary>
        /// Setting the Default Values in the Add Register View
        /// </summary>
        internal void SetDefaultValues()
        {
            if (this.AlgorithmLayer is PeopleCounterAlgorithmLayer)
            {
                // A sequential register needs at least two count lines in an immediate count
                // mode, with or without anti-dither.
                this.CanCreateSequentialRegister = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.FindAll(i => i.CountMode == CountMode.IMMEDIATE || i.CountMode == CountMode.IMMEDIATE_ANTI_DITHER).Count >= 2;
                // An alternative register needs at least two enabled count lines.
                this.CanCreateAlternativeRegister = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.FindAll(i => i.Enabled == true).Count >= 2;
                this.NotifyPropertyChanged("CanCreateBasicRegister");
                this.NotifyPropertyChanged("CanCreateSequentialRegister");
                this.NotifyPropertyChanged("CanCreateAlternativeRegister");
            }

            // Clearing the description makes it empty, so Next stays disabled until the user
            // enters a valid name.
            this.Description = string.Empty;
            this.AddBasicRegister = true;
            // A null property name tells WPF bindings that every property may have changed.
            this.NotifyPropertyChanged(null);
            this.ValidationUpdated();
        }

        /// <summary>
        /// Save back the count lines
        /// </summary>
        internal void SaveBackCountlines()
        {
            // The dialog is hidden before the write starts so that the progress dialog is not
            // covered by it.
            this.ShowAddRegisterView = false;
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent { Show = true });
            // The callback closes the progress dialog whatever the result, then refreshes on
            // success or offers retry or done on a write failure; any other result only closes the
            // progress dialog.
            this.AlgorithmLayer.DeviceModel.WriteCountlineAndCounterSettings(
                result =>
                {
                    PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent { Show = false });

                    if (result == CommsTaskResult.PASS)
                    {
                        PritaraEventManager.GetInstance().FireEvent<CounterSettingsUpdateEvent>(new CounterSettingsUpdateEvent());
                    }
                    else if (result == CommsTaskResult.FAIL)
                    {
                        GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent();
                        errorEvent.Show = true;
                        errorEvent.ErrorTitle = Resource.COUNTLINE_WRITE_FAIL_TITLE;
                        errorEvent.ErrorDescription = Resource.COUNTLINE_WRITE_FAIL_DESCRIPTION;
                        errorEvent.ErrorCode = Resource.COUNTLINE_WRITE_FAIL_ERROR_CODE;
                        errorEvent.ShowRetryButton = true;
                        // Retry calls SaveBackCountlines again, which hides this dialog and
                        // restarts the write.
                        errorEvent.RetryHandler = this.RetryCountlineWrite;
                        errorEvent.ShowDoneButton = true;
                        errorEvent.DoneHandler = this.DoneCountlineWrite;
                        PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(errorEvent);
                    }
                });
        }

        /// <summary>
        /// Setting the Values in the Add Register View if user is editing an advanced register
        /// </summary>
        /// <param name="register">Register details for the view</param>
        internal void EditAdvancedRegister(RegisterViewModel register)
        {
            // Only Alternative, Sequential and Summation registers open an editor; any other
            // counter type does nothing.
            if (register.Model.CounterType == AvailableCounterTypes.ALTERNATIVE)
            {
                // The true flag together with the register's identity and counter model opens the
                // child view model as an edit of an existing register, not a new one.
                this.addAlternativeRegisterViewModel = new AddAlternativeRegisterViewModel(this.AlgorithmLayer, register.Model.Identity, true, register.Model.CounterModel);
                this.addAlternativeRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddAlternativeRegisterViewModel");
            }
            else if (register.Model.CounterType == AvailableCounterTypes.SEQUENTIAL)
            {
                this.addSequentialRegisterViewModel = new AddSequentialRegisterViewModel(this.AlgorithmLayer, register.Model.Identity, true, register.Model.CounterModel);
                this.addSequentialRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddSequentialRegisterViewModel");
            }
            else if (register.Model.CounterType == AvailableCounterTypes.SUMMATION)
            {
                this.addSummationRegisterViewModel = new AddSummationRegisterViewModel(this.AlgorithmLayer, register.Model.Identity, true, register.Model.CounterModel);
                this.addSummationRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddSummationRegisterViewModel");
            }
        }

        /// <summary>
        /// Notifies the parent it needs to update the can create flags of an alternative or sequential register
        /// </summary>
        protected override void ValidationUpdated()
        {
            // NextButton is null while the base constructor validates the description, which runs
            // before the commands are created.
            if (this.NextButton != null)
            {
                ((DelegateCommand)this.NextButton).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The event handler for when the close icon is pressed - closes dialog
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        private void ExecuteDialogClose(object obj)
        {
            this.ShowAddRegisterView = false;
        }

        /// <summary>
        /// The event handler for when the next button is pressed
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        private void ExecuteNext(object obj)
        {                        
            // A basic register is created and written to the device straight away; the other types
            // open a second dialog to finish their setup.
            if (this.AddBasicRegister)
            {                
                // Item1 reports success and Item2 holds the failure text shown to the user.
                var result = this.AlgorithmLayer.DeviceModel.CreateBasicLineCounter(this.Description);
                if (result.Item1)                
                {                    
                    this.SaveBackCountlines();
                }
                else
                {
                    this.ShowAddRegisterView = false;
                    GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent();
                    errorEvent.Show = true;
                    errorEvent.ErrorTitle = Resource.COUNTLINE_CREATION_FAILURE_TITLE;
                    errorEvent.ErrorDescription = result.Item2;
                    errorEvent.ErrorCode = Resource.COUNTLINE_CREATION_FAILURE_ERROR_CODE;                    
                    errorEvent.ShowRetryButton = false;
                    errorEvent.RetryHandler = null;
                    errorEvent.ShowDoneButton = true;
                    // Done only closes the error dialog; unlike a write failure, the add-register
                    // dialog is not shown again.
                    errorEvent.DoneHandler = new DelegateCommand(o => 
                        { PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false }); }, o => true);
                    PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(errorEvent);
                }
            }            
            else if (this.AddAlternativeRegister)
            {
                this.ShowAddRegisterView = false;
                // The description typed here becomes the new register's name; false and null mean
                // there is no existing register to edit.
                this.addAlternativeRegisterViewModel = new AddAlternativeRegisterViewModel(this.AlgorithmLayer, this.Description, false, null);
                this.addAlternativeRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddAlternativeRegisterViewModel");
            }
            else if (this.AddSequentialRegister)
            {
                this.ShowAddRegisterView = false;
                this.addSequentialRegisterViewModel = new AddSequentialRegisterViewModel(this.AlgorithmLayer, this.Description, false, null);
                this.addSequentialRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddSequentialRegisterViewModel");
            }

            else if (this.AddSummationRegister)
            {
                this.ShowAddRegisterView = false;
                this.addSummationRegisterViewModel = new AddSummationRegisterViewModel(this.AlgorithmLayer, this.Description, false, null);
                this.addSummationRegisterViewModel.ShowAdvancedRegisterView();
                this.NotifyPropertyChanged("AddSummationRegisterViewModel");
            }            
        }

        /// <summary>
        /// Events that is fired when the retry countline save fails
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        private void ExecuteRetryCountlineSave(object obj)
        {
            this.SaveBackCountlines();            
        }

        /// <summary>
        /// To determine if the ExecuteRetryCountlineSave can we run 
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        /// <returns>True if can be executed or false if it can not </returns>
        private bool CanExecuteRetryCountlineSave(object obj)
        {
            return true;
        }

        /// <summary>
        /// Event to fire when retry countline fails and done is clicked 
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        private void ExecuteDoneCountlineSave(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });
            // After a failed write, Done returns the user to the add-register dialog so the entry
            // can be changed.
            this.ShowAddRegisterView = true;
        }

        /// <summary>
        /// To determine if the ExecuteDoneCounterLine can we run 
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        /// <returns>True if can be executed or false if it can not </returns>
        private bool CanExecuteDoneCountlineSave(object obj)
        {
            return true;
        }
        
        /// <summary>
        /// To determime if the  ExecuteNext can be run 
        /// </summary>
        /// <param name="obj">Parameter passed through for execution</param>
        /// <returns>True if needed to be executed or false if it does not need to be executed</returns>
        private bool CanExecuteNext(object obj)
        {
            // Any validation error on this view model, such as an empty, too long or duplicate
            // name, blocks Next whatever register type is chosen.
            if (this.GetViewModelErrorState() == ErrorInfoType.Error)
            {
                return false;
            }

            if (this.AlgorithmLayer is PeopleCounterAlgorithmLayer)
            {
                if (this.AddBasicRegister)                
                {
                    return this.AlgorithmLayer.DeviceModel.CanCreateBasicLineCounter();
                }

                if (this.AddSequentialRegister)
                {
                    return this.CanCreateSequentialRegister;
                }

                if (this.AddAlternativeRegister)
                {
                    return this.CanCreateAlternativeRegister;
                }

                // Reached when the summation type is chosen, or when no type flag is set.
                return this.AlgorithmLayer.DeviceModel.CanCreateAdvancedRegister();
            }

            // Without a people-counter algorithm layer, Next is never allowed.
            return false;
        }
    }
}
