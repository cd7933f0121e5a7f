/*
 * Backs a Bluetooth settings dialog: it edits the device model's Bluetooth settings, validates the
 * iBeacon UUID, major and minor text fields, and writes the result back to the device. The
 * editable text lives in private string fields. Each text setter validates its field, records the
 * error under the property name in the base class's error model, and re-queries SaveCommand, so
 * Save is disabled while any field is in error. Opening the dialog calls Refresh, which re-reads
 * settings from the group master's flash entries and discards unsaved edits. Saving copies the
 * values into the device model and reports the outcome of the asynchronous write through global
 * dialog events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CommsModel;
using JaldeRix.Commands;
using VelriBex;
using UniversalModel;

namespace EVRONO
{
    public class BluetoothSettingsViewModel : ViewModelDataErrorInfoBase
    {
        public ICommand RetryButton { get; set; }
        public ICommand DoneButton { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Values are timeouts in milliseconds, minutes × 60 × 1000; for example 5 × 60 × 1000 =
        /// 300000. Disabled is 0.
        /// </summary>
        public enum SerialTimeoutEnum : int
        {
            [Description("Connection Disabled")]
            Disabled = 0,
            [Description("3 minutes")]
            TwoMinutes = 3 * 60 * 1000,
            [Description("5 minutes")]
            FiveMinutes = 5 * 60 * 1000,
            [Description("10 minutes")]
            TenMinutes = 10 * 60 * 1000
        }

        private bool bluetoothSelected;
        private bool showBluetoothSettingsDialog;
        private BluetoothSettings settings;
        private PeopleCounterAlgorithmLayerDeviceModel deviceModel;
        private PeopleCounterAlgorithmLayer model;
        private InstallationDialogParentViewModel parent;
        private int beaconUUIDValidationState;
        private int beaconMajorValidationState;
        private int beaconMinorValidationState;
        private string beaconUUID = String.Empty;
        private string beaconMajor = String.Empty;
        private string beaconMinor = String.Empty;
        private string beaconUUIDValidationError = String.Empty;
        private string beaconMajorValidationError = String.Empty;
        private string beaconMinorValidationError = String.Empty;

        /// <summary>
        /// The text fields are seeded straight from the settings without going through the
        /// validating setters, so ValidateAllFields runs at the end, after SaveCommand exists, to
        /// set the initial error states.
        /// </summary>
        internal BluetoothSettingsViewModel(InstallationDialogParentViewModel parent, PeopleCounterAlgorithmLayer model)
        {
            this.model = model;
            deviceModel = this.model.DeviceModel;
            settings = deviceModel.BluetoothModel.Settings;

            this.beaconUUID = settings.UUID.ToString();
            this.beaconMajor = settings.Major.ToString();
            this.beaconMinor = settings.Minor.ToString();
            this.parent = parent;

            SaveCommand = new DelegateCommand(ExecuteSaveCommand, CanExecuteSaveCommand);
            RetryButton = new DelegateCommand(ExecuteRetry, CanExecuteRetry);
            DoneButton = new DelegateCommand(ExecuteDone, CanExecuteDone);
            // Hides this dialog while help is shown. The close action sets
            // ShowBluetoothSettingsDialog back to true, which triggers Refresh, so edits made
            // before opening help are replaced with the values read from flash.
            HelpCommand = new DelegateCommand(o =>
            {
                PritaraEventManager.GetInstance().FireEvent<ShowHelpTopicEvent>(new ShowHelpTopicEvent() { TopicID = "help_bluetooth", DialogClosedAction = () => { ShowBluetoothSettingsDialog = true; } });
                ShowBluetoothSettingsDialog = false;
            }, o => true);

            //Initial validation
            ValidateAllFields();
        }

        public int BeaconUUIDValidationState
        {
            get { return beaconUUIDValidationState; }
            set
            {
                beaconUUIDValidationState = value;
                NotifyPropertyChanged("BeaconUUIDValidationState");
            }
        }

        public string BeaconUUIDValidationError
        {
            get { return beaconUUIDValidationError; }
            set
            {
                beaconUUIDValidationError = value;
                NotifyPropertyChanged("BeaconUUIDValidationError");
            }
        }

        public int MajorValidationState
        {
            get { return beaconMajorValidationState; }
            set
            {
                beaconMajorValidationState = value;
                NotifyPropertyChanged("MajorValidationState");
            }
        }

        public string MajorValidationError
        {
            get { return beaconMajorValidationError; }
            set
            {
                beaconMajorValidationError = value;
                NotifyPropertyChanged("MajorValidationError");
            }
        }

        public int MinorValidationState
        {
            get { return beaconMinorValidationState; }
            set
            {
                beaconMinorValidationState = value;
                NotifyPropertyChanged("MinorValidationState");
            }
        }

        public string MinorValidationError
        {
            get { return beaconMinorValidationError; }
            set
            {
                beaconMinorValidationError = value;
                NotifyPropertyChanged("MinorValidationError");
            }
        }

        public bool BluetoothSelected
        {
            get
            {
                return bluetoothSelected;
            }
            set
            {
                bluetoothSelected = value;
                NotifyPropertyChanged("BluetoothSelected");
            }
        }

        /// <summary>
        /// Setting true calls Refresh before notifying, so the view binds to freshly parsed
        /// settings each time the dialog is shown. Setting false only hides the dialog.
        /// </summary>
        public bool ShowBluetoothSettingsDialog
        {
            get { return showBluetoothSettingsDialog; }
            set
            {
                showBluetoothSettingsDialog = value;
                if (showBluetoothSettingsDialog)
                    Refresh();
                NotifyPropertyChanged("ShowBluetoothSettingsDialog");
            }
        }

        /// <summary>
        /// Writes go straight into the shared settings object and raise no change notification of
        /// their own.
        /// </summary>
        public BluetoothClassicEnum ClassicMode
        {
            get { return settings.ClassicMode; }
            set { settings.ClassicMode = value; }
        }

        /// <summary>
        /// A checkbox-style view of ClassicMode: true maps to MacAddressScanning. False always maps
        /// to None, whatever non-scanning mode was set before.
        /// </summary>
        public bool MACAddressHarvestingEnabled
        {
            get
            {
                return ClassicMode == UniversalModel.BluetoothClassicEnum.MacAddressScanning;
            }
            set
            {
                if (value)
                {
                    ClassicMode = UniversalModel.BluetoothClassicEnum.MacAddressScanning;
                }
                else
                {
                    ClassicMode = UniversalModel.BluetoothClassicEnum.None;
                }
            }
        }

        /// <summary>
        /// Leaving iBeacon mode puts the stored UUID, major, minor and power back through the
        /// validating setters, so any invalid unsaved beacon text is dropped along with its error
        /// state. IsIBeacon is notified as well because it is derived from this value.
        /// </summary>
        public BluetoothLowEnergyEnum LowEnergyMode
        {
            get { return settings.LowEnergyMode; }
            set
            {
                //If changing away from ibeacons, restore the stored ibeacon values.
                if (value != BluetoothLowEnergyEnum.iBeacon && settings.LowEnergyMode == BluetoothLowEnergyEnum.iBeacon)
                {
                    BeaconId = settings.UUID.ToString();
                    Major = settings.Major.ToString();
                    Minor = settings.Minor.ToString();
                    TxPower = settings.TxPower;
                }


                settings.LowEnergyMode = value;

                NotifyPropertyChanged("LowEnergyMode");
                NotifyPropertyChanged("IsIBeacon");
            }
        }

        /// <summary>
        /// SPPTimeout is cast to the enum unchecked. For example, 600000 reads as TenMinutes, and a
        /// value with no named member still converts, just without a description.
        /// </summary>
        public SerialTimeoutEnum SerialTimeout
        {
            get { return (SerialTimeoutEnum)settings.SPPTimeout; }
            set { settings.SPPTimeout = (uint)value; }
        }

        public bool IsIBeacon { get { return LowEnergyMode == BluetoothLowEnergyEnum.iBeacon; } }

        public BluetoothTxPowerEnum TxPower
        {
            get { return settings.TxPower; }
            set { settings.TxPower = value; }
        }

        /// <summary>
        /// Exposes TxPower as its position in the enum's values sorted ascending, so a slider can
        /// go from 0 to count − 1.
        /// </summary>
        public int TxPowerAsLevel
        {
            get
            {
                var list = Enum
                    .GetValues(typeof(BluetoothTxPowerEnum))
                    .Cast<BluetoothTxPowerEnum>()
                    .OrderBy(x => x)
                    .ToList();

                // If the current power is not among the sorted values, the getter falls back to
                // level 0.
                for (int i = 0; i < list.Count; i++)
				{
                    if (list[i] == TxPower)
                    {
                        return i;
                    }
				}

                return 0;
            }
            set
            {
                var list = Enum
                    .GetValues(typeof(BluetoothTxPowerEnum))
                    .Cast<BluetoothTxPowerEnum>()
                    .OrderBy(x => x)
                    .ToList();

                // An index outside 0 to count − 1 makes the list indexer throw
                // ArgumentOutOfRangeException.
                TxPower = list[value];
            }
        }

        /// <summary>
        /// Stores the raw text even when it is invalid, so the view keeps what the user typed. Only
        /// SaveData parses it into a Guid.
        /// </summary>
        public string BeaconId
        {
            get { return this.beaconUUID; }
            set
            {
                beaconUUID = value;
                ValidateBeaconUUID(value);
                NotifyPropertyChanged("BeaconId");
            }
        }

        public string Major
        {
            get { return this.beaconMajor; }
            set
            {
                beaconMajor = value;
                ValidateMajorValue(value);
                NotifyPropertyChanged("Major");
            }
        }

        public string Minor
        {
            get { return this.beaconMinor; }
            set
            {
                beaconMinor = value;
                ValidateMinorValue(beaconMinor);
                NotifyPropertyChanged("Minor");
            }
        }

        /// <summary>
        /// Re-fetches the device model, re-parses the Bluetooth flash entries, and takes the
        /// resulting settings object, so later edits act on that object.
        /// </summary>
        public void Refresh()
        {
            this.deviceModel = model.DeviceModel;

            deviceModel.BluetoothModel.ParseFlashEntries(model.GroupModel.Master.FlashEntries);

            this.settings = deviceModel.BluetoothModel.Settings;

            // Assigns the fields directly instead of the setters, so no per-field notifications or
            // validations run here. The notification and ValidateAllFields below cover them.
            beaconUUID = settings.UUID.ToString();
            beaconMajor = settings.Major.ToString();
            beaconMinor = settings.Minor.ToString();

            // A null property name tells WPF bindings that every property changed, so all bound
            // values are re-read.
            NotifyPropertyChanged(null);
            ValidateAllFields();
        }

        private void ValidateAllFields()
        {
            // The error model is initialised before the three fields are validated, so every
            // field's state is recomputed from scratch.
            InitErrorModel();
            ValidateBeaconUUID(beaconUUID);
            ValidateMajorValue(beaconMajor);
            ValidateMinorValue(beaconMinor);
        }

        private void ExecuteSaveCommand(object obj)
        {
            SaveData();
        }

        /// <summary>
        /// Closes the global error dialog, the modal dialog and the parent dialog. The parent is
        /// closed through ShowDialogWithoutRefresh, so its ShowDialog change is raised by hand
        /// afterwards.
        /// </summary>
        private void ExecuteDone(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent() { Show = false });

            PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent() { Show = false });
            parent.ShowDialogWithoutRefresh(false);
            parent.NotifyPropertyChanged("ShowDialog");
            ShowBluetoothSettingsDialog = false;
        }

        private bool CanExecuteDone(object obj)
        {
            return true;
        }

        private void ExecuteRetry(object obj)
        {
            SaveData();
        }

        private bool CanExecuteRetry(object obj)
        {
            return true;
        }

        /// <summary>
        /// Disabled whenever the base class reports an Error state. The validators call
        /// RaiseCanExecuteChanged so the button follows each edit.
        /// </summary>
        private bool CanExecuteSaveCommand(object obj)
        {
            if (GetViewModelErrorState() == ErrorInfoType.Error)
                return false;

            return true;
        }

        /// <summary>
        /// Also runs from the write-failure dialog's Retry button. Guid.Parse and UInt16.Parse
        /// throw on text that failed validation, so the parses depend on the fields being valid at
        /// that point.
        /// </summary>
        private void SaveData()
        {
            // The parent dialog is hidden before the write starts, and the progress dialog fired
            // below takes its place.
            parent.ShowDialog = false;

            deviceModel.BluetoothModel.Settings.UUID = Guid.Parse(beaconUUID);
            deviceModel.BluetoothModel.Settings.Major = UInt16.Parse(beaconMajor);
            deviceModel.BluetoothModel.Settings.Minor = UInt16.Parse(beaconMinor);

            deviceModel.BluetoothModel.Settings.ClassicMode = this.ClassicMode;
            deviceModel.BluetoothModel.Settings.LowEnergyMode = this.LowEnergyMode;
            deviceModel.BluetoothModel.Settings.TxPower = this.TxPower;

            // Any earlier failure dialog is cleared before the save-progress dialog is shown.
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent() { Show = false });
            PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent() { Show = true });

            // The callback runs when the write completes. It always hides the progress dialog
            // first. Then it either shows a failure dialog or announces the new counter settings.
            deviceModel.WriteBluetoothSettings(result =>
            {
                PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent() { Show = false });
                if (result == CommsTaskResult.FAIL)
                {
                    GlobalErrorDialogEvent e = new GlobalErrorDialogEvent();
                    e.Show = true;
                    e.ErrorTitle = Windows.Resource.BLUETOOTH_WRITE_CONFIG_FAIL_TITLE;
                    e.ErrorDescription = Windows.Resource.BLUETOOTH_WRITE_CONFIG_FAIL_DESC;
                    e.ErrorCode = Windows.Resource.BLUETOOTH_WRITE_CONFIG_FAIL_CODE;

                    e.ShowRetryButton = true;
                    // Retry runs SaveData again, and Done closes all the dialogs, so the user can
                    // repeat the write or give up from the failure dialog.
                    e.RetryHandler = RetryButton;
                    e.ShowDoneButton = true;
                    e.DoneHandler = DoneButton;

                    PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(e);
                }
                else
                {
                    PritaraEventManager.GetInstance().FireEvent<CounterSettingsUpdateEvent>(new CounterSettingsUpdateEvent());
                }
            });
        }

        /// <summary>
        /// Guid.TryParse accepts the standard Guid text forms. When parsing succeeds, the default
        /// ErrorInfo is stored, which clears any earlier error for BeaconId.
        /// </summary>
        private void ValidateBeaconUUID(string uuid)
        {
            Guid tmp;
            ErrorInfo error = new ErrorInfo();
            if (!Guid.TryParse(uuid, out tmp))
            {
                error.ErrorType = ErrorInfoType.Error;
                error.Information = "Invalid format";
            }

            // The key must match the bound property name, BeaconId, so the base class's data-error
            // lookup reports the error on the right field.
            SetErrorState("BeaconId", error);

            BeaconUUIDValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(error.ErrorType);
            BeaconUUIDValidationError = error.Information;

            // The null check guards validation that runs before the commands are assigned.
            if (SaveCommand != null)
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// UInt16.TryParse accepts 0 to 65535. For example, "70000" overflows and "-1" is negative,
        /// so both give "Invalid value" and block Save.
        /// </summary>
        private void ValidateMajorValue(string major)
        {
            UInt16 tmp;
            ErrorInfo error = new ErrorInfo();
            if (!UInt16.TryParse(major, out tmp))
            {
                error.ErrorType = ErrorInfoType.Error;
                error.Information = "Invalid value";
            }

            SetErrorState("Major", error);

            MajorValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(error.ErrorType);
            MajorValidationError = error.Information;

            if (SaveCommand != null)
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Same 0 to 65535 range and error text as Major, recorded under the Minor key.
        /// </summary>
        private void ValidateMinorValue(string minor)
        {
            UInt16 tmp;
            ErrorInfo error = new ErrorInfo();
            if (!UInt16.TryParse(minor, out tmp))
            {
                error.ErrorType = ErrorInfoType.Error;
                error.Information = "Invalid value";
            }

            SetErrorState("Minor", error);

            MinorValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(error.ErrorType);
            MinorValidationError = error.Information;

            if (SaveCommand != null)
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
        }
    }
}
