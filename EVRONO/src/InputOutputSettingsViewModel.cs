using Pritara.ApiExtensions;
using JaldeRix.Commands;
using VelriBex;
using PeopleCounterModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UniversalModel;

namespace EVRONO
{
    public class InputOutputSettingsViewModel : ViewModelDataErrorInfoBase
    {
        private bool showPopupBackground;
        private bool isHeartbeatUsed;
        private bool isSaving;
        private bool inputOutputSelected;
        private bool isCANIOCapable;
        private string globalHeartbeatPeriod;
        private string globalHeartbeatPeriodErrorString;
        private int globalHeartbeatPeriodValidationState;
        private InstallationDialogParentViewModel parent;

        internal InputOutputSettingsViewModel(InstallationDialogParentViewModel parent, PeopleCounterAlgorithmLayer model)
        {
            AlgorithmLayer = model;
            this.parent = parent;
            InputOutputList = new ObservableCollection<CANIOViewModel>();
            // Enable and disable can each run only in the opposite state. Their availability is
            // refreshed by OnCanIOEnabledStateChange.
            EnableCANIOCommand = new DelegateCommand((obj) => ExecuteEnableCANIOCommand(obj), (obj) => !IsCANIOEnabled);
            DisableCANIOCommand = new DelegateCommand((obj) => ExecuteDisableCANIOCommand(obj), (obj) => IsCANIOEnabled);
            HelpCommand = new DelegateCommand((obj) => ExecuteHelpCommand(obj), (obj) => true);
            SaveCommand = new DelegateCommand((obj) => ExecuteSaveCommand(obj), (obj) => CanExecuteSaveCommand(obj));

            GenerateMappings();
            // Syncs IsCANIOEnabled with the device model, so the right CAN IO command is available
            // from the start.
            this.OnCanIOEnabledStateChange();
        }

        public ObservableCollection<CANIOViewModel> InputOutputList
        {
            get;
            set;
        }

        #region Popup Filter Settings

        /// <summary>
        /// Determines whether the popup background (mostly for popup menu) should be shown or not.
        /// </summary>
        public bool ShowPopupBackground
        {
            get
            {
                return this.showPopupBackground;
            }
            set
            {
                this.showPopupBackground = value;
                this.NotifyPropertyChanged("ShowPopupBackground");
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the heartbeat is in use by an eniabled channel.
        /// </summary>
        public bool IsHeartbeatUsed
        {
            get
            {
                return this.isHeartbeatUsed;
            }
            set
            {
                this.isHeartbeatUsed = value;
                NotifyPropertyChanged("IsHeartbeatUsed");
            }
        }

        public bool IsSaving
        {
            get
            {
                return this.isSaving;
            }
            set
            {
                this.isSaving = value;
                NotifyPropertyChanged("IsSaving");
            }
        }

        public bool InputOutputSelected
        {
            get
            {
                return this.inputOutputSelected;
            }
            set
            {
                this.inputOutputSelected = value;
                this.NotifyPropertyChanged("InputOutputSelected");
            }
        }

        public bool IsCANIOEnabled
        {
            get;
            set;
        }

        public bool IsCANIOCapable
        {
            get
            {
                return this.isCANIOCapable;
            }
            set
            {
                this.isCANIOCapable = value;
                this.NotifyPropertyChanged("IsCANIOCapable");
            }
        }

        public string GlobalHeartbeatPeriod
        {
            get
            {
                return this.globalHeartbeatPeriod;
            }
            set
            {
                if (this.globalHeartbeatPeriod != value)
                {
                    this.globalHeartbeatPeriod = value;
                    ErrorInfo errorInfo = new ErrorInfo();
                    ushort result;
                    // Values that do not parse as ushort are rejected, for example "70000", "-1"
                    // or an empty string. Values that do parse must still pass the heartbeat range
                    // check.
                    if (ushort.TryParse(this.globalHeartbeatPeriod, out result))
                    {
                        if (!RelaySettingsModel.ValidateHeartbeatPeriod(result))
                        {
                            errorInfo.ErrorType = ErrorInfoType.Error;
                            errorInfo.Information = "Heart beat period does not fall within the expected range";
                        }
                    }
                    else
                    {
                        errorInfo.ErrorType = ErrorInfoType.Error;
                        errorInfo.Information = "Heart beat period is not a valid number within the valid range";
                    }
                    // The error is recorded under this property name. Save is allowed only when
                    // the view model has no errors, so an invalid period blocks saving.
                    SetErrorState("GlobalHeartbeatPeriod", errorInfo);
                    GlobalHeartbeatPeriodValidationState = ErrorStateFlagToValidationState(errorInfo.ErrorType);
                    GlobalHeartbeatPeriodErrorString = errorInfo.Information;
                    if (SaveCommand != null)
                    {
                        this.SaveCommand.CanExecute(null);
                    }
                    this.NotifyPropertyChanged("GlobalHeartbeatPeriod");
                }
            }
        }

        public string GlobalHeartbeatPeriodErrorString
        {
            get
            {
                return globalHeartbeatPeriodErrorString;
            }
            set
            {
                SetProperty(ref globalHeartbeatPeriodErrorString, value, () => GlobalHeartbeatPeriodErrorString);
            }
        }

        public int GlobalHeartbeatPeriodValidationState
        {
            get
            {
                return globalHeartbeatPeriodValidationState;
            }
            set
            {
                SetProperty(ref globalHeartbeatPeriodValidationState, value, () => GlobalHeartbeatPeriodValidationState);
            }
        }

        #region ICommand

        public ICommand EnableCANIOCommand
        {
            get;
            set;
        }

        public ICommand DisableCANIOCommand
        {
            get;
            set;
        }

        public ICommand HelpCommand
        {
            get;
            set;
        }
        public ICommand SaveCommand
        {
            get;
            set;
        }

        #endregion


        #region Internal Properties

        /// <summary>
        /// Gets or sets the underlying algorithm layer implementing this view.
        /// </summary>
        internal PeopleCounterAlgorithmLayer AlgorithmLayer
        {
            get;
            set;
        }
        #endregion

        #region Callbacks

        public void Refresh()
        {
            GenerateMappings();
        }

        internal void HideFilterSettingsPopup()
        {
            this.showPopupBackground = false;
            // Only one filter popup is expected open at a time. The first open one is closed.
            var currentOpenFilter = this.InputOutputList.FirstOrDefault(x => x.ShowPopup);
            if (currentOpenFilter != null)
            {
                currentOpenFilter.ShowPopup = false;
            }
            this.NotifyPropertyChanged("ShowPopupBackground");
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Called when the heartbeat dropdown is updated to determine whether the heartbeat setting is in use.
        /// </summary>
        private void CANIOHeartbeatUpdated()
        {

            // The heartbeat counts as used only when some output has a selected, enabled heartbeat
            // register. Otherwise the period is reset to the default, so a stale invalid value
            // cannot block saving.
            this.IsHeartbeatUsed = this.InputOutputList.Any(c => c.SelectedRegisters.FirstOrDefault(r => r.Register.IsHeartBeat && r.Register.Enabled) != null);
            
            if (!this.IsHeartbeatUsed)
            {
                this.GlobalHeartbeatPeriod = "300";
            }
        }


        /// <summary>
        /// Generates the mappings for CAN IO, Inputs and Relays, using ModifiableCountEvent's as counter objects, 
        /// they are moved into the IndividualCounterModels when the settings are saved
        /// </summary>
        private void GenerateMappings()
        {
            
            // Set before the list is rebuilt, so a device with no heartbeat shows 300. The setter
            // also runs validation, which refreshes the error state.
            GlobalHeartbeatPeriod = "300";
            InputOutputList.Clear();


            RelayModel relayModel = this.AlgorithmLayer.DeviceModel.Relay;
            CANIOModel canIOModel = this.AlgorithmLayer.DeviceModel.CANIO;

            // Relay counters are synced from their counter models before the relay links below are
            // read.
            foreach(RelayCounterModel relayCounter in relayModel.RelayCounters)
            {
                relayCounter.SyncFromCounterModel();
            }

            //Generate Entries for Relays.
            foreach (RelaySettingsModel relay in relayModel.RelaySettings)
            {
                // Only local relays are listed here. CAN IO relays are listed from the CAN IO
                // channels below.
                if (!relay.RelayIndex.OnCANIO)
                {
                    var item = new CANIOViewModel(this);
                    item.IsRelay = true;
                    item.Name = relay.RelayIndex.ToString().Replace(":", string.Empty);
                    item.IsCANIORelay = relay.RelayIndex.OnCANIO;
                    item.Normally = relay.Polarity ? 1 : 0;
                    // We need to determine how to set up the usage for relays, depending upon what build version the J-box is running
                    // For older boxes, Usage is set up to match up with the Heartbeat registers earlier, subsequent to the changes no longer hold true.
                    if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                    {
                        //For relays since the older build doesnt contain clearly any info, we set usage to "None"(0) if the relay is disabled, and "Selected Counters"(2) if it is enabled
                        if (!relay.Enabled)
                        {
                            item.Usage = 0;
                        }
                        else
                        {
                            item.Usage = 2;
                        }
                    }
                    else
                    {
                        // On older builds, a relay counts as used (2) only if it has a heartbeat,
                        // or an enabled count line writes to it.
                        item.Usage = 0;
                        //We need to do two checks in parallel her,first we need to check whether the relay has heartbeat enabled. 
                        //Since heart beat relays are created solely for the purpose of being a relay, it would always be usage State 2 ("Selected Registers")
                        //we then need to check whether usage is "None" or "Selected Registers" for relays by checking whether a counter is writing to the relay.
                        //For instance a relay can be in usage "Selected Registers" only if there is some counter writing to the same relay, this is the behavior prior the changes to
                        //All relay changes
                        if (relay.HeartbeatEnabled)
                        {
                            item.Usage = 2;
                        }
                        else
                        {
                            foreach (RelayCounterModel counter in relayModel.RelayCounters.Where(c => c.Enabled && c.OnRelay != null && c.OnRelay.RelayID == relay.RelayIndex.RelayID && c.OnRelay.OnCANIO == relay.RelayIndex.OnCANIO))
                            {
                                if (AlgorithmLayer.DeviceModel.CountLines.CountLines.Any(c => c.Enabled && c.Name == counter.Name))
                                {
                                    item.Usage = 2;
                                    break;
                                }
                            }
                        }
                    }
                    

                    SetupCANIO(item);
                    // I belive we need to follow to enable the heartbeat options
                    if (relay.HeartbeatEnabled)
                    {
                        // SetupCANIO always adds the selectable "Heartbeat" entry last, so Last()
                        // is that entry. Adding anything to the pool after it would break this
                        // lookup and the one for CAN IO channels.
                        SelectedRegister selectedRegister = item.AddSelectedRegister(item.AvailableRegisterPool.Last().Name);
                        selectedRegister.PulseWidth = relay.HeartbeatPulseWidth.ToString();
                        // Only one global heartbeat period exists. When several outputs have a
                        // heartbeat, the last one read wins, and the default of "300" stays only
                        // if none has one.
                        GlobalHeartbeatPeriod = relay.HeartbeatPeriod.ToString();
                    }

                    foreach (RelayCounterModel relayCounter in relayModel.RelayCounters.Where(c => c.Enabled && c.OnRelay != null && c.OnRelay.RelayID == relay.RelayIndex.RelayID && c.OnRelay.OnCANIO == relay.RelayIndex.OnCANIO))
                    {

                        // A counter link is shown only if its counter or enabled count line still
                        // exists. Links to removed counters are not shown.
                        if (AlgorithmLayer.DeviceModel.Counters.Counters.Any(c => c.CounterName == relayCounter.Name) || AlgorithmLayer.DeviceModel.CountLines.CountLines.Any(c => c.Enabled && c.Name == relayCounter.Name))
                        {
                            item.AddSelectedRegister(relayCounter.Name, relayCounter.PulseWidth);
                        }
                    }
                }
            }

            //Generate Entries for Inputs.
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.GazelleInputFETMinBuildVersion))
            {
                foreach (FETInputModel input in relayModel.FETInputs)
                {
                    CANIOViewModel item = new CANIOViewModel(this)
                    {
                        Pullup = false,
                        Normally = input.Polarity ? 0 : 1,
                        IsCANIO = false,
                        IsRelay = false,
                        IsCANIORelay = false,
                        Name = input.ToString(),
                        Usage = input.Enabled ? 1 : 0,
                        IsExclusiveInput = true,
                    };

                    // These two identifiers pick the one-based channel IDs 9 and 10. The save step
                    // maps the same identifiers back to the zero-based external numbers 8 and 9.
                    if (input.Identifier == (ushort)FlashSettingsID.INPUTFET0)
                    {
                        item.ChannelID = 9;
                    }
                    else if (input.Identifier == (ushort)FlashSettingsID.INPUTFET1)
                    {
                        item.ChannelID = 10;
                    }

                    SetupCANIO(item);
                    // A zero upper filter value means no gate at all. 0 as the lower value and
                    // 65535 as the upper value mean that side is open. This matches what the save
                    // step writes.
                    if (input.Filter[1] != 0)
                    {
                        item.PulseGateEnabled = true;
                        if (input.Filter[0] == 0)
                        {
                            item.PulseGateLowerLimitEnabled = false;
                        }
                        else
                        {
                            item.PulseGateLowerLimitEnabled = true;
                            item.PulseGateLowerLimit = input.Filter[0].ToString();
                        }
                        if (input.Filter[1] == 65535)
                        {
                            item.PulseGateUpperLimitEnabled = false;
                        }
                        else
                        {
                            item.PulseGateUpperLimitEnabled = true;
                            item.PulseGateUpperLimit = input.Filter[1].ToString();
                        }
                    }
                    else
                    {
                        item.PulseGateEnabled = false;
                    }
                }
            }
            // Generate Entries for CAN IO
            if (AlgorithmLayer.DeviceModel.CanIOEnabled)
            {
                foreach (CANIOChannelModel channel in canIOModel.Channels)
                {
                    CANIOViewModel cm = new CANIOViewModel(this)
                    {
                        Pullup = channel.EnablePullUp,
                        Normally = channel.Polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN ? 0 : 1,
                        ChannelID = channel.ChannelID,
                        IsCANIO = true,
                    };
                    // Channels 1 to 8 can be inputs or outputs. Higher IDs are dedicated relays.
                    if (channel.ChannelID <= 8)
                    {
                        cm.Name = "CAN IO " + channel.ChannelID;
                    }
                    else
                    {
                        // Channels above 8 are dedicated relay outputs and are numbered from R1.
                        // ChannelID 9 becomes "CAN IO R1", and ChannelID 10 becomes "CAN IO R2".
                        cm.Name = "CAN IO R" + (channel.ChannelID - 8);
                        cm.IsCANIORelay = true;
                    }
                    if (cm.IsCANIORelay || channel.State == CANIOChannelModel.ChannelState.OUTPUT)
                    {
                        // CAN IO relay settings use a zero-based RelayID, so channel N is matched
                        // against RelayID N - 1. For example, channel 9 (shown as "CAN IO R1")
                        // pairs with RelayID 8.
                        RelaySettingsModel rm = relayModel.RelaySettings.FirstOrDefault(r => r.RelayIndex.OnCANIO && r.RelayIndex.RelayID == channel.ChannelID - 1);
                        if (rm != null)
                        {
                            if (cm.IsCANIORelay)
                            {
                                // Dedicated CAN IO relays use the same polarity sense as local
                                // relays. Plain CAN IO channels used as relays store it inverted.
                                // The save step reverses both cases the same way, so a load then
                                // save keeps the value.
                                cm.Normally = rm.Polarity ? 1 : 0;
                            }
                            else
                            {
                                cm.Normally = rm.Polarity ? 0 : 1;
                            }
                        }
                        else
                        {
                            // Without a relay record, the channel starts with Normally 0.
                            cm.Normally = 0;
                        }

                    }
                    else
                    {
                        cm.Normally = channel.Polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN ? 0 : 1;
                    }

                    // Channel state maps to usage: DISABLE → 0, INPUT → 1, OUTPUT → 2.
                    if (channel.State == CANIOChannelModel.ChannelState.DISABLE)
                    {
                        cm.Usage = 0;
                    }
                    else if (channel.State == CANIOChannelModel.ChannelState.INPUT)
                    {
                        cm.Usage = 1;
                    }
                    else
                    {
                        cm.Usage = 2;
                    }


                    // The gate counts as set only when both bounds are present. A lower bound of 0
                    // or an upper bound of 65535 is shown as that side being switched off.
                    if (channel.MinPulseWidthGate != null && channel.MaxPulseWidthGate != null)
                    {
                        cm.PulseGateEnabled = true;
                        if (channel.MinPulseWidthGate.Value == 0)
                        {
                            cm.PulseGateLowerLimitEnabled = false;
                        }
                        else
                        {
                            cm.PulseGateLowerLimitEnabled = true;
                            cm.PulseGateLowerLimit = channel.MinPulseWidthGate.ToString();
                        }
                        if (channel.MaxPulseWidthGate.Value == 65535)
                        {
                            cm.PulseGateUpperLimitEnabled = false;
                        }
                        else
                        {
                            cm.PulseGateUpperLimitEnabled = true;
                            cm.PulseGateUpperLimit = channel.MaxPulseWidthGate.ToString();
                        }
                    }
                    else
                    {
                        cm.PulseGateEnabled = false;
                    }

                    SetupCANIO(cm);
                    // Only channels used as relays get selections. These are the counters linked
                    // to their zero-based relay ID, plus a heartbeat when the relay has one
                    // enabled.
                    if (channel.State == CANIOChannelModel.ChannelState.OUTPUT)
                    {

                        foreach (RelayCounterModel relayCounter in relayModel.RelayCounters.Where(c => c.Enabled && c.OnRelay != null && c.OnRelay.RelayID == channel.ChannelID - 1 && c.OnRelay.OnCANIO))
                        {
                            cm.AddSelectedRegister(relayCounter.Name, relayCounter.PulseWidth);
                        }
                        RelaySettingsModel rm = relayModel.RelaySettings.FirstOrDefault(r => r.RelayIndex.OnCANIO && r.RelayIndex.RelayID == channel.ChannelID - 1);
                        if (rm != null && rm.Enabled && rm.HeartbeatEnabled)
                        {
                            // As for relays, the last pool entry is the selectable heartbeat added
                            // by SetupCANIO.
                            SelectedRegister heartbeatModel = cm.AddSelectedRegister(cm.AvailableRegisterPool.Last().Name);
                            heartbeatModel.PulseWidth = rm.HeartbeatPulseWidth.ToString();
                            GlobalHeartbeatPeriod = rm.HeartbeatPeriod.ToString();
                        }

                    }

                }
            }



            // Go through each counter in Input and determine which CANIO input the counter is connected to
            //  this is done so that the name of the input can be set up for the regular register options (Counters/Relays)
            //  for second tier options (Heartbeat, Status...) it is not necessary to change their name (does not matter)
            foreach(CANIOViewModel io in this.InputOutputList.Where(io => io.IsInput))
            {
                foreach (IndividualCounterModel counterModel in this.AlgorithmLayer.DeviceModel.Counters.Counters)
                {
                    // Determine whether this counter is associated with any of the CAN IO implementation
                    if (counterModel.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                    {
                        var counterInfo = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterModel);
                        // Check if the counter is associated with the current input
                        if (counterInfo.ExternalNumber == (io.ChannelID- 1))
                        {
                            // The same counter name can appear as three separate objects: in the
                            // channel pools, in each selection's own list, and as the chosen
                            // register. All three are tagged so later renames and deletions can
                            // find them by InputChannelID.
                            var registersFirstTier = InputOutputList.SelectMany((io1) => io1.AvailableRegisterPool.Where(ar => ar.Name == counterInfo.CounterName)).ToList();
                            var registersSecondTier = InputOutputList.SelectMany((io1) => io1.SelectedRegisters.SelectMany(r => r.AvailableRegisters.Where((ar) => ar.Name == counterInfo.CounterName))).ToList();
                            var registersThirdTier = InputOutputList.SelectMany(io1 => io1.SelectedRegisters.Select(r => r.Register).Where(ar => ar.Name == counterInfo.CounterName));
                            registersFirstTier.AddRange(registersSecondTier);
                            registersFirstTier.AddRange(registersThirdTier);
                            foreach (var availReg in registersFirstTier)
                            {
                                availReg.InputChannelID = io.ChannelID;
                            }
                            
                            // all three should be together, as we are updating all entries (including editable and non editable)
                            io.Label = counterInfo.CounterName;
                        }

                    }
                }
            }
            // Determine whether the Box is CAN IO Capable, which is relevant only if we have a Stellar Box connected
            IsCANIOCapable = AlgorithmLayer.DeviceModel.CanIOCapable;

            // Clean up logic from the configurations we added. Whether there was any registers
            // already in "LogicalReferences" list set up for some of the CAN IO's we are disabling due to it being heartbeat
            // selected registers are set up third tier properly, but the first tier (or second tier) say for instance
            // a CAN IO is outputting the selected items to a relay and a heartbeat is selected, if the relay is disabled
            // the first tier (generic) items are still not disabled
            CANIO_SelectedRegisterChanged(null, null);
        }

        /// <summary>
        /// Sets up a given CAN IO view model with the usual settings shared by all CAN IOs
        /// </summary>
        /// <param name="canio"></param>
        private void SetupCANIO(CANIOViewModel canio)
        {
            // Setup the common registers pool
            canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = true, Name = "None", CategoryTitle = false, AllowMultipleSelections = true, IsNone = true });
            // Category titles are disabled, so they appear as headers and cannot be chosen.
            canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = false, Name = "Registers", CategoryTitle = true });
            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                //In counter builds that follow 2.0.68.231,The changes necessary for the CAN IO gating functionality 
                //are present, hence we need to determine whether gating support is implemented or not to cater specifically
                //to the build before 2.0.68.231 that allows CAN IO. Example of such a build is 2.0.66.*

                if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOGatingSupportMinBuildVersion))
                {
                    canio.SupportsFilterSettings = true;
                }
                else
                {
                    canio.SupportsFilterSettings = false;
                }

                foreach (IndividualCounterModel counter in this.AlgorithmLayer.DeviceModel.Counters.Counters)
                {
                    // Disabled and corrupt counters are not offered as relay sources.
                    if (counter.CounterType != AvailableCounterTypes.DISABLED && counter.CounterType != AvailableCounterTypes.CORRUPT)
                    {
                        canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = true, Name = counter.CounterName });
                    }
                }
            }
            else
            {
                //Similar to above, since individual counters are competely missing from the scene, we support only the "count lines" (old equivalent of counters in this case)
                // to be added to register,Gating is not a possibility for such builds.
                canio.SupportsFilterSettings = false;
                foreach (IndividualCountLineModel countLine in AlgorithmLayer.DeviceModel.CountLines.CountLines)
                {
                    if (countLine.Enabled)
                    {
                        canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = true, Name = countLine.Name });
                    }
                }
            }
            
            canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = false, Name = "Heartbeat", CategoryTitle = true });
            canio.AvailableRegisterPool.Add(new AvailableRegister(canio) { Enabled = true, Name = "Heartbeat", AllowMultipleSelections = true, IsHeartBeat = true });

            // Each channel reports its changes back here, so the claimed and free state of
            // registers is shared across all channels.
            canio.SelectedRegisterChanged += CANIO_SelectedRegisterChanged;
            canio.InputRegisterChanged += CANIO_InputRegisterChanged;

            // The pool must be complete before InitialSetup and before the item joins the list.
            canio.InitialSetup();
            InputOutputList.Add(canio);
        }

        private void CANIO_InputRegisterChanged(object sender, EventArgs e)
        {
            CANIOViewModel caniosender = sender as CANIOViewModel;
            // Each channel is responsible for their own available registers in firstTier
            foreach (CANIOViewModel io in InputOutputList)
            {
                // Entries are found by InputChannelID, not by name, because the name follows the
                // input's editable label.
                var availRegister = io.AvailableRegisterPool.FirstOrDefault(ar => ar.InputChannelID == caniosender.ChannelID);
                // Determine whether it is a new entry or already existed
                if (caniosender.IsInput)
                {
                    bool newItem = false;
                    // A missing entry means the input was just turned on. The new entry is added
                    // to this channel's pool and to every selection list, so it can be chosen
                    // anywhere.
                    if (availRegister == null)
                    {
                        newItem = true;
                        availRegister = new AvailableRegister(io) { Enabled = true, InputChannelID = caniosender.ChannelID };
                        // We know the input channels cannot have the heartbeat set up, but the first to regular registers will
                        int index = io.AvailableRegisterPool.IndexOf(io.AvailableRegisterPool.FirstOrDefault(r => r.IsHeartBeat)) - 1;
                        if (index < 0)
                        {
                            index = io.AvailableRegisterPool.Count;
                        }
                        io.AvailableRegisterPool.Insert(index -1 , availRegister);
                    }
                    availRegister.Name = caniosender.Label;
                        

                    //Now we need to check every selected register and see if it is using the "first tier" available register
                    // things get little complicated since we would end up with 2 separate versions of each "available
                    // register" since they are different objects instantiated differently, hence they would have different reference etc.
                    foreach (SelectedRegister selectedRegister in io.SelectedRegisters)
                    {
                        if (newItem)
                        {
                            int index = selectedRegister.AvailableRegisters.IndexOf(selectedRegister.AvailableRegisters.FirstOrDefault(r => r.IsHeartBeat)) - 1;
                            if (index < 0)
                            {
                                index = selectedRegister.AvailableRegisters.Count;
                            }
                            selectedRegister.AvailableRegisters.Insert(index, availRegister);
                        }
                        else
                        {
                            // For an input that already existed, each selection list holds its own
                            // copy with the same InputChannelID. Only its name is refreshed here.
                            var matchingFirstTierRegister = selectedRegister.AvailableRegisters.FirstOrDefault(ar => ar.InputChannelID == caniosender.ChannelID);
                            matchingFirstTierRegister.Name = caniosender.Label;
                        }

                        // If the input is the current choice, the chosen register is renamed as
                        // well, so the selection shows the new label.
                        if (selectedRegister.Register.InputChannelID == caniosender.ChannelID)
                        {
                            selectedRegister.Register.Name = caniosender.Label;
                        }
                     }
                }
                else
                {
                    // We need to delete the "External counter" associated with this io
                    // The model inputs have already propagated here, hence we
                    // search for the corresponding counter in the model and delete it
                    IndividualCounterModel externalCounter = null;
                    if (availRegister != null)
                    {
                        foreach (IndividualCounterModel counter in this.AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            // Determine whether this counter is associated with any of the CAN IO implementation
                            if (counter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                var counterInfo = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counter);
                                // Check if the counter is associated with the current input
                                if (counterInfo.ExternalNumber == (availRegister.InputChannelID - 1))
                                {
                                    // Now we have to check  whether the counter is disabled or enabled, and we need to disable the counter when it is enabled
                                    // (since inputs are visible only when enabled, the state of input and counter should be synchronised)
                                    // Check whether this has any dependants.If it doesnt have the counter, just delete it
                                    // otherwise revert back the input to enabled state
                                    externalCounter = counter;
                                }
                            }
                        }

                    }

                    if (externalCounter != null)
                    {
                        // The external counter is removed only when nothing depends on it,
                        // searched deeply. Otherwise the input is switched back to input use (1)
                        // once the user closes the dialog.
                        List<IndividualCounterModel> dependants = this.AlgorithmLayer.DeviceModel.Counters.GetDependantCounters(externalCounter, CountersModel.DepedancySearchType.ALL);
                        // Depending on number of dependants we need to take action
                        if (dependants.Count > 0)
                        {
                            // Put up a dialog informing them that the register is in use and then reset the input to previous state
                            GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent()
                            {
                                ErrorTitle = "Register in use",
                                ErrorDescription = "The external register is in use and it can not be deleted",
                                ErrorCode = "RIU1",
                                Show = true,
                                ShowDoneButton = true,
                            };
                            errorEvent.DoneHandler = new DelegateCommand(
                                (doneObj) =>
                                {
                                    // Reverting Usage fires the change again, with the input state
                                    // restored.
                                    caniosender.Usage = 1;
                                    PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent()
                                    {
                                        Show = false,
                                    });
                                }, (canObj) => true);
                            PritaraEventManager.GetInstance().FireEvent(errorEvent);

                        }
                        else
                        {
                            io.AvailableRegisterPool.Remove(availRegister);
                            // When a selection that used the removed entry is removed, sr is
                            // stepped back so the next item, which shifts into this index, is not
                            // skipped.
                            for (int sr = 0; sr < io.SelectedRegisters.Count; sr++)
                            {

                                var selectedRegister = io.SelectedRegisters[sr];
                                var matchingFirstTierRegister = selectedRegister.AvailableRegisters.FirstOrDefault(ar => ar.InputChannelID == caniosender.ChannelID);
                                // Determine whether the chosen register has been selected as a register
                                if (selectedRegister.Register == matchingFirstTierRegister)
                                {
                                    // Delete the selected register
                                    io.SelectedRegisters.Remove(selectedRegister);
                                    sr--;
                                }
                                // The copy is also dropped from the selection list. This runs
                                // after the Remove, but selectedRegister still refers to the
                                // removed item.
                                selectedRegister.AvailableRegisters.Remove(matchingFirstTierRegister);
                            }
                        }

                    }
                    else
                    {
                        // With no external counter found, the entry is dropped without the
                        // dependency check.
                        io.AvailableRegisterPool.Remove(availRegister);
                        for (int sr = 0; sr < io.SelectedRegisters.Count; sr++)
                        {

                            var selectedRegister = io.SelectedRegisters[sr];
                            var matchingFirstTierRegister = selectedRegister.AvailableRegisters.FirstOrDefault(ar => ar.InputChannelID == caniosender.ChannelID);
                            // Determine whether the chosen register has been selected as a register
                            if (selectedRegister.Register == matchingFirstTierRegister)
                            {
                                // Delete the selected register
                                io.SelectedRegisters.Remove(selectedRegister);
                                sr--;
                            }
                            selectedRegister.AvailableRegisters.Remove(matchingFirstTierRegister);
                        }
                    }
                    
                }
            }
            // After adding, renaming or removing entries, the claimed and free state of every
            // register is recomputed.
            CANIO_SelectedRegisterChanged(null, null);
        }


        /// <summary>
        /// Called whenever any of the CAN IO's chosen register has been updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CANIO_SelectedRegisterChanged(object sender, EventArgs e)
        {
            // Re-enable any previously chosen ones
            var selectedFirst = this.InputOutputList.SelectMany(r => r.SelectedRegisters).SelectMany(r => r.AvailableRegisters).Where(r => !r.CategoryTitle && !r.AllowMultipleSelections);
            foreach (AvailableRegister register in selectedFirst)
            {
                // Every single-use entry is first re-enabled. The next loop then disables the
                // entries already taken elsewhere, so choices freed by a change become selectable
                // again.
                register.Enabled = true;
            }

            // Disable any already selected choices (for both global, and third tier selected registers)
            foreach (SelectedRegister selectedRegister in this.InputOutputList.Where(c => c.Usage == 2).SelectMany(r => r.SelectedRegisters).Where(r => r.Register != null && !r.Register.AllowMultipleSelections))
            {
                foreach (AvailableRegister register in selectedFirst.Where(r => r.IsLogicallySameAs(selectedRegister.Register)))
                {
                    // if the register is the same
                    if (register != selectedRegister.Register)
                    {
                        // Disable it
                        register.Enabled = false;
                    }
                }

            }

            // Make sure any heartbeats are available.
            foreach (AvailableRegister register in this.InputOutputList.SelectMany(io => io.SelectedRegisters.SelectMany(sr => sr.AvailableRegisters).Where(ar => ar.IsHeartBeat)))
            {
                register.Enabled = true;
            }

            // Disable any CAN IO or Relay heartbeat from interfering with each other (this is important)
            foreach (var CANIO in this.InputOutputList.Where(io => io.IsOutput && io.IsEnabled))
            {

                var heartbeat = CANIO.SelectedRegisters.Select(s => s.Register).FirstOrDefault(r => r.IsHeartBeat);

                if (heartbeat != null)
                {
                    // Once an output has a heartbeat, the heartbeat is hidden from its other
                    // selections. This allows one heartbeat per output.
                    foreach (var selectedRegister in CANIO.SelectedRegisters.Where(sr=> sr.Register != heartbeat))
                    {
                        // First() throws if a selected register's own list has no heartbeat entry.
                        // It relies on every per-selection list carrying the heartbeat option from
                        // the pool.
                        var managerHearbeat = selectedRegister.AvailableRegisters.First(s => s.IsHeartBeat);
                        managerHearbeat.Enabled = false;
                    }
                }

            }
            // Runs last, so IsHeartbeatUsed sees the final state of all selections.
            CANIOHeartbeatUpdated();
        }
        #endregion

        #region Action Handlers

        private void ExecuteEnableCANIOCommand(object obj)
        {

            //After enabling the CAn IO, we should not only do a regenerate, but an actual save (to transfer to the box)
            this.AlgorithmLayer.DeviceModel.CanIOEnabled = true;
            // Enabling CAN IO is written to the device at once, not on the next Save. The list is
            // then rebuilt to show the CAN IO channels.
            IsSaving = true;
            this.AlgorithmLayer.DeviceModel.WriteRelayAndCANIOSettings((commsResult) => this.WriteCompleteHandler(commsResult));
            // Runs while the write is still in progress, from the model state already changed
            // above.
            GenerateMappings();
            OnCanIOEnabledStateChange();
        }


        private void ExecuteHelpCommand(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent(new ShowHelpTopicEvent()
            {
                DialogClosedAction = () =>
                {
                    
                    // The settings dialog is hidden while help is shown and restored when help
                    // closes.
                    this.parent.ShowDialogWithoutSetup(true);
                    this.InputOutputSelected = true;
                },
                TopicID = "help_canio"
            });
            this.InputOutputSelected = false;
            this.parent.ShowDialogWithoutSetup(false);
        }

        private void ExecuteSaveCommand(object obj)
        {
            // The settings dialog is hidden and the saving dialog shown. WriteCompleteHandler
            // hides the saving dialog when the write ends.
            this.parent.ShowDialog = false;
            PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent()
            {
                Show = true,
            });
            this.IsSaving = true;
            var relayModel = this.AlgorithmLayer.DeviceModel.Relay;
            var canIOModel = this.AlgorithmLayer.DeviceModel.CANIO;
            // Relay counter links are cleared first, and the loop below enables only those still
            // chosen in the UI. Links left off are therefore switched off on the device. With CAN
            // IO disabled, links that point at CAN IO relays are kept as they are.
            foreach (RelayCounterModel relayCounter in relayModel.RelayCounters)
            {
                if (this.AlgorithmLayer.DeviceModel.CanIOEnabled || relayCounter.OnRelay == null || !relayCounter.OnRelay.OnCANIO)
                {
                    relayCounter.Enabled = false;
                    relayCounter.OnRelay = null;
                    if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                    {
                        // First() throws if no counter has this index. It assumes every relay
                        // counter has a matching counter, or count line on older builds.
                        var counter = this.AlgorithmLayer.DeviceModel.Counters.Counters.First(rc => rc.CounterIndex == relayCounter.Index);
                        counter.RelayOutputEnabled = false;
                    }
                    else
                    {
                        var countline = this.AlgorithmLayer.DeviceModel.CountLines.CountLines.First(rc => rc.Index == relayCounter.Index);

                        countline.RelayOutputEnabled = false;
                    }
                }
            }

            // Save the setting into relay counter module
            if (this.AlgorithmLayer.DeviceModel.CanIOEnabled)
            {
                // We need to do input settings first, because they can change how relays are saved
                // (When a CAN IO is changed to a relay it can no longer be a input
                foreach (CANIOChannelModel channel in canIOModel.Channels)
                {
                   // Only CAN IO entries that are not relays, with this ChannelID, are taken; the
                   // FET inputs listed as 9 and 10 are not. Without one, the channel is not in the
                   // list, and any external counter on it is deleted.
                   CANIOViewModel canIOViewModel = InputOutputList.FirstOrDefault(c => c.IsCANIO && c.ChannelID == channel.ChannelID && !c.IsRelay);
                    if (canIOViewModel == null)
                    {
                        // We need to delete a CAN IO if there was one, it could have been changed into a relay on the UI
                        if(BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        {
                            foreach(IndividualCounterModel counterRegister in AlgorithmLayer.DeviceModel.Counters.Counters)
                            {
                                if (counterRegister.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                                {
                                    var info = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterRegister);
                                    if (info.ExternalNumber == (channel.ChannelID - 1))
                                    {
                                        IndividualCounterModel actualReg = AlgorithmLayer.DeviceModel.Counters.Counters.FirstOrDefault(c => c.CounterName == counterRegister.CounterName);
                                        AlgorithmLayer.DeviceModel.RemoveCounterAndAssociatedEntities(actualReg);
                                    }
                                }
                            }
                        }
                        continue;
                    }
                    channel.EnablePullUp = canIOViewModel.Pullup;
                    if (canIOViewModel.IsInput)
                    {
                        // Inputs keep the polarity picked by the user. Outputs are always stored
                        // active-high, because their polarity lives in the relay settings.
                        channel.Polarity = canIOViewModel.Normally == 0 ? CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN : CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;
                    }
                    else
                    {
                        channel.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;
                    }

                    if (canIOViewModel.IsInput)
                    {
                        if (!canIOViewModel.PulseGateLowerLimitEnabled)
                        {
                            channel.MinPulseWidthGate = 0;
                        }
                        else
                        {
                            // Parse throws on text that is not a valid ushort. It relies on the
                            // save command being disabled while any channel is invalid.
                            channel.MinPulseWidthGate = ushort.Parse(canIOViewModel.PulseGateLowerLimit);
                        }
                        if (!canIOViewModel.PulseGateUpperLimitEnabled)
                        {
                            channel.MaxPulseWidthGate = 65535;
                        }
                        else
                        {
                            channel.MaxPulseWidthGate = ushort.Parse(canIOViewModel.PulseGateUpperLimit);
                        }
                        // The gate is only kept when at least one side is limited. With both sides
                        // open, both values become null, and the load step reads that as "gate
                        // disabled". It only sees a gate when both values are non-null.
                        if (!canIOViewModel.PulseGateUpperLimitEnabled && !canIOViewModel.PulseGateLowerLimitEnabled)
                        {
                            channel.MaxPulseWidthGate = null;
                            channel.MinPulseWidthGate = null;
                        }
                    }
                    else
                    {
                        channel.MaxPulseWidthGate = null;
                        channel.MinPulseWidthGate = null;
                    }

                    // A channel that was an input (None) and is no longer one loses its external
                    // counter. This deletion happens before the new state is written.
                    if (channel.State == CANIOChannelModel.ChannelState.INPUT && canIOViewModel.Usage != 1)
                    {
                        foreach(IndividualCounterModel counterRegister in AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            if (counterRegister.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                var info = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterRegister);
                                if (info.ExternalNumber == (channel.ChannelID - 1))
                                {
                                    IndividualCounterModel actualReg = AlgorithmLayer.DeviceModel.Counters.Counters.FirstOrDefault(c => c.CounterName == counterRegister.CounterName);
                                    AlgorithmLayer.DeviceModel.RemoveCounterAndAssociatedEntities(actualReg);
                                }
                            }
                        }
                    }

                    // Usage 0 = disabled, 1 = input (State INPUT), 2 = relay output (State
                    // OUTPUT). This matches the mapping used when the list is generated.
                    if (canIOViewModel.Usage == 0)
                    {
                        channel.State = CANIOChannelModel.ChannelState.DISABLE;
                        // A disabled channel is reset to neutral defaults, so old pull-up, gate
                        // and polarity values are not left on the device.
                        channel.EnablePullUp = false;
                        channel.MaxPulseWidthGate = null;
                        channel.MinPulseWidthGate = null;
                        channel.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;


                    }
                    else if (canIOViewModel.Usage == 1)
                    {
                        channel.State = CANIOChannelModel.ChannelState.INPUT;
                        bool nameFound = false;
                        foreach (IndividualCounterModel counterRegister in AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            if (counterRegister.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                var info = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterRegister);
                                if (info.ExternalNumber == (channel.ChannelID - 1))
                                {
                                    // Every external counter is passed through
                                    // ModifyBasicExternalCounter. Only the one on this channel
                                    // gets the new label.
                                    info.CounterName = canIOViewModel.Label;
                                    nameFound = true;
                                }
                                BasicExternalCounterParser.ModifyBasicExternalCounter(AlgorithmLayer.DeviceModel.Counters, counterRegister, info);
                            }
                        }
                        
                        // No external counter exists yet for this input, so one is created with
                        // the zero-based channel number.
                        if (!nameFound)
                        {
                            AlgorithmLayer.DeviceModel.CreateBasicExternalRegister(canIOViewModel.Label, channel.ChannelID - 1);
                        }
                    }
                    else
                    {
                        channel.State = CANIOChannelModel.ChannelState.OUTPUT;
                        RelaySettingsModel rm = relayModel.RelaySettings.FirstOrDefault(c => c.RelayIndex.OnCANIO && c.RelayIndex.RelayID == channel.ChannelID - 1);
                        if (rm == null)
                        {
                            rm = new RelaySettingsModel();
                            rm.RelayIndex = new AvailableRelay() { OnCANIO = true, RelayID = channel.ChannelID - 1 };
                            // A relay record created here gets a flash ID counted up from 11282 by
                            // the zero-based channel number. For example, ChannelID 10 gives 11282
                            // + 9 = 11291.
                            rm.RelayFlashID = (ushort)((ushort)FlashSettingsID.CANIO_MOD0_R0_SETTINGS + (channel.ChannelID - 1));
                            relayModel.RelaySettings.Add(rm);

                        }
                        // Only the relay record is enabled here. Its polarity, heartbeat and
                        // counters are filled in by the relay loop below.
                        rm.Enabled = true;

                       
                        
                    }




                }
            }

            // First step is to enable/disable relays according to user settings.
            foreach (RelaySettingsModel relay in relayModel.RelaySettings)
            {
                // Find the corresponding selected view model
                CANIOViewModel io = InputOutputList.FirstOrDefault(c =>
                    {
                        bool result = false;
                        if (c.IsCANIO)
                        {
                            if (c.IsCANIORelay)
                            {
                                // A view model is matched to a relay setting by its display name,
                                // built from RelayIndex.ToString(). The name built here must stay
                                // identical to the one built when the list is generated, or the
                                // relay is never found and keeps its old settings.
                                result = c.Name == relay.RelayIndex.ToString().Replace(":", string.Empty);
                            }
                            else
                            {
                                result = c.Name == relay.RelayIndex.ToString().Replace(": IO", " ");
                            }
                        }
                        else
                        {
                            result = c.Name == relay.RelayIndex.ToString().Replace(":", string.Empty);
                        }
                        // Names alone could collide between a local relay and a CAN IO channel, so
                        // the OnCANIO side must also agree.
                        if (c.IsCANIO == relay.RelayIndex.OnCANIO)
                        {
                            return result;
                        }
                        return false;
                    }
                );
                if (io != null)
                {
                    // A relay is kept on only if its list entry is enabled and used as an output.
                    // Turning a channel into an input therefore turns its relay off.
                    relay.Enabled = io.IsEnabled && io.IsOutput;
                    if (relay.Enabled)
                    {
                        // Check the polarity
                        if (io.IsCANIORelay || io.IsRelay)
                        {
                            // The polarity sense must mirror the load step. Real relays map
                            // Normally 1 to true. CAN IO channels driven as relays map Normally 0
                            // to true.
                            relay.Polarity = io.Normally == 0 ? false : true;
                        }
                        else
                        {
                            relay.Polarity = io.Normally == 0 ? true : false;
                        }

                        // Check if the hearbeat is enabled
                        SelectedRegister heartbeat = io.SelectedRegisters.FirstOrDefault(sr => sr.Register.Name == "Heartbeat");
                        relay.HeartbeatEnabled = heartbeat != null;
                        if (relay.HeartbeatEnabled)
                        {
                            // Parse throws on empty or out-of-range text. It relies on the save
                            // command staying disabled until the values validate.
                            relay.HeartbeatPulseWidth = ushort.Parse(heartbeat.PulseWidth);
                            relay.HeartbeatPeriod = ushort.Parse(GlobalHeartbeatPeriod);
                        }
                        else
                        {
                            relay.HeartbeatPulseWidth = 0;
                            relay.HeartbeatPeriod = 0;
                        }
                        // Check all of the individual counters and modified the relay counters
                        // counter wise. Disabled those that are not be applied for this relay
                        // and enabled those that are.

                        IEnumerable<SelectedRegister> selectedRegisters = io.SelectedRegisters.Where(sr => sr.Register.Enabled && !sr.Register.AllowMultipleSelections);
                        foreach (SelectedRegister register in selectedRegisters)
                        {
                            if (BuildVersionValidator.BuildRevisionGreaterThan(this.AlgorithmLayer.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                            {
                                // On builds with individual counters, relay counters are matched
                                // by name. One is created when missing, and then pointed at this
                                // relay.
                                RelayCounterModel rm = relayModel.RelayCounters.FirstOrDefault(rc => rc.Name == register.Register.Name);

                                // First() throws if the chosen name no longer matches any counter.
                                IndividualCounterModel icm = AlgorithmLayer.DeviceModel.Counters.Counters.First(rc => rc.CounterName == register.Register.Name);
                                icm.RelayOutputEnabled = true;
                                if (rm == null)
                                {
                                    rm = new RelayCounterModel(icm);
                                    relayModel.RelayCounters.Add(rm);
                                    rm.Name = register.Register.Name;
                                }

                                // enableCounter
                                rm.Enabled = true;
                                rm.Index = icm.CounterIndex;
                                rm.OnRelay = relay.RelayIndex;
                                rm.PulseWidth = ushort.Parse(register.PulseWidth);
                            }
                            else
                            {
                                foreach (IndividualCountLineModel countline in AlgorithmLayer.DeviceModel.CountLines.CountLines)
                                {
                                    // Enable All Count Lines
                                    if (countline.Name == register.Register.Name)
                                    {
                                        countline.RelayOutputEnabled = true;
                                    }

                                    RelayCounterModel rm = relayModel.RelayCounters.FirstOrDefault(rc => rc.Index == countline.Index);
                                    if (rm == null)
                                    {
                                        // On older builds, every count line gets a relay counter
                                        // record. New records start disabled with a pulse width of
                                        // 45 until chosen.
                                        rm = new RelayCounterModel(null)
                                                    {
                                                        Name = countline.Name,
                                                        Enabled = false,
                                                        Index = countline.Index,
                                                        OnRelay = null,
                                                        PulseWidth = 45,
                                                    };
                                        relayModel.RelayCounters.Add(rm);
                                    }

                                    // The record for the chosen register is found by name and
                                    // pointed at this relay. The per-line record is only switched
                                    // off when no name matches.
                                    RelayCounterModel found = relayModel.RelayCounters.FirstOrDefault(rc => rc.Name == register.Register.Name);

                                    if (found == null)
                                    {
                                        rm.Enabled = false;
                                        rm.OnRelay = null;
                                    }
                                    else
                                    {
                                        found.Enabled = true;
                                        found.OnRelay = relay.RelayIndex;
                                        found.PulseWidth = ushort.Parse(register.PulseWidth);
                                    }
                                }
                            }

                        }

                    }
                    else
                    {
                        // Relays not in use are reset, so no heartbeat or inverted polarity stays
                        // active on the device.
                        relay.HeartbeatEnabled = false;
                        relay.HeartbeatPeriod = 0;
                        relay.HeartbeatPulseWidth = 0;
                        relay.Polarity = false;
                    }
                }

            }



            foreach (FETInputModel fetModel in relayModel.FETInputs)
            {
                CANIOViewModel io = InputOutputList.FirstOrDefault(c =>
                    c.Name == fetModel.ToString()
                );

                if (io != null)
                {
                    // Inputs store Normally 0 as Polarity true. The load step reverses this with
                    // "Polarity ? 0 : 1".
                    fetModel.Polarity = io.Normally == 0;


                    if (!io.PulseGateLowerLimitEnabled)
                    {
                        fetModel.Filter[0] = 0;
                    }
                    else
                    {
                        fetModel.Filter[0] = ushort.Parse(io.PulseGateLowerLimit);
                    }
                    if (!io.PulseGateUpperLimitEnabled)
                    {
                        fetModel.Filter[1] = 65535;
                    }
                    else
                    {
                        fetModel.Filter[1] = ushort.Parse(io.PulseGateUpperLimit);
                    }
                    // If both limits are off, the filter is written as {0, 0}, not {0, 65535}. On
                    // load, a zero upper filter value is read as "gate disabled", so this
                    // round-trips to PulseGateEnabled = false.
                    if (!io.PulseGateUpperLimitEnabled && !io.PulseGateLowerLimitEnabled)
                    {
                        fetModel.Filter[0] = 0;
                        fetModel.Filter[1] = 0;
                    }


                    // FET inputs are stored on the device with zero-based external numbers 8 and
                    // 9. They are shown in the list as ChannelID 9 and 10, which keeps the same
                    // "ChannelID - 1" rule used for CAN IO inputs. Any other identifier stays at
                    // 0.
                    int channelID = 0;
                    if (fetModel.Identifier == (ushort)FlashSettingsID.INPUTFET0)
                    {
                        channelID = 8;
                    }
                    if (fetModel.Identifier == (ushort)FlashSettingsID.INPUTFET1)
                    {
                        channelID = 9;
                    }
                    // Remove possible previous register if the usage is set to none
                    if (fetModel.Enabled && io.Usage != 1)
                    {
                        foreach (IndividualCounterModel counterRegister in AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            if (counterRegister.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                var info = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterRegister);
                                if (info.ExternalNumber == channelID)
                                {
                                    IndividualCounterModel actualReg = AlgorithmLayer.DeviceModel.Counters.Counters.FirstOrDefault(c => c.CounterName == counterRegister.CounterName);
                                    AlgorithmLayer.DeviceModel.RemoveCounterAndAssociatedEntities(actualReg);
                                }
                            }
                        }
                    }

                    // The FET input's enabled state follows the list entry. An enabled input makes
                    // sure an external counter named after its label exists.
                    fetModel.Enabled = io.IsEnabled;
                    if (io.IsEnabled)
                    {
                        bool nameFound = false;
                        foreach (IndividualCounterModel counterRegister in AlgorithmLayer.DeviceModel.Counters.Counters)
                        {
                            if (counterRegister.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                            {
                                var info = BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counterRegister);
                                if (info.ExternalNumber == channelID)
                                {
                                    info.CounterName = io.Label;
                                    nameFound = true;
                                }
                                BasicExternalCounterParser.ModifyBasicExternalCounter(AlgorithmLayer.DeviceModel.Counters, counterRegister, info);
                            }
                        }

                        if (!nameFound)
                        {
                            AlgorithmLayer.DeviceModel.CreateBasicExternalRegister(io.Label, channelID);
                        }

                    }

                }

            }


            // The write is asynchronous. IsSaving and the saving dialog are cleared in
            // WriteCompleteHandler, whether the write succeeds or fails.
            this.AlgorithmLayer.DeviceModel.WriteRelayAndCANIOSettings((commsResult) => this.WriteCompleteHandler(commsResult));
            // Raised right away, so other views reload counter settings changed by this save, such
            // as created or removed external counters.
            PritaraEventManager.GetInstance().FireEvent(new CounterSettingsUpdateEvent());
        }

        private bool CanExecuteSaveCommand(object obj)
        {
            if (this.InputOutputList != null)

            {
                // Save needs every channel to be valid and no view model errors. Without the list
                // it is allowed.
                return this.InputOutputList.FirstOrDefault(r => !r.IsCANIOValid()) == null && GetViewModelErrorState() == ErrorInfoType.Correct;
            }
            return true;
        }
        private void ExecuteDisableCANIOCommand(object obj)
        {
            bool hasDependants = false;
            // Disabling CAN IO is refused if any external counter has dependants, searched deeply.
            // Otherwise those counters would lose their source.
            foreach(IndividualCounterModel counter in this.AlgorithmLayer.DeviceModel.Counters.Counters)
            {
                if (counter.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
                {
                    var dependantCounters = this.AlgorithmLayer.DeviceModel.Counters.GetDependantCounters(counter, CountersModel.DepedancySearchType.ALL);
                    if (dependantCounters.Count > 0)
                    {
                        hasDependants = true;
                    }
                }
            }

            if (hasDependants)
            {
                GlobalErrorDialogEvent errorEvent = new GlobalErrorDialogEvent()
                {
                    ErrorTitle = "External Registers in use",
                    ErrorDescription = "External registers are in use CAN IO can not be disabled.",
                    ErrorCode = "RIU2",
                    Show = true,
                    ShowDoneButton = true,
                };
                errorEvent.DoneHandler = new DelegateCommand(
                    (doneObj) =>
                    {
                        PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent()
                        {
                            Show = false,
                        });
                    }, (canDoneObj) => true);
                PritaraEventManager.GetInstance().FireEvent(errorEvent);
            }
            else
            {
                // As with enabling, the new state is written to the device at once, and the list
                // is rebuilt without CAN IO channels.
                this.AlgorithmLayer.DeviceModel.CanIOEnabled = false;

                //After disabling the CAN IO, we should not only do a regenerate,
                //we have to do an actual save so that the disabling CAN IO will be transferred to the box

                IsSaving = true;
                this.AlgorithmLayer.DeviceModel.WriteRelayAndCANIOSettings((commsResult) => this.WriteCompleteHandler(commsResult));
                GenerateMappings();
                OnCanIOEnabledStateChange();
            }

        }

        #endregion

        #region Helpers

        /// <summary>
        /// Called when the state of CAN IO changes from enable/disable.
        /// </summary>
        private void OnCanIOEnabledStateChange()
        {
            // IsCANIOEnabled does not raise change notifications. Refreshing the commands here is
            // what updates the enable and disable buttons.
            IsCANIOEnabled = this.AlgorithmLayer.DeviceModel.CanIOEnabled;
            ((DelegateCommand)EnableCANIOCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)DisableCANIOCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called when the write has been complete, regardless of whether it has been successful or no
        /// </summary>
        /// <param name="result"></param>
        private void WriteCompleteHandler(CommsModel.CommsTaskResult result)
        {
            // Called for every completed write, so the saving state always ends here.
            Console.WriteLine("Saved!");
            // Reset save state
            IsSaving = false;
            PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent()
            {
                Show = false,
            });
        }
        #endregion
    }
}
