using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommsModel;
using DorlaTia.BlackfinCore;
using JaldeRix;
using JaldeRix.Commands;
using JaldeRix.Converters;
using VelriBex;
using Resource = EVRONO.Windows.Resource;
using PeopleCounterModel;
using UniversalModel;
using System.Globalization;
using System;

namespace EVRONO
{
    /// <summary>
    /// View Model for the Counter settings dialog.
    /// </summary>
    public class EditCounterSettingsViewModel : XYHeightValidationViewModelBase
    {
        /// <summary>
        /// Device model (universal model)
        /// </summary>
        private readonly CommsObjectState model;

        /// <summary>
        /// Network layer
        /// </summary>
        private readonly NetworkLayerModel networkLayer;

        /// <summary>
        /// PeopleCounterAlgorithmLayer (universal model)
        /// </summary>
        private readonly PeopleCounterAlgorithmLayer algorithmLayer;

        /// <summary>
        /// Dialog title (Counter# (##))
        /// </summary>
        private string dialogTitle = string.Empty;

        /// <summary>
        /// The list that is used to populate the UI combo box (it is organized as an enum type)
        /// </summary>
        private readonly List<string> unitTypeEnum;

        /// <summary>
        /// Whether the counter settings dialog is shown.
        /// </summary>
        private bool showCounterSettingsDialog = false;

        /// <summary>
        /// The ismaster flag for counter settings
        /// </summary>
        private bool isMaster = false;

        /// <summary>
        /// Initializes a new instance of the EditCounterSettingsViewModel class
        /// </summary>
        /// <param name="modelIn">the device model</param>
        /// <param name="algIn">the algorithm layer</param>
        /// <param name="netIn">the network layer</param>
        internal EditCounterSettingsViewModel(CommsObjectState modelIn, PeopleCounterAlgorithmLayer algIn, NetworkLayerModel netIn) :
            base(modelIn.X, modelIn.Y, modelIn.Height, modelIn.Lens)
        {
            // pre-condition not null
            if (modelIn == null)
            {
                throw new System.ArgumentException("model can not be null");
            }

            // pre-condition not null
            if (algIn == null)
            {
                throw new System.ArgumentException("algIn can not be null");
            }

            this.model = modelIn;
            this.algorithmLayer = algIn;
            this.networkLayer = netIn;

            // initialize the combo box with the same enum defined in the binary
            this.unitTypeEnum = new List<string> { Resource.MASTER, Resource.NODE };

            // The commands must exist before ValidationUpdated is called, because it casts
            // SaveButton to DelegateCommand.
            this.SaveButton = new DelegateCommand(this.ExecuteSave, this.CanExecuteSave);
            this.RetryButton = new DelegateCommand(this.ExecuteRetry, this.CanExecuteRetry);
            this.DoneButton = new DelegateCommand(this.ExecuteDone, this.CanExecuteDone);
            this.DialogClosed = new DelegateCommand(this.ExecuteDialogClosed, this.CanExecuteDialogClosed);

            // Set the fields from the model
            this.IsMaster = model.WorldInfo.Master;
            // MakeMaster starts equal to the current state, so saving an unchanged checkbox never
            // triggers a master change.
            this.MakeMaster = this.IsMaster;
            this.DialogTitle = Resource.COUNTER_SETTINGS + " (#" + this.model.CanID + ")";

            // We want to set all the indicators, so we need to pass null
            this.NotifyPropertyChanged(null);

            // subscribe for changes
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(
                (HideAllDialogsEvent payload) =>
                {
                    this.ShowCounterSettingsDialog = false;
                });
        }

        /// <summary>
        /// Gets or sets the Dialog title
        /// </summary>
        public string DialogTitle
        {
            get
            {
                return this.dialogTitle;
            }

            private set
            {
                this.dialogTitle = value;
                this.NotifyPropertyChanged("DialogTitle");
            }
        }

        /// <summary>
        /// Gets the size of measurement in inches or centimeters.
        /// </summary>
        public string UnitOfMeasure
        {
            get
            {
                string value = (MainViewModel.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE) ? Resource.CM : Resource.INCHES;
                return value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to show the counter settings pop up dialog.
        /// </summary>
        public bool ShowCounterSettingsDialog
        {
            get
            {
                return this.showCounterSettingsDialog;
            }

            set
            {
                this.showCounterSettingsDialog = value;

                try
                {
                    if (this.showCounterSettingsDialog)
                    {
                        // The error model is reset and fields revalidated each time the dialog
                        // opens, so stale state from a previous editing session is cleared.
                        this.InitErrorModel();
                        this.ValidateAllFields();

                        // enables save button
                        this.ValidationUpdated();
                        this.NotifyPropertyChanged(null);

                        // request to get the device into identify mode
                        this.algorithmLayer.StartFlashingLEDs(this.model);
                    }
                    else
                    {
                        this.algorithmLayer.StopFlashingLEDs(this.model);
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Ignore these due to distributed system race
                }

                // need to let the activity indicator know.
                PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent { Show = value });

                this.NotifyPropertyChanged("ShowCounterSettingsDialog");
            }
        }

        /// <summary>
        /// Gets the list of selectable unit types (enum)
        /// </summary>
        public List<string> UnitsListEnum
        {
            get
            {
                return this.unitTypeEnum;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit is a master or not
        /// </summary>
        public bool IsMaster
        {
            get
            {
                return this.isMaster;
            }

            set
            {
                this.isMaster = value;
                this.NotifyPropertyChanged("IsMaster");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the unit is a relay that is not a master
        /// </summary>
        public bool IsRelayAndNotMaster
        {
            get
            {
                return (this.IsRelay && !this.IsMaster);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the unit is a relay or not
        /// </summary>
        public bool IsRelay
        {
            get
            {
                if (this.model.Board == "Relay")
                {
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// Gets the serial number as a string
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Reads the serial number from flash entry 6 of the device model.
                uint serialNumber = FlashEntryHelpers.getULong(
                    FlashEntryHelpers.FindFlashEntry(
                            this.model.FlashEntries,
                            (ushort)Flash_General.GENERAL_SERIALNUM));

                return SerialNumberFormatter.SerialNumberToString(serialNumber);
            }
        }

        /// <summary>
        /// Gets the unit type as a string
        /// </summary>
        public string UnitType
        {
            get
            {
                return this.model.Board;
            }
        }

        /// <summary>
        /// Gets the lens type as a string
        /// </summary>
        public string LensType
        {
            get
            {
                switch (this.model.Lens)
                {
                    case DorlaTia.BlackfinCore.LensType.TRK_LENS_60:
                        return "60 " + Resource.DEGREES;

                    case DorlaTia.BlackfinCore.LensType.TRK_LENS_40:
                        return "40 " + Resource.DEGREES;

                    case DorlaTia.BlackfinCore.LensType.TRK_LENS_20:
                        return "20 " + Resource.DEGREES;

                    case DorlaTia.BlackfinCore.LensType.TRK_LENS_50:
                        return "50 " + Resource.DEGREES;
                    case DorlaTia.BlackfinCore.LensType.TRK_LENS_90:
                        return "90 " + Resource.DEGREES;
                    default:
                        return "Invalid";
                }
            }
        }

        /// <summary>
        /// Gets the build version line of the device
        /// </summary>
        public string BuildVersion
        {
            get
            {
                return this.model.BuildVersion;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the user checked master checkbox
        /// </summary>
        public bool MakeMaster { get; set; }

        /// <summary>
        /// Gets the save button
        /// </summary>
        public ICommand SaveButton { get; set; }

        /// <summary>
        /// Gets the retry button
        /// </summary>
        public ICommand RetryButton { get; set; }

        /// <summary>
        /// Gets the Done button
        /// </summary>
        public ICommand DoneButton { get; set; }

        /// <summary>
        /// Gets the DialogClosed
        /// </summary>
        public ICommand DialogClosed { get; set; }
        
        /// <summary>
        /// Relay: Sets the newUnit as a master
        ///        Sets the first master as non-master
        /// </summary>
        internal void SetUnitAsRelayMaster()
        {
            // all masters and counting nodes other than this unit
            this.networkLayer.ChangeRelayMaster(
                this.model, 
                this.algorithmLayer.GroupModel.MasterAndCountingNodes.Except(new List<CommsObjectState> { this.model }), 
                (result, errorList) =>
                {
                    // The saving dialog is hidden whatever the result; a result that is neither
                    // Pass nor Fail shows nothing further.
                    PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(
                                                                    new GlobalSaveCounterSettingsDialogEvent { Show = false });

                    // refresh the ui by doing network validation
                    if (result == CommsTaskResult.PASS)
                    {
                        PritaraEventManager.GetInstance().FireEvent<RestartNetworkValidationEvent>(new RestartNetworkValidationEvent());
                    }
                    else if (result == CommsTaskResult.FAIL)
                    {
                        // show the error dialog with retry and done options
                        GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent();
                        errorEvent.Show = true;
                        errorEvent.ErrorTitle = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_TITLE;
                        errorEvent.ErrorDescription = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_DESCRIPTION;
                        errorEvent.ErrorCode = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_ERROR_CODE;
                        errorEvent.ShowRetryButton = true;
                        errorEvent.RetryHandler = this.RetryButton;
                        errorEvent.ShowDoneButton = true;
                        errorEvent.DoneHandler = this.DoneButton;
                        PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(errorEvent);
                    }
                });
        }

        /// <summary>
        /// Refreshes whether the save button can be clicked
        /// </summary>
        protected override void ValidationUpdated()
        {
            ((DelegateCommand)this.SaveButton).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Action that is raised when the Save Button is clicked
        /// </summary>
        /// <param name="obj">unused</param>
        private void ExecuteSave(object obj)
        {
            this.SaveDataToUnit();
        }

        /// <summary>
        /// predicate that will determine if the save button is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanExecuteSave(object obj)
        {
            // Warnings do not block saving; only Error does.
            if (this.GetViewModelErrorState() == ErrorInfoType.Error)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// saves the new position to the unit
        /// </summary>
        private void SaveDataToUnit()
        {
            Dictionary<CommsObjectState, Tuple<short, short, short>> settings = new Dictionary<CommsObjectState, Tuple<short, short, short>>();

            // Parse rather than TryParse: the save command stays disabled while any field is in
            // Error, which is also what guarantees these strings parse.
            short x = Int16.Parse(this.PositionX, NumberStyles.Integer, CultureInfo.InvariantCulture);
            short y = Int16.Parse(this.PositionY, NumberStyles.Integer, CultureInfo.InvariantCulture);
            short height = Int16.Parse(this.Height, NumberStyles.Integer, CultureInfo.InvariantCulture);
            settings.Add(this.model, new Tuple<short, short, short>(x, y, height));

            // need to let the activity indicator know.
            this.ShowCounterSettingsDialog = false;
            // Any earlier error dialog, for example from a retry, is hidden first.
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(
                                                                new GlobalSaveCounterSettingsDialogEvent { Show = true });

            this.algorithmLayer.DeviceModel.SetUnitPositions(settings, (result, errorList) =>
            {
                PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(
                                                                    new GlobalSaveCounterSettingsDialogEvent { Show = false });
                if (result == CommsTaskResult.PASS)
                {
                    // Positions are written first; the master change only happens after the write
                    // succeeds.
                    if (this.MakeMaster && this.IsRelayAndNotMaster)
                    {
                        this.SetUnitAsRelayMaster();
                    }
                    else
                    {
                        // fire the event to trigger the network validaation story
                        PritaraEventManager.GetInstance().FireEvent<CounterSettingsUpdateEvent>(new CounterSettingsUpdateEvent());
                    }
                }
                else if (result == CommsTaskResult.FAIL)
                {
                    // show the error dialog with retry and done options
                    GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent();
                    errorEvent.Show = true;
                    errorEvent.ErrorTitle = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_TITLE;
                    errorEvent.ErrorDescription = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_DESCRIPTION;
                    errorEvent.ErrorCode = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_ERROR_CODE;
                    errorEvent.ShowRetryButton = true;
                    errorEvent.RetryHandler = this.RetryButton;
                    errorEvent.ShowDoneButton = true;
                    errorEvent.DoneHandler = this.DoneButton;
                    PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(errorEvent);
                }
            });
        }

        /// <summary>
        /// Action that is raised when the Retry Button is clicked
        /// </summary>
        /// <param name="obj">unused</param>
        private void ExecuteRetry(object obj)
        {
            this.SaveDataToUnit();
        }

        /// <summary>
        /// predicate that will determine if the Retry button is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanExecuteRetry(object obj)
        {
            return true;
        }

        /// <summary>
        /// Action that is raised when the Done Button is clicked
        /// </summary>
        /// <param name="obj">unused</param>
        private void ExecuteDone(object obj)
        {
            // Close the error pop-up and show counter settings dialog
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent { Show = true });
            this.algorithmLayer.StartFlashingLEDs(this.model);
            // The backing field is set directly so the open path (revalidation and the modal event
            // fired from the setter) is not run again; the modal event and the LEDs are handled in
            // the lines just above.
            this.showCounterSettingsDialog = true;
            this.NotifyPropertyChanged("ShowCounterSettingsDialog");
        }

        /// <summary>
        /// predicate that will determine if the done button is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanExecuteDone(object obj)
        {
            return true;
        }

        /// <summary>
        /// Action that is raised when the Dialog Closed
        /// </summary>
        /// <param name="obj">unused</param>
        private void ExecuteDialogClosed(object obj)
        {
            this.ShowCounterSettingsDialog = false;
        }

        /// <summary>
        /// predicate that will determine if the IsDialogClosed is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanExecuteDialogClosed(object obj)
        {
            return true;
        }
    }
}
