using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using CommsModel;
using JaldeRix.Commands;
using PeopleCounterModel;
using UniversalModel;
using VelriBex;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
    /// <summary>
    /// A display item pairing a deferred count line's U-turn handling with its label.
    /// </summary>
    public class UTurnModeType
    {
        public string Identity { get; set; }
        public CountMode Mode { get; set; }
    }

    /// <summary>
    /// The count line settings dialog: the line's name, and its count mode (immediate, with or
    /// without anti-dither, or deferred with its U-turn handling). Save writes the line, and the
    /// basic register that counts it, to the unit.
    /// </summary>
    public class CountLineSettingsViewModel : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// Longest name a count line may have.
        /// </summary>
        private const int MaxNameLength = 255;

        /// <summary>
        /// The algorithm layer the line belongs to.
        /// </summary>
        private readonly PeopleCounterAlgorithmLayer algorithmLayer;

        /// <summary>
        /// The count line.
        /// </summary>
        private readonly IndividualCountLineModel countLine;

        /// <summary>
        /// The basic register that counts the line, or null.
        /// </summary>
        private readonly IndividualCounterModel counter;

        private bool showDialog;
        private string name = string.Empty;
        private string nameErrorString = string.Empty;
        private CountModeEnum selectedCountMode;
        private bool antiDither;
        private CountMode selectedUTurnMode = CountMode.DEFERRED;

        /// <summary>
        /// Initializes a new instance of the CountLineSettingsViewModel class.
        /// </summary>
        /// <param name="algorithmLayer">The algorithm layer the line belongs to</param>
        /// <param name="countLine">The count line</param>
        /// <param name="counter">The basic register that counts the line, or null</param>
        internal CountLineSettingsViewModel(PeopleCounterAlgorithmLayer algorithmLayer, IndividualCountLineModel countLine, IndividualCounterModel counter)
        {
            this.algorithmLayer = algorithmLayer;
            this.countLine = countLine;
            this.counter = counter;

            this.CountModes = new List<CountModeType>
            {
                new CountModeType { Identity = Resource.COUNTLINE_SETTINGS_IMMEDIATE, Mode = CountModeEnum.IMMEDIATE },
                new CountModeType { Identity = Resource.COUNTLINE_SETTINGS_DEFERRED, Mode = CountModeEnum.DEFERRED }
            };
            this.UTurnModes = new List<UTurnModeType>
            {
                new UTurnModeType { Identity = Resource.COUNTLINE_SETTINGS_IGNORE_U_TURNS, Mode = CountMode.DEFERRED },
                new UTurnModeType { Identity = Resource.COUNTLINE_SETTINGS_COUNT_U_TURNS, Mode = CountMode.DEFERRED_COUNT_U_TURNS },
                new UTurnModeType { Identity = Resource.COUNTLINE_SETTINGS_COUNT_U_TURNS_ONLY, Mode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS }
            };

            this.SaveButton = new DelegateCommand(o => this.SaveDataToUnit(), o => this.GetViewModelErrorState() != ErrorInfoType.Error);
            this.DialogClosed = new DelegateCommand(o => this.ShowDialog = false, o => true);
            this.RetryButton = new DelegateCommand(o => this.SaveDataToUnit(), o => true);
            this.DoneButton = new DelegateCommand(o => PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false }), o => true);
        }

        /// <summary>
        /// Gets the dialog title.
        /// </summary>
        public string Title
        {
            get { return Resource.COUNTLINE_SETTINGS_TITLE; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog is shown. Opening it loads the line's
        /// current settings.
        /// </summary>
        public bool ShowDialog
        {
            get
            {
                return this.showDialog;
            }

            set
            {
                if (value && !this.showDialog)
                {
                    this.LoadFromModel();
                }

                this.showDialog = value;
                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = value });
                this.NotifyPropertyChanged("ShowDialog");
            }
        }

        /// <summary>
        /// Gets or sets the line's name; it is validated as it changes.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                ErrorInfo info = this.ValidateName(value);
                this.SetErrorState("Name", info);
                ((DelegateCommand)this.SaveButton).RaiseCanExecuteChanged();
                this.NotifyPropertyChanged("Name");
                this.NameErrorString = info.Information;
            }
        }

        /// <summary>
        /// Gets the text that explains the name's validation state.
        /// </summary>
        public string NameErrorString
        {
            get
            {
                return this.nameErrorString;
            }

            private set
            {
                this.nameErrorString = value;
                this.NotifyPropertyChanged("NameErrorString");
            }
        }

        /// <summary>
        /// Gets the count modes offered.
        /// </summary>
        public List<CountModeType> CountModes { get; private set; }

        /// <summary>
        /// Gets or sets the chosen count mode.
        /// </summary>
        public CountModeEnum SelectedCountMode
        {
            get
            {
                return this.selectedCountMode;
            }

            set
            {
                this.selectedCountMode = value;
                this.NotifyPropertyChanged("SelectedCountMode");
                this.NotifyPropertyChanged("AntiDitherVisibility");
                this.NotifyPropertyChanged("UTurnModeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an immediate line uses anti-dither.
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
                this.NotifyPropertyChanged("AntiDither");
            }
        }

        /// <summary>
        /// Gets the U-turn handling offered for a deferred line.
        /// </summary>
        public List<UTurnModeType> UTurnModes { get; private set; }

        /// <summary>
        /// Gets or sets the chosen U-turn handling of a deferred line.
        /// </summary>
        public CountMode SelectedUTurnMode
        {
            get
            {
                return this.selectedUTurnMode;
            }

            set
            {
                this.selectedUTurnMode = value;
                this.NotifyPropertyChanged("SelectedUTurnMode");
            }
        }

        /// <summary>
        /// Gets whether the anti-dither choice is shown: only immediate lines have it.
        /// </summary>
        public Visibility AntiDitherVisibility
        {
            get { return this.selectedCountMode == CountModeEnum.IMMEDIATE ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Gets whether the U-turn choice is shown: only deferred lines have it.
        /// </summary>
        public Visibility UTurnModeVisibility
        {
            get { return this.selectedCountMode == CountModeEnum.DEFERRED ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Gets the command that saves the settings to the unit.
        /// </summary>
        public ICommand SaveButton { get; private set; }

        /// <summary>
        /// Gets the command that closes the dialog without saving.
        /// </summary>
        public ICommand DialogClosed { get; private set; }

        /// <summary>
        /// Gets the command that retries a failed write.
        /// </summary>
        public ICommand RetryButton { get; private set; }

        /// <summary>
        /// Gets the command that dismisses a failed write.
        /// </summary>
        public ICommand DoneButton { get; private set; }

        /// <summary>
        /// The count mode the dialog's choices stand for.
        /// </summary>
        internal CountMode ChosenCountMode
        {
            get
            {
                if (this.selectedCountMode == CountModeEnum.IMMEDIATE)
                {
                    return this.antiDither ? CountMode.IMMEDIATE_ANTI_DITHER : CountMode.IMMEDIATE;
                }

                return this.selectedUTurnMode;
            }
        }

        /// <summary>
        /// Fills the dialog from the line: its name and count mode. A line whose mode is not set
        /// starts as deferred, the mode new lines get.
        /// </summary>
        private void LoadFromModel()
        {
            this.InitErrorModel();
            switch (this.countLine.CountMode)
            {
                case CountMode.IMMEDIATE:
                case CountMode.IMMEDIATE_ANTI_DITHER:
                    this.SelectedCountMode = CountModeEnum.IMMEDIATE;
                    this.AntiDither = this.countLine.CountMode == CountMode.IMMEDIATE_ANTI_DITHER;
                    this.SelectedUTurnMode = CountMode.DEFERRED;
                    break;
                case CountMode.DEFERRED_COUNT_U_TURNS:
                case CountMode.DEFERRED_ONLY_COUNT_U_TURNS:
                    this.SelectedCountMode = CountModeEnum.DEFERRED;
                    this.AntiDither = false;
                    this.SelectedUTurnMode = this.countLine.CountMode;
                    break;
                default:
                    this.SelectedCountMode = CountModeEnum.DEFERRED;
                    this.AntiDither = false;
                    this.SelectedUTurnMode = CountMode.DEFERRED;
                    break;
            }

            this.Name = this.counter != null ? this.counter.CounterName : this.countLine.Name;
        }

        /// <summary>
        /// Validates a name: not empty, at most 255 characters, letters, digits, spaces and
        /// underscores only; a line with a register must also pass the register name rules.
        /// </summary>
        /// <param name="value">The name</param>
        /// <returns>The validation result</returns>
        private ErrorInfo ValidateName(string value)
        {
            ErrorInfo info = new ErrorInfo();
            if (string.IsNullOrWhiteSpace(value))
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = Resource.COUNTLINE_SETTING_NAME_VALUE_EMPTY;
            }
            else if (value.Length > MaxNameLength)
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = Resource.COUNTLINE_SETTING_NAME_TO_LONG;
            }
            else if (!Regex.IsMatch(value, "^[A-Za-z0-9 _]+$"))
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = Resource.COUNTLINE_SETTING_NAME_INVALID_NAME;
            }
            else if (this.counter != null)
            {
                info = RegisterDescriptionValidationViewModelBase.ValidateDescription(value, this.counter.CounterName, this.algorithmLayer);
            }

            return info;
        }

        /// <summary>
        /// Puts the settings into the line (and its register) and writes them to the unit. Success
        /// refreshes the count lines; failure offers a retry.
        /// </summary>
        private void SaveDataToUnit()
        {
            this.countLine.Name = this.name;
            this.countLine.CountMode = this.ChosenCountMode;
            if (this.counter != null)
            {
                this.counter.CounterName = this.name;
            }

            this.ShowDialog = false;
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent { Show = false });
            PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent { Show = true });

            this.algorithmLayer.DeviceModel.WriteCountlineAndCounterSettings(result =>
            {
                PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent { Show = false });
                if (result == CommsTaskResult.PASS)
                {
                    PritaraEventManager.GetInstance().FireEvent(new CounterSettingsUpdateEvent());
                }
                else if (result == CommsTaskResult.FAIL)
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent
                    {
                        Show = true,
                        ErrorTitle = Resource.COUNTLINE_WRITE_FAIL_TITLE,
                        ErrorDescription = Resource.COUNTLINE_WRITE_FAIL_DESCRIPTION,
                        ErrorCode = Resource.COUNTLINE_WRITE_FAIL_ERROR_CODE,
                        ShowRetryButton = true,
                        RetryHandler = this.RetryButton,
                        ShowDoneButton = true,
                        DoneHandler = this.DoneButton
                    });
                }
            });
        }
    }
}
