/*
 * Base view model for a dialog that builds or edits an advanced register from count lines or
 * registers, which the user moves between an available list and an in-use list. The constructor
 * wires the commands and creates both collections empty. ShowAdvancedRegisterView then shows the
 * dialog, re-queries the add button and has the subclass fill the lists, choosing the add or edit
 * initialiser by the mode flag. The add button runs the subclass's AddRegister or EditRegister. On
 * success those call WriteSettingsToUnit to push settings to the device, and on failure they raise
 * a global error dialog. This dialog, the error dialog and the saving dialog are shown and hidden
 * through events fired on the PritaraEventManager singleton, and each write of
 * AdvancedRegisterViewIsDisplaying also fires a ModalDialogEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommsModel;
using JaldeRix.Commands;
using VelriBex;
using EVRONO.Windows;
using UniversalModel;
using Events = EVRONO;

namespace EVRONO
{
    /// <summary>
    /// Subclasses supply the count bounds, the create and modify operations and the two list
    /// initialisers; titles default to empty strings and button texts to the shared add and save
    /// resources.
    /// </summary>
    public abstract class AddAdvancedRegisterViewModel : RegisterDescriptionValidationViewModelBase
    {
        /// <summary>
        /// Backing field for AdvancedRegisterViewIsDisplaying; it is written only through that
        /// property, so the modal event and change notification accompany every write.
        /// </summary>
        private bool advancedRegisterViewIsDisplaying;
        /// <summary>
        /// Set once by the constructor here; it decides the title, the button text, which
        /// initialiser fills the lists and whether the add button creates or modifies.
        /// </summary>
        private bool isInEditMode;

        /// <summary>
        /// Inclusive bounds on the in-use count: CanAddRegister needs the count within both, and
        /// CanMoveToLinesOrRegistersInUse refuses further moves once the maximum is reached.
        /// </summary>
        abstract protected int MinRequiredRegistersOrLines { get; }
        abstract protected int MaxAllowedRegistersOrLines { get; }

        abstract internal void AddRegister();
        abstract internal void EditRegister();

        abstract protected void InitialiseLinesForAdd();
        abstract protected void InitialiseLinesForEdit();

        internal AddAdvancedRegisterViewModel(PeopleCounterAlgorithmLayer algIn, string description, bool edit)
            : base(description, algIn)
        {
            Description = description;
            isInEditMode = edit;

            // Closing only hides the dialog; the lists, mode and description are left as they are.
            DialogClosed = new DelegateCommand((o) => { ExecuteDialogClose(o); }, (o) => { return true; });

            // The add button's enablement is re-queried through ValidationUpdated, which every
            // move between the lists calls.
            AddButton = new DelegateCommand((o) => { ActionRegister(); }, CanAddRegister);

            // Both move commands take the RegisterViewModel to move as their parameter; the base
            // move methods ignore any other parameter.
            MoveLineOrRegisterToAvailableLinesOrRegisters = new DelegateCommand(MoveToAvailableLinesOrRegisters, CanMoveToAvailableLinesOrRegisters);
            MoveLineOrRegisterToLinesOrRegistersInUse = new DelegateCommand(MoveToLinesOrRegistersInUse, CanMoveToLinesOrRegistersInUse);

            // Retry and Done are handed to the save-failure error dialog that WriteSettingsToUnit
            // raises when the device write fails.
            RetryRegisterSave = new DelegateCommand(ExecuteRetryRegisterSave, (obj) => { return true; });
            DoneRegisterSave = new DelegateCommand(ExecuteDoneRegisterSave, (obj) => { return true; });



            // Both lists start empty and are filled when ShowAdvancedRegisterView runs the
            // subclass initialiser for the current mode.
            AvailableLinesOrRegisters = new ObservableCollection<RegisterViewModel>();
            LinesOrRegistersInUse = new ObservableCollection<RegisterViewModel>();

            // Any HideAllDialogsEvent hides this dialog too, and the property setter then fires
            // the modal-off event.
            PritaraEventManager.GetInstance().HandleEvent<Events.HideAllDialogsEvent>(payload =>
            {
                AdvancedRegisterViewIsDisplaying = false;
            });

            // Help hides this dialog while the help topic is shown, and the help event's close
            // action shows it again.
            HelpCommand = new DelegateCommand((o) =>
            {
                Events.ShowHelpTopicEvent helpEvent = new Events.ShowHelpTopicEvent()
                {
                    TopicID = "help_registertypes",
                    DialogClosedAction = () => { AdvancedRegisterViewIsDisplaying = true; }
                };

                PritaraEventManager.GetInstance().FireEvent(helpEvent);
                AdvancedRegisterViewIsDisplaying = false;
            }, 
                (o) => { return true; });
        }

        public ObservableCollection<RegisterViewModel> AvailableLinesOrRegisters { get; protected set; }
        public ObservableCollection<RegisterViewModel> LinesOrRegistersInUse { get; protected set; }

        public ICommand DialogClosed { get; set; }
        public ICommand HelpCommand { get; set; }

        public ICommand AddButton { get; set; }
        public ICommand RetryRegisterSave { get; set; }
        public ICommand DoneRegisterSave { get; set; }

        public ICommand MoveLineOrRegisterToAvailableLinesOrRegisters { get; set; }
        public ICommand MoveLineOrRegisterToLinesOrRegistersInUse { get; set; }

        /// <summary>
        /// Derived only from IsInEditMode; the IsInEditMode setter raises the change notification
        /// for this property and for ButtonText.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                if (IsInEditMode)
                {
                    return EditDialogTitle;
                }
                else
                {
                    return AddDialogTitle;
                }
                
            }
        }

        public string ButtonText
        {
            get
            {
                if (IsInEditMode)
                {
                    return EditButtonText;
                }
                else
                {
                    return AddButtonText;
                }

            }
        }

        /// <summary>
        /// Every write fires ModalDialogEvent and PropertyChanged, even when the value is
        /// unchanged, so repeated show or hide calls each send an event.
        /// </summary>
        public bool AdvancedRegisterViewIsDisplaying
        {
            get { return advancedRegisterViewIsDisplaying; }
            set
            {
                advancedRegisterViewIsDisplaying = value;

                //record that something non-responsive is happening
                PritaraEventManager.GetInstance().FireEvent(new Events.ModalDialogEvent() { Show = value });
                NotifyPropertyChanged("AdvancedRegisterViewIsDisplaying");
            }
        }

        /// <summary>
        /// Unlike the display flag, this notifies only on a real change, and it raises
        /// notifications for the two derived texts rather than for itself.
        /// </summary>
        protected bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                if (isInEditMode != value)
                {
                    isInEditMode = value;

                    NotifyPropertyChanged("DialogTitle");
                    NotifyPropertyChanged("ButtonText");
                }
            }
        }

        virtual protected string AddDialogTitle { get { return string.Empty; } }
        virtual protected string EditDialogTitle { get { return string.Empty; } }
        virtual protected string AddButtonText { get { return Resource.BUTTON_ADD; } }
        virtual protected string EditButtonText { get { return Resource.BUTTON_SAVE; } }

        /// <summary>
        /// Enabled only when the error state is Correct, an algorithm layer exists, the device
        /// model allows another advanced register and the in-use count lies within the subclass
        /// bounds. The Error check returns before AlgorithmLayer is touched. Example with bounds 2
        /// to 8: one line in use gives false, while two to eight give true if the other conditions
        /// hold.
        /// </summary>
        internal virtual bool CanAddRegister(object o)
        {
            if (GetViewModelErrorState() == ErrorInfoType.Error)
                return false;
            else
                return AlgorithmLayer != null &&
                    AlgorithmLayer.DeviceModel.CanCreateAdvancedRegister() &&
                    LinesOrRegistersInUse.Count >= MinRequiredRegistersOrLines &&
                    LinesOrRegistersInUse.Count <= MaxAllowedRegistersOrLines &&
                    GetViewModelErrorState() == ErrorInfoType.Correct;
        }
        
        /// <summary>
        /// Moves the item back and re-queries the add button; a parameter that is not a
        /// RegisterViewModel leaves both lists unchanged.
        /// </summary>
        internal virtual void MoveToAvailableLinesOrRegisters(object o)
        {
            RegisterViewModel line = o as RegisterViewModel;
            if (line != null)
            {
                LinesOrRegistersInUse.Remove(line);
                AvailableLinesOrRegisters.Add(line);
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Moving back is never blocked, so the in-use count can drop below the minimum;
        /// CanAddRegister then disables the add button.
        /// </summary>
        internal virtual bool CanMoveToAvailableLinesOrRegisters(object o)
        {
            return true;
        }

        /// <summary>
        /// Appends the item to the end of the in-use list, sets GiveFocus on it and re-queries the
        /// add button.
        /// </summary>
        internal virtual void MoveToLinesOrRegistersInUse(object o)
        {
            RegisterViewModel line = o as RegisterViewModel;
            if (line != null)
            {
                AvailableLinesOrRegisters.Remove(line);
                LinesOrRegistersInUse.Add(line);
                line.GiveFocus = true;
                ValidationUpdated();
            }
        }

        /// <summary>
        /// Ignores the parameter and checks only the count: with a maximum of 8, moves are allowed
        /// up to eight in use and the ninth is refused.
        /// </summary>
        internal virtual bool CanMoveToLinesOrRegistersInUse(object o)
        {
            if (LinesOrRegistersInUse.Count >= MaxAllowedRegistersOrLines)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Retry from the save-failure dialog reruns the whole write: it hides this dialog and the
        /// error dialog, shows the saving dialog and writes again.
        /// </summary>
        internal void ExecuteRetryRegisterSave(object obj)
        {
            WriteSettingsToUnit();
        }

        /// <summary>
        /// Done from the save-failure dialog hides the error dialog and returns to this dialog with
        /// both lists unchanged.
        /// </summary>
        internal void ExecuteDoneRegisterSave(object obj)
        {
            // change state to done and cancel

            PritaraEventManager.GetInstance().FireEvent(new Events.GlobalErrorDialogEvent()
            {
                Show = false
            });
            AdvancedRegisterViewIsDisplaying = true;
        }

        /// <summary>
        /// Shows the dialog, re-queries the add button and then fills the two lists through the
        /// subclass initialiser chosen by the mode.
        /// </summary>
        internal void ShowAdvancedRegisterView()
        {
            AdvancedRegisterViewIsDisplaying = true;
            (AddButton as DelegateCommand).RaiseCanExecuteChanged();
            SetupLines();
        }

        /// <summary>
        /// Action of the add button; the mode flag picks between the subclass's create and modify
        /// operations.
        /// </summary>
        private void ActionRegister()
        {
            if (IsInEditMode)
                EditRegister();
            else
                AddRegister();
        }

        private void SetupLines()
        {
            if (IsInEditMode)
                InitialiseLinesForEdit();
            else
                InitialiseLinesForAdd();
        }

        /// <summary>
        /// Only re-queries the add button. AddButton is null until the constructor assigns it, so a
        /// call made before that assignment does nothing.
        /// </summary>
        protected override void ValidationUpdated()
        {
            if (AddButton != null)
                (AddButton as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Shared success path of the subclasses' create and modify operations, and also the Retry
        /// action. It hides this dialog and any error dialog, shows the saving dialog, then asks
        /// the device model to write count line and counter settings, passing a callback that
        /// receives the result.
        /// </summary>
        protected void WriteSettingsToUnit()
        {
            AdvancedRegisterViewIsDisplaying = false;
            VelriBex.PritaraEventManager.GetInstance().FireEvent(new Events.GlobalErrorDialogEvent()
            {
                Show = false
            });

            VelriBex.PritaraEventManager.GetInstance().FireEvent(new Events.GlobalSaveCounterSettingsDialogEvent()
            {
                Show = true
            });

            AlgorithmLayer.DeviceModel.WriteCountlineAndCounterSettings(
                (CommsTaskResult result) =>
                {
                    VelriBex.PritaraEventManager.GetInstance().FireEvent(new Events.GlobalSaveCounterSettingsDialogEvent()
                    {
                        Show = false
                    });

                    // PASS fires CounterSettingsUpdateEvent and FAIL raises the error dialog; a
                    // result that is neither only closes the saving dialog.
                    if (result == CommsTaskResult.PASS)
                    {
                        VelriBex.PritaraEventManager.GetInstance().FireEvent(new Events.CounterSettingsUpdateEvent());
                    }
                    else if (result == CommsTaskResult.FAIL)
                    {
                        Events.GlobalErrorDialogEvent errorEvent;
                        errorEvent = new Events.GlobalErrorDialogEvent();
                        errorEvent.Show = true;
                        errorEvent.ErrorTitle = Resource.REGISTER_SAVE_FAIL_TITLE;
                        errorEvent.ErrorDescription = Resource.REGISTER_SAVE_FAIL_DESCRIPTION;
                        errorEvent.ErrorCode = Resource.REGISTER_SAVE_FAIL_ERROR_CODE;
                        errorEvent.ShowRetryButton = true;
                        // Only this write failure offers Retry; the creation and modification
                        // error dialogs below offer Done alone.
                        errorEvent.RetryHandler = RetryRegisterSave;
                        errorEvent.ShowDoneButton = true;
                        errorEvent.DoneHandler = DoneRegisterSave;
                        VelriBex.PritaraEventManager.GetInstance().FireEvent(errorEvent);
                    }
                });
        }

        /// <summary>
        /// Shows the device model's failure text in an error dialog with only a Done button. This
        /// dialog is hidden before the error is raised, and Done hides the error and shows this
        /// dialog again with the user's selection kept.
        /// </summary>
        protected void ShowCreationErrorMessage(string description)
        {
            Events.GlobalErrorDialogEvent errorEvent;
            errorEvent = new Events.GlobalErrorDialogEvent();
            errorEvent.Show = true;
            errorEvent.ErrorTitle = Resource.REGISTER_CREATION_FAIL_TITLE;
            errorEvent.ErrorDescription = description;
            errorEvent.ErrorCode = Resource.REGISTER_CREATION_FAIL_ERROR_CODE;
            errorEvent.ShowRetryButton = false;
            errorEvent.RetryHandler = null;
            errorEvent.ShowDoneButton = true;
            errorEvent.DoneHandler = new DelegateCommand((obj) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new Events.GlobalErrorDialogEvent()
                    {
                        Show = false
                    });
                    AdvancedRegisterViewIsDisplaying = true;
                }, (obj) => { return true; });
            AdvancedRegisterViewIsDisplaying = false;
            VelriBex.PritaraEventManager.GetInstance().FireEvent(errorEvent);
        }

        /// <summary>
        /// Same flow as ShowCreationErrorMessage, but with the modification title and error code.
        /// </summary>
        protected void ShowModificationErrorMessage(string description)
        {
            Events.GlobalErrorDialogEvent errorEvent;
            errorEvent = new Events.GlobalErrorDialogEvent();
            errorEvent.Show = true;
            errorEvent.ErrorTitle = Resource.REGISTER_MODIFICATION_FAIL_TITLE;
            errorEvent.ErrorDescription = description;
            errorEvent.ErrorCode = Resource.REGISTER_MODIFICATION_FAIL_ERROR_CODE;
            errorEvent.ShowRetryButton = false;
            errorEvent.RetryHandler = null;
            errorEvent.ShowDoneButton = true;
            errorEvent.DoneHandler = new DelegateCommand((obj) =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new Events.GlobalErrorDialogEvent()
                    {
                        Show = false
                    });
                    AdvancedRegisterViewIsDisplaying = true;
                }, (obj) => { return true; });
            AdvancedRegisterViewIsDisplaying = false;
            VelriBex.PritaraEventManager.GetInstance().FireEvent(errorEvent);
        }


        /// <summary>
        /// Only hides the dialog; the lists, mode and description are left untouched.
        /// </summary>
        private void ExecuteDialogClose(object obj)
        {
            AdvancedRegisterViewIsDisplaying = false;
        }
    }
}
