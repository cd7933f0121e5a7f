/*
 * Holds the editable state of one CAN I/O channel for a settings screen: its usage mode, label,
 * register rows and an optional pulse-width gate with a lower and an upper limit. Changes to
 * Usage, Label or a register row lead into ValidateAllFields, which re-checks the label and both
 * gate limits, records each result through SetErrorState and then asks the parent's save command
 * to re-check. The two limit setters validate against each other, and each re-assigns the other
 * when its own value changes, so both fields show a consistent error. FilterSettingsState folds
 * the two per-limit states into one summary, and IsCANIOValid combines that summary with this view
 * model's error state and the error state of every register row.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// SetErrorState, GetViewModelErrorState, ErrorStateFlagToValidationState, SetProperty and
    /// NotifyPropertyChanged are not defined in this class, so they come from the base class chain.
    /// </summary>
    public class CANIOViewModel : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// Owning settings view model: ShowPopup copies its value into the parent's background
        /// flag, validation checks the parent's SaveCommand, and label validation reads its
        /// AlgorithmLayer, so it must be non-null before any of these run.
        /// </summary>
        private InputOutputSettingsViewModel parent;
        private string label;
        private string labelErrorString;
        private int labelValidationState;
        private AvailableRegister inputRegister;
        /// <summary>
        /// Channel mode as read by the derived flags: any value above 0 counts as enabled, 1 means
        /// input and 2 means output.
        /// </summary>
        private int usage;
        private bool isExclusiveInput;
        private bool isRelay;
        private bool isCANIORelay;
        private string pulseGateLowerLimit;
        private string pulseGateUpperLimit;
        private bool showPopup;
        private bool pulseGateEnabled;
        private bool pulseGateUpperLimitEnabled;
        private bool pulseGateLowerLimitEnabled;
        private int pulseGateLowerLimitValidationState;
        private string pulseGateLowerLimitErrorString;
        private int pulseGateUpperLimitValidationState;
        private string pulseGateUpperLimitErrorString;
        /// <summary>
        /// Outcome of the last assignment to each limit: NotSet for null, Set when it validated as
        /// Correct, Error otherwise. Only the limit setters and PulseGateEnabled change these, and
        /// ValidateAllFields does not, so FilterSettingsState follows the setters alone.
        /// </summary>
        private CANIOFilterSettingsState lowerLimitState = CANIOFilterSettingsState.NotSet;
        private CANIOFilterSettingsState upperLimitState = CANIOFilterSettingsState.NotSet;
        
        /// <summary>
        /// Raised at the end of every UpdateRegistersIfRequired call, after the register rows have
        /// been rebalanced and revalidated.
        /// </summary>
        public event EventHandler<EventArgs> SelectedRegisterChanged;
        
        /// <summary>
        /// Raised after every Usage change and every Label assignment, not only when the channel is
        /// switched to input.
        /// </summary>
        public event EventHandler<EventArgs> InputRegisterChanged;

        public CANIOViewModel(InputOutputSettingsViewModel parent)
        {
            this.parent = parent;
            // Starts at -1 until a caller sets it; ValidateLabelName uses it to tell this
            // channel's own pool registers apart from those of other channels.
            this.ChannelID = -1;
            this.AvailableRegisterPool = new ObservableCollection<AvailableRegister>();
            this.SelectedRegisters = new ObservableCollection<SelectedRegister>();

            // Both commands can always run; they go through ShowPopup, so the parent's background
            // flag opens and closes together with the filter popup.
            this.ShowPopupCommand = new JaldeRix.Commands.DelegateCommand(o => this.ShowPopup = true, o => true);
            this.CloseFilterSettings = new JaldeRix.Commands.DelegateCommand(o => this.ShowPopup = false, o => true);
        }

        public System.Windows.Input.ICommand ShowPopupCommand { get; set; }

        public System.Windows.Input.ICommand CloseFilterSettings { get; set; }

        public int PulseGateLowerLimitValidationState
        {
            get { return pulseGateLowerLimitValidationState; }
            set { pulseGateLowerLimitValidationState = value; NotifyPropertyChanged("PulseGateLowerLimitValidationState"); }
        }

        public string PulseGateLowerLimitErrorString
        {
            get { return pulseGateLowerLimitErrorString; }
            set { pulseGateLowerLimitErrorString = value; NotifyPropertyChanged("PulseGateLowerLimitErrorString"); }
        }

        public int PulseGateUpperLimitValidationState
        {
            get { return pulseGateUpperLimitValidationState; }
            set { pulseGateUpperLimitValidationState = value; NotifyPropertyChanged("PulseGateUpperLimitValidationState"); }
        }

        public string PulseGateUpperLimitErrorString
        {
            get { return pulseGateUpperLimitErrorString; }
            set { pulseGateUpperLimitErrorString = value; NotifyPropertyChanged("PulseGateUpperLimitErrorString"); }
        }

        public bool ShowPopup
        {
            get { return showPopup; }
            set
            {
                showPopup = value;
                // Reads parent without a check, so opening or closing the popup needs a parent.
                this.parent.ShowPopupBackground = value;
                NotifyPropertyChanged("ShowPopup");
            }
        }

        public string Name { get; set; }

        public int Usage
        {
            get
            {
                return this.usage;
            }

            set
            {
                // Only a real change does anything, so assigning the current mode again raises no
                // notifications and skips revalidation.
                if (this.usage != value)
                {
                    this.usage = value;
                    NotifyPropertyChanged("Usage");
                    NotifyPropertyChanged("IsEnabled");
                    NotifyPropertyChanged("IsCANIOOnly");
                    NotifyPropertyChanged("IsInput");
                    NotifyPropertyChanged("DisplayFilterSettings");
                    NotifyPropertyChanged("IsOutput");
                    NotifyPropertyChanged("NormallyOpenString");
                    NotifyPropertyChanged("NormallyClosedString");
                    NotifyPropertyChanged("Normally");
                    NotifyPropertyChanged(null);

                    // Rebalances the register rows first, so the InputRegisterChanged handlers
                    // below see the final row list.
                    this.UpdateRegistersIfRequired();

                    // Only a switch to input (1) rebuilds inputRegister from the current label; a
                    // switch to any other mode keeps the previous instance.
                    if (this.Usage == 1)
                    {
                        this.Label = this.Label; // Need to manually refresh the label...
                        this.inputRegister = new AvailableRegister(this)
                        {
                            Name = this.Label,
                            Enabled = true
                        };
                    }

                    if (this.InputRegisterChanged != null)
                    {
                        this.InputRegisterChanged(this, new EventArgs());
                    }

                    // Usage decides whether the label is validated at all, so a mode change must
                    // re-run validation; for example, moving from 1 to 2 clears any label error.
                    this.ValidateAllFields();
                    if(this.parent != null)
                    {
                        parent.SaveCommand.CanExecute(null);
                    }
                }
            }
        }

        public bool PulseGateUpperLimitEnabled
        {
            get
            {
                return this.pulseGateUpperLimitEnabled;
            }

            set
            {
                // The flag is stored before PulseGateUpperLimit is assigned, because the limit
                // setter and the lower-limit cross-check read this flag and must see the new
                // value.
                this.pulseGateUpperLimitEnabled = value;
                if (this.pulseGateUpperLimitEnabled)
                {
                    // Enabling always resets the limit to 65534, the highest value the validators
                    // accept, even if the flag was already on, so any value entered earlier is
                    // overwritten; disabling clears it to null, which sets upperLimitState to
                    // NotSet.
                    this.PulseGateUpperLimit = "65534";
                }
                else
                {
                    this.PulseGateUpperLimit = null;
                }

                this.ValidateAllFields();

                this.NotifyPropertyChanged("PulseGateUpperLimitEnabled");
            }
        }

        public bool PulseGateLowerLimitEnabled
        {
            get
            {
                return this.pulseGateLowerLimitEnabled;
            }

            set
            {
                this.pulseGateLowerLimitEnabled = value;
                if (this.pulseGateLowerLimitEnabled)
                {
                    // Enabling always resets the limit to 1, the smallest value the validators
                    // accept; disabling clears it to null, which sets lowerLimitState to NotSet.
                    this.PulseGateLowerLimit = "1";
                }
                else
                {
                    this.PulseGateLowerLimit = null;
                }

                this.ValidateAllFields();

                this.NotifyPropertyChanged("PulseGateLowerLimitEnabled");
            }
        }

        public string PulseGateLowerLimit
        {
            get
            {
                return this.pulseGateLowerLimit;
            }

            set
            {
                int upperLimitVal = 0;

                ErrorInfo info = new ErrorInfo();

                // Validate the this instance
                // With the upper limit disabled, the lower limit is checked against 65535; an
                // enabled but unparsable upper limit gives null, which skips the cross-check.
                var upperLimit = !this.PulseGateUpperLimitEnabled
                    ? (int?)ushort.MaxValue
                    : !int.TryParse(this.pulseGateUpperLimit, out upperLimitVal) ? (int?)null : upperLimitVal;

                // The new value is validated before it is stored, against the current upper limit,
                // so the state and error text describe the incoming value.
                info = this.ValidatePulseWidthLowerGate(value, upperLimit);

                if (value == null)
                {
                    this.lowerLimitState = CANIOFilterSettingsState.NotSet;
                }
                else if (info.ErrorType == ErrorInfoType.Correct)
                {
                    this.lowerLimitState = CANIOFilterSettingsState.Set;
                }
                else
                {
                    this.lowerLimitState = CANIOFilterSettingsState.Error;
                }

                // The other limit is re-validated only when this value really changes. Its setter
                // then sees its own value unchanged and does not call back here, so the mutual
                // check ends after one round. Example: upper "100", lower set to "150" gives "less
                // than the upper gate", and re-assigning "100" to the upper limit checks it
                // against 150 and gives "greater than the lower gate", so both fields show an
                // error.
                if (this.pulseGateLowerLimit != value)
                {
                    this.pulseGateLowerLimit = value;
                    // A null upper limit is not re-assigned, since there is nothing to check it
                    // against.
                    if (this.pulseGateUpperLimit != null)
                    {
                        this.PulseGateUpperLimit = this.pulseGateUpperLimit;
                    }

                    NotifyPropertyChanged("FilterSettingsState");
                }

                // The error state, validation state and message are published even when the value
                // is unchanged, so re-assigning the same text refreshes the displayed error.
                SetErrorState("PulseGateLowerLimit", info);
                this.PulseGateLowerLimitValidationState = ErrorStateFlagToValidationState(info.ErrorType);
                this.PulseGateLowerLimitErrorString = info.Information;
                this.ValidationUpdated();
                NotifyPropertyChanged("PulseGateLowerLimit");
            }
        }

        public string PulseGateUpperLimit
        {
            get
            {
                return this.pulseGateUpperLimit;
            }

            set
            {
                int lowerLimitVal = 0;
                ErrorInfo info = new ErrorInfo();

                // With the lower limit disabled, the upper limit is checked against 0, which never
                // fails after the range check; an enabled lower limit that does not parse gives
                // null, which skips the cross-check.
                var lowerLimit = !this.PulseGateLowerLimitEnabled
                    ? (int?)0
                    : !int.TryParse(this.pulseGateLowerLimit, out lowerLimitVal) ? (int?)null : lowerLimitVal;

                info = this.ValidatePulseWidthUpperGate(value, lowerLimit);

                if (value == null)
                {
                    this.upperLimitState = CANIOFilterSettingsState.NotSet;
                }
                else if (info.ErrorType == ErrorInfoType.Correct)
                {
                    this.upperLimitState = CANIOFilterSettingsState.Set;
                }
                else
                {
                    this.upperLimitState = CANIOFilterSettingsState.Error;
                }

                if (this.pulseGateUpperLimit != value)
                {

                    // The field is stored before the lower limit is re-assigned, so the lower
                    // setter parses the new upper value for its cross-check.
                    this.pulseGateUpperLimit = value;
                    if (this.pulseGateLowerLimit != null)
                    {
                        this.PulseGateLowerLimit = this.pulseGateLowerLimit;
                    }

                    NotifyPropertyChanged("FilterSettingsState");
                }

                SetErrorState("PulseGateUpperLimit", info);
                this.PulseGateUpperLimitValidationState = ErrorStateFlagToValidationState(info.ErrorType);
                this.PulseGateUpperLimitErrorString = info.Information;
                this.ValidationUpdated();
                NotifyPropertyChanged("PulseGateUpperLimit");
            }
        }

        public bool PulseGateEnabled
        {
            get
            {
                return this.pulseGateEnabled;
            }

            set
            {
                this.pulseGateEnabled = value;
                // Turning the gate off disables both limits, which nulls them, and forces both
                // states to NotSet so FilterSettingsState reports NotSet. Turning it on enables
                // neither limit.
                if (!this.pulseGateEnabled)
                {
                    this.PulseGateLowerLimitEnabled = false;
                    this.PulseGateUpperLimitEnabled = false;

                    this.lowerLimitState = CANIOFilterSettingsState.NotSet;
                    this.upperLimitState = CANIOFilterSettingsState.NotSet;

                    NotifyPropertyChanged("FilterSettingsState");
                }

                this.NotifyPropertyChanged("PulseGateEnabled");
            }
        }

        public bool Pullup { get; set; }

        public int Normally { get; set; }

        /// <summary>
        /// The input wording takes precedence over the relay wording, and outputs that are not CAN
        /// I/O relays get the combined text. The Usage and IsCANIORelay setters raise change
        /// notices for it.
        /// </summary>
        public string NormallyOpenString
        {
            get
            {
                if (this.IsInput)
                {
                    return "High";
                }
                else if (this.IsCANIORelay)
                {
                    return "Open";
                }

                return "Open (High)";
            }
        }

        public string NormallyClosedString
        {
            get
            {
                if (this.IsInput)
                {
                    return "Low";
                }
                else if (this.IsCANIORelay)
                {
                    return "Closed";
                }

                return "Closed (Low)";
            }
        }

        public bool IsExclusiveInput
        {
            get
            {
                return this.isExclusiveInput;
            }

            set
            {
                this.isExclusiveInput = value;
                NotifyPropertyChanged("IsExclusiveInput");
            }
        }


        /// <summary>
        /// Any positive Usage counts as enabled, including values other than 1 and 2, which then
        /// count as neither input nor output.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.Usage > 0;
            }
        }

        public bool IsInput
        {
            get
            {
                return this.Usage == 1;
            }
        }

        /// <summary>
        /// SupportsFilterSettings raises no change notice, so the view re-reads this only when
        /// Usage changes or a full refresh is raised.
        /// </summary>
        public bool DisplayFilterSettings
        {
            get
            {
                return this.SupportsFilterSettings && this.Usage == 1;
            }
        }

        public bool IsOutput
        {
            get
            {
                return this.Usage == 2;
            }
        }

        public bool IsRelay
        {
            get
            {
                return this.isRelay;
            }

            set
            {
                this.isRelay = value;
                NotifyPropertyChanged("IsRelay");
                NotifyPropertyChanged("IsATypeOfRelay");
            }
        }

        public bool IsCANIO { get; set; }

        /// <summary>
        /// IsCANIO is a plain auto-property without notification, so a change to it shows only when
        /// another setter raises a notice for this property or a full refresh.
        /// </summary>
        public bool IsCANIOOnly
        {
            get
            {
                return this.IsCANIO && !this.IsATypeOfRelay && this.IsEnabled;
            }
        }

        public bool IsCANIORelay
        {
            get
            {
                return this.isCANIORelay;
            }

            set
            {
                this.isCANIORelay = value;
                NotifyPropertyChanged("IsCANIORelay");
                NotifyPropertyChanged("IsATypeOfRelay");
                NotifyPropertyChanged("NormallyOpenString");
                NotifyPropertyChanged("NormallyClosedOpenString");
                NotifyPropertyChanged("Normally");
                NotifyPropertyChanged(null);
            }
        }

        public bool ShowDefaultStateAsOpenHighClosedLow
        {
            get
            {
                // True only for outputs that are not CAN I/O relays; IsRelay does not affect it.
                return this.IsOutput && !IsCANIORelay;
            }
        }

        public bool IsATypeOfRelay
        {
            get
            {
                // Reads the isCANIORelay field and the IsRelay property, so either kind of relay
                // makes this true.
                return this.isCANIORelay || this.IsRelay;
            }
        }

        public ObservableCollection<SelectedRegister> SelectedRegisters { get; set; }

        public ObservableCollection<AvailableRegister> AvailableRegisterPool { get; set; }

        public string Label
        {
            get { return this.label; }
            // Every assignment notifies and revalidates, even with the same text, through
            // LabelHasChanged; this also raises InputRegisterChanged each time.
            set { this.label = value; NotifyPropertyChanged("Label");  this.LabelHasChanged(); }
        }

        public int LabelValidationState
        {
            get { return labelValidationState; }
            set { this.SetProperty(ref labelValidationState, value, () => this.LabelValidationState); }
        }

        public string LabelErrorString
        {
            get { return labelErrorString; }
            set { this.SetProperty(ref labelErrorString, value, () => this.LabelErrorString); }
        }

        public int ChannelID { get; set; }

        /// <summary>
        /// Error takes precedence over Set, and Set over NotSet. Example: lower Set and upper
        /// NotSet gives Set; lower Error and upper Set gives Error; both NotSet gives NotSet.
        /// </summary>
        public CANIOFilterSettingsState FilterSettingsState
        {
            get
            {
                if (upperLimitState == CANIOFilterSettingsState.Error || lowerLimitState == CANIOFilterSettingsState.Error)
                {
                    return CANIOFilterSettingsState.Error;
                }
                if (upperLimitState == CANIOFilterSettingsState.Set || lowerLimitState == CANIOFilterSettingsState.Set)
                {
                    return CANIOFilterSettingsState.Set;
                }

                return CANIOFilterSettingsState.NotSet;
            }
        }

        internal bool SupportsFilterSettings { get; set; }

        /// <summary>
        /// Adds the first empty register row; this must run before AddSelectedRegister, whose
        /// Last() call throws on an empty collection.
        /// </summary>
        public void InitialSetup()
        {
            this.AddEmptyRegister();
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Adds no new row: it fills the last row with the first of that row's available registers
        /// that has exactly this name, is enabled and is not a category title. If none matches, the
        /// row's Register becomes null.
        /// </summary>
        public SelectedRegister AddSelectedRegister(string registerName)
        {
            SelectedRegister lastRegister = this.SelectedRegisters.Last();

            var selectedRegister = lastRegister.AvailableRegisters
                .FirstOrDefault(r => r.Name == registerName && r.Enabled && !r.CategoryTitle);
            lastRegister.Register = selectedRegister;
            return lastRegister;
        }

        public SelectedRegister AddSelectedRegister(string registerName, ushort pulseWidth)
        {
            SelectedRegister lastRegister = this.AddSelectedRegister(registerName);
            // Stores the width as its decimal text, e.g. 250 becomes "250".
            lastRegister.PulseWidth = pulseWidth.ToString();
            return lastRegister;
        }

        /// <summary>
        /// Propagates when CANIO Info is changed - updates parent's save button
        /// </summary>
        internal void ValidationUpdated()
        {            
            // Only SaveCommand is checked for null; parent itself is dereferenced directly.
            if (parent.SaveCommand != null)
                parent.SaveCommand.CanExecute(null);
        }

        internal bool IsCANIOValid()
        {
            // A disabled channel (Usage 0 or below) is always valid. An enabled one needs no Error
            // in this view model's state and none in any register row, and, only while the gate is
            // on, a filter summary that is not Error.
            if (this.Usage > 0)
            {
                var filterSettingsValid = !PulseGateEnabled || FilterSettingsState != CANIOFilterSettingsState.Error;

                if (GetViewModelErrorState() != ErrorInfoType.Error
                    && SelectedRegisters.FirstOrDefault(r => r.GetViewModelErrorState() == ErrorInfoType.Error) == null)
                {
                    return filterSettingsValid;
                }
                return false;
            }

            return true;
        }

        private void AddEmptyRegister()
        {
            SelectedRegister emptyRegister = new SelectedRegister(this);
            // Hooks the row so that changing its register rebalances the rows;
            // UpdateRegistersIfRequired unhooks a row before removing it.
            emptyRegister.SelectedRegisterChanged += new EventHandler<EventArgs>(this.SelectedRegister_Changed);
            this.SelectedRegisters.Add(emptyRegister);
        }

        private void SelectedRegister_Changed(object sender, EventArgs e)
        {
            this.UpdateRegistersIfRequired();
        }

        private void LabelHasChanged()
        {
            this.ValidateAllFields();

            if (this.InputRegisterChanged != null)
            {
                this.InputRegisterChanged(this, new EventArgs());
            }
        }

        private void UpdateRegistersIfRequired()
        {
            // Counts the rows whose register is logically the same as the first pool entry; all
            // later steps depend on that count.
            var selectedByAvailableRegister = this.SelectedRegisters.Where(r => r.Register.IsLogicallySameAs(this.AvailableRegisterPool.First()));

            if (!selectedByAvailableRegister.Any())
            {
                // With no such row, a new empty row is added, provided the pool has entries.
                // Example: rows [A, blank] where the blank is set to B leave no match, so a new
                // row is appended, giving [A, B, new].
                if (this.AvailableRegisterPool.Count > 0)
                {
                    this.AddEmptyRegister();
                }
            }
            else if (selectedByAvailableRegister.Count() > 1)
            {
                // if we've only changed one of the usage of these, delete the otherone
                var registerToRemove = selectedByAvailableRegister.First();
                registerToRemove.SelectedRegisterChanged -= this.SelectedRegister_Changed;
                this.SelectedRegisters.Remove(registerToRemove);
            }

            // Runs after the rows have been rebalanced, so validation and the event below see the
            // final row list.
            this.ValidateAllFields();

            if (this.SelectedRegisterChanged != null)
            {
                this.SelectedRegisterChanged(this, new EventArgs());
            }
        }


        private ErrorInfo ValidateLabelName(string inputName)
        {
            ErrorInfo info = new ErrorInfo();

            // Clashes only with a pool register of the same name that belongs to a different
            // channel; a register whose InputChannelID equals ChannelID never counts. The
            // description check runs only when there is no clash.
            bool hasNameClash = this.AvailableRegisterPool.Any(ar => ar.Name == inputName && !(ar.InputChannelID == this.ChannelID));
            if (hasNameClash)
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = "Name clashes with existing register";
            }
            else
            {
                info = RegisterDescriptionValidationViewModelBase.ValidateDescription(this.label, string.Empty, this.parent.AlgorithmLayer, true);
            }

            return info;
        }

        private ErrorInfo ValidatePulseWidthUpperGate(string val, int? lowerGate)
        {
            ErrorInfo info = new ErrorInfo();

            int value = 0;

            // Null or empty returns a fresh ErrorInfo unchanged, so a blank limit is left to the
            // caller.
            if (string.IsNullOrEmpty(val))
            {
                return info;
            }

            if (int.TryParse(val, out value))
            {
                // The accepted range is 1 to 65534, e.g. "70000" and "0" fail the range check and
                // "abc" fails the parse.
                if (value > ushort.MaxValue - 1 || value < 1)
                {
                    info.ErrorType = ErrorInfoType.Error;
                    info.Information = "Value must a number between 1 and 65534";
                }
                else if (lowerGate.HasValue)
                {
                    // Equal to the lower gate is accepted; only a smaller value fails. Example:
                    // lower 100 accepts "100" and rejects "99".
                    if (value < lowerGate && lowerGate.HasValue)
                    {
                        info.ErrorType = ErrorInfoType.Error;
                        info.Information = "Value must be greater than the lower gate";
                    }
                }
            }
            else
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = "Value must be a number";
            }

            return info;
        }

        private ErrorInfo ValidatePulseWidthLowerGate(string val, int? upperGate)
        {
            ErrorInfo info = new ErrorInfo();
            int value = 0;

            if (string.IsNullOrEmpty(val))
            {
                return info;
            }

            if (int.TryParse(val, out value))
            {
                // Same 1 to 65534 range as the upper gate.
                if (value > ushort.MaxValue - 1 || value < 1)
                {
                    info.ErrorType = ErrorInfoType.Error;
                    info.Information = "Value must be a number between 1 and 65534";
                }
                else if (upperGate.HasValue)
                {
                    // Equal to the upper gate is accepted; only a larger value fails. When the
                    // upper limit is disabled, the gate is 65535, which the range check already
                    // keeps out of reach, so the cross-check never fires.
                    if (upperGate < value && upperGate.HasValue)
                    {
                        info.ErrorType = ErrorInfoType.Error;
                        info.Information = "Value must be less than the upper gate";
                    }
                }
            }
            else
            {
                info.ErrorType = ErrorInfoType.Error;
                info.Information = "Value must be a number";
            }

            return info;
        }

        private void ValidateAllFields()
        {
            // Starts as Correct with an empty message, so a channel that is not an input always
            // clears its label error.
            ErrorInfo info = new ErrorInfo 
                            { ErrorType = ErrorInfoType.Correct, Information = string.Empty };

            if (this.Usage == 1)
            {
                info = this.ValidateLabelName(this.Label);
            }

            SetErrorState("Label", info);
            this.ValidationUpdated();
            NotifyPropertyChanged("Label");
            this.LabelValidationState = ErrorStateFlagToValidationState(info.ErrorType);
            this.LabelErrorString = info.Information;

            // Each limit is checked against the other with the same fallbacks as the setters. A
            // disabled limit has its error cleared with a fresh ErrorInfo, but its per-limit state
            // is not touched here.
            if (this.PulseGateUpperLimitEnabled) 
            {
                int lowerLimitVal = 0;
                string val = this.PulseGateUpperLimit;
                int? lowerGate = !this.PulseGateLowerLimitEnabled
                    ? (int?)0
                    : !int.TryParse(this.PulseGateLowerLimit, out lowerLimitVal) ? (int?)null : lowerLimitVal;

                ErrorInfo upperErrorInfo = this.ValidatePulseWidthUpperGate(val, lowerGate);
                SetErrorState("PulseGateUpperLimit", upperErrorInfo);
                this.ValidationUpdated();
                this.PulseGateUpperLimitValidationState = ErrorStateFlagToValidationState(upperErrorInfo.ErrorType);
                this.PulseGateUpperLimitErrorString = upperErrorInfo.Information;
            }
            else
            {
                // Clear the error info;
                ErrorInfo upperErrorInfo = new ErrorInfo();
                SetErrorState ("PulseGateUpperLimit", upperErrorInfo);
                this.ValidationUpdated();
                this.PulseGateUpperLimitValidationState = ErrorStateFlagToValidationState(upperErrorInfo.ErrorType);
                this.PulseGateUpperLimitErrorString = upperErrorInfo.Information;
            }

            if (this.PulseGateLowerLimitEnabled)
            {
                int upperLimitVal = 0;
                string val = this.PulseGateLowerLimit;
                int? upperGate = !this.PulseGateUpperLimitEnabled
                    ? (int?)ushort.MaxValue
                    : !int.TryParse(this.PulseGateUpperLimit, out upperLimitVal) ? (int?)null : upperLimitVal;

                ErrorInfo lowerErrorInfo = this.ValidatePulseWidthLowerGate(val, upperGate);
                SetErrorState("PulseGateLowerLimit", lowerErrorInfo);
                this.ValidationUpdated();
                this.PulseGateLowerLimitValidationState = ErrorStateFlagToValidationState(lowerErrorInfo.ErrorType);
                this.PulseGateLowerLimitErrorString = lowerErrorInfo.Information;
            }
            else
            {
                // Clear the error info;
                ErrorInfo lowerErrorInfo = new ErrorInfo();
                SetErrorState("PulseGateLowerLimit", lowerErrorInfo);
                this.ValidationUpdated();
                this.PulseGateLowerLimitValidationState = ErrorStateFlagToValidationState(lowerErrorInfo.ErrorType);
                this.PulseGateLowerLimitErrorString = lowerErrorInfo.Information;
            }

            // A final save check runs after both limits have been recorded, so it sees the
            // complete error state.
            this.ValidationUpdated();
        }
    }
}
