namespace EVRONO
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using CommsModel;
    using JaldeRix.Commands;
    using VelriBex;
    using EVRONO.Windows;
    using PeopleCounterModel;
    using UniversalModel;

    /// <summary>
    /// A view model representing tuning settings dialog.
    /// </summary>
    public class TuningSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Flag to indicate whether to show or hide tuning settings dialog.
        /// </summary>
        private bool showTuningSettings;

        /// <summary>
        /// The selected count mode type.
        /// </summary>
        private CountModeEnum selectedCountMode;

        /// <summary>
        /// Backing field for anti dither check function.
        /// </summary>
        private bool antiDither;

        /// <summary>
        /// Backing field for count u-turns.
        /// </summary>
        private bool countUTurns;

        /// <summary>
        /// Algorithm model for this people counter.
        /// </summary>
        private PeopleCounterAlgorithmLayer algModel;

        /// <summary>
        /// Initialises a new instance of the TuningSettingsViewModel class.
        /// </summary>
        /// <param name="algModel">Algorithm model for this view model to represent.</param>
        internal TuningSettingsViewModel(PeopleCounterAlgorithmLayer algModel)
        {
            this.algModel = algModel;

            // This runs before the commands and list are built. It only sets fields and raises
            // notifications, so it does not write to the device.
            this.LoadGlobalCountMode();

            this.DialogClosed = new DelegateCommand(o => this.ShowTuningSettings = false, o => true);

            this.RetryTuningSettingsWrite = new DelegateCommand(o => this.SaveDataToUnit(), o => true);

            this.DoneTuningSettingsWrite = new DelegateCommand(o => this.DoneWritingDataToUnit(), o => true);
            
            this.CountModeTypes = new List<CountModeType>()
            {
                new CountModeType() { Identity = Resource.TUNING_SETTINGS_DEFERRED, Mode = CountModeEnum.DEFERRED },
                new CountModeType() { Identity = Resource.TUNING_SETTINGS_IMMEDIATE, Mode = CountModeEnum.IMMEDIATE }
            };

            // Null raises a change for every property, so bindings made before construction
            // finished pick up the loaded values.
            this.NotifyPropertyChanged(null);

            // A global request to hide all dialogs closes this panel too.
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(payload => this.ShowTuningSettings = false);
        }

        /// <summary>
        /// Gets or sets the command called on clicking a help button.
        /// </summary>
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Gets or sets the command called on dialog being closed.
        /// </summary>
        public ICommand DialogClosed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show tuning settings or not.
        /// </summary>
        public bool ShowTuningSettings
        {
            get
            {
                return this.showTuningSettings;
            }

            set
            {
                this.showTuningSettings = value;
                this.NotifyPropertyChanged("ShowTuningSettings");
            }
        }

        /// <summary>
        /// Gets or sets the discrimination sensitivity.
        /// </summary>
        public ushort DiscriminationSensitivity
        {
            get
            {
                return this.algModel.DeviceModel.AdvancedTuningSettingsModel.DiscriminationSensitivity;
            }

            // Unlike UpdateDiscriminationSensitivity, this setter does not write to the device or
            // raise a change notification.
            set
            {
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.DiscriminationSensitivity = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the discrimination sensitivity slider should be enabled.
        /// </summary>
        public bool DiscriminationSensitivitySliderIsEnabled
        {
            get
            {
                // The slider is enabled only for values strictly between 0 and 100. For example, 0
                // and 100 both disable it, and 50 enables it.
                return this.DiscriminationSensitivity > 0 && this.DiscriminationSensitivity < 100;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether large target couple counting is enabled.
        /// </summary>
        public bool LargeTargetCoupleCounting
        {
            get
            {
                return this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsCoupleCountingEnabled;
            }

            set
            {
                // The model is updated first, so the write that follows sends the new value. The
                // getter reads straight from the model, so the UI reflects the value once the
                // write refreshes the bindings.
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsCoupleCountingEnabled = value;
                this.SaveDataToUnit();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether extended grouping mode is enabled.
        /// </summary>
        public bool ExtendedGroupingMode
        {
            get
            {
                return this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsExtendedGroupingModeEnabled;
            }

            set
            {
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsExtendedGroupingModeEnabled = value;
                this.SaveDataToUnit();
            }
        }

        /// <summary>
        /// Gets the extended grouping mode visibility.
        /// </summary>
        public Visibility ExtendedGroupingModeVisibility
        {
            get
            {
                if (this.algModel != null)
                {
                    // Extended grouping is hidden when the master's product ID starts with IRC4,
                    // ignoring case.
                    if (this.algModel.GroupModel.Master.ProductID.StartsWith("IRC4", StringComparison.OrdinalIgnoreCase))
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether deferred initialisation is enabled.
        /// </summary>
        public bool DeferredInitialisation
        {
            get
            {
                return this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsDeferredInitialisationEnabled;
            }

            set
            {
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.IsDeferredInitialisationEnabled = value;
                this.SaveDataToUnit();
            }
        }

        /// <summary>
        /// Gets the count mode visibility.
        /// </summary>
        public Visibility CountModeVisibility
        {
            get
            {
                if (this.algModel != null)
                {
                    // Count mode is hidden when the master's build revision is greater than the
                    // CAN I/O support minimum build version.
                    if (BuildVersionValidator.BuildRevisionGreaterThan(this.algModel.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the count mode types.
        /// </summary>
        public List<CountModeType> CountModeTypes { get; private set; }

        /// <summary>
        /// Gets or sets the selected count mode.
        /// </summary>
        public CountModeEnum SelectedCountMode
        {
            get
            {
                return this.selectedCountMode;
            }

            set
            {
                // The field is set before saving, because SaveGlobalCountMode reads the fields to
                // build the device mode.
                this.selectedCountMode = value;
                this.SaveGlobalCountMode();
                // U-turn counting is shown only in deferred mode, so its visibility has to be
                // re-evaluated when the mode changes.
                this.NotifyPropertyChanged("CountUTurnsVisibility");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to perform the anti-dithering algorithm.
        /// </summary>
        public bool AntiDither
        {
            get
            {
                return this.antiDither;
            }

            set
            {
                this.antiDither = value;
                this.SaveGlobalCountMode();
                this.NotifyPropertyChanged("AntiDither");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to count U-turns.
        /// </summary>
        public bool CountUTurns
        {
            get
            {
                return this.countUTurns;
            }

            set
            {
                this.countUTurns = value;
                this.SaveGlobalCountMode();
                this.NotifyPropertyChanged("CountUTurns");
            }
        }

        /// <summary>
        /// Gets the count mode visibility of the u turns type.
        /// </summary>
        public Visibility CountUTurnsVisibility
        {
            get
            {
                if (this.selectedCountMode == CountModeEnum.DEFERRED)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets a command to retry the tuning settings write on failure.
        /// </summary>
        private ICommand RetryTuningSettingsWrite { get; set; }

        /// <summary>
        /// Gets or sets a command to don't change the tuning settings write on failure.
        /// </summary>
        private ICommand DoneTuningSettingsWrite { get; set; }

        /// <summary>
        /// Update the discrimination sensitivity.
        /// </summary>
        /// <param name="sensitivity">New sensitivity.</param>
        internal void UpdateDiscriminationSensitivity(ushort sensitivity)
        {
            // This writes to the device immediately, with the same progress and failure handling
            // as the other settings.
            this.algModel.DeviceModel.AdvancedTuningSettingsModel.DiscriminationSensitivity = sensitivity;
            this.SaveDataToUnit();
        }

        /// <summary>
        /// Load a global count mode.
        /// </summary>
        private void LoadGlobalCountMode()
        {
            // Defaults apply when there is no model, and for any stored mode not matched below.
            // DEFERRED is one such mode, so it loads as deferred with both
            // checkboxes cleared.
            this.selectedCountMode = CountModeEnum.DEFERRED;
            this.antiDither = false;
            this.countUTurns = false;

            if (this.algModel != null)
            {
                // Four device modes are folded into a mode choice and two checkboxes.
                // Anti-dithering is set only for the immediate mode, and U-turn counting only for
                // the deferred mode.
                switch (this.algModel.DeviceModel.AdvancedTuningSettingsModel.GlobalCountMode)
                {
                    case CountMode.DEFERRED_COUNT_U_TURNS:
                        this.countUTurns = true;
                        break;

                    case CountMode.IMMEDIATE_ANTI_DITHER:
                        this.antiDither = true;
                        this.selectedCountMode = CountModeEnum.IMMEDIATE;
                        break;

                    case CountMode.IMMEDIATE:
                        this.selectedCountMode = CountModeEnum.IMMEDIATE;
                        break;
                }
            }

            this.NotifyPropertyChanged("SelectedCountMode");
            this.NotifyPropertyChanged("AntiDither");
            this.NotifyPropertyChanged("CountUTurns");
        }

        /// <summary>
        /// Save a global count mode.
        /// </summary>
        private void SaveGlobalCountMode()
        {
            // This reverses the loading step. Deferred plus U-turns gives DEFERRED_COUNT_U_TURNS,
            // and deferred alone gives DEFERRED, whatever AntiDither holds. The
            // CountUTurns value is likewise ignored for immediate mode.
            if (this.selectedCountMode == CountModeEnum.DEFERRED)
            {
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.GlobalCountMode = this.countUTurns ? CountMode.DEFERRED_COUNT_U_TURNS : CountMode.DEFERRED;
            }
            else if (this.SelectedCountMode == CountModeEnum.IMMEDIATE)
            {
                this.algModel.DeviceModel.AdvancedTuningSettingsModel.GlobalCountMode = this.antiDither ? CountMode.IMMEDIATE_ANTI_DITHER : CountMode.IMMEDIATE;
            }

            // This writes even when the mode value is unchanged, for example when the checkbox for
            // the other mode is toggled.
            this.SaveDataToUnit();
        }

        /// <summary>
        /// Save the data to the unit.
        /// </summary>
        private void SaveDataToUnit()
        {
            // Every change writes the whole advanced tuning settings block, not just the field
            // that changed. The progress notice goes up first, and any earlier failure prompt is
            // cleared so only one prompt stands at a time.
            PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent { Show = true });

            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });

            this.algModel.DeviceModel.WriteAdvancedTuningSettings(
                (CommsTaskResult result) =>
                    {
                        // The progress notice is hidden on every outcome before the result is
                        // checked. Otherwise a failed or unrecognised write would leave it
                        // showing.
                        PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent { Show = false });

                        if (result == CommsTaskResult.PASS)
                        {
                            // Passing null refreshes every binding, so the panel shows what the
                            // model now holds after the write.
                            this.NotifyPropertyChanged(null);
                            return;
                        }

                        // Only Fail raises the retry or dismiss prompt. Retry runs the same full
                        // write again, and Done just hides the prompt.
                        if (result == CommsTaskResult.FAIL)
                        {
                            GlobalErrorDialogEvent ge = new GlobalErrorDialogEvent();
                            ge.Show = true;
                            ge.ErrorTitle = Resource.TUNING_SETTINGS_WRITE_FAIL_TITLE;
                            ge.ErrorDescription = Resource.TUNING_SETTINGS_WRITE_FAIL_DESCRIPTION;
                            ge.ErrorCode = Resource.TUNING_SETTINGS_WRITE_FAIL_ERROR_CODE;
                            ge.ShowRetryButton = true;
                            ge.RetryHandler = this.RetryTuningSettingsWrite;
                            ge.ShowDoneButton = true;
                            ge.DoneHandler = this.DoneTuningSettingsWrite;
                            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(ge);
                            return;
                        }

                        // Any result other than Success or Fail refreshes the bindings without any
                        // prompt.
                        this.NotifyPropertyChanged(null);
                    });
        }

        /// <summary>
        /// Finish to commit the data to the unit.
        /// </summary>
        private void DoneWritingDataToUnit()
        {
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent { Show = false });
        }
    }
}
