namespace EVRONO
{
    using System.Windows.Input;

    using JaldeRix.Commands;
    using UniversalModel;
    using CommsModel;
    using EVRONO.Windows;
    using System.Net;
    using System;
    using System.Text.RegularExpressions;

    using VelriBex;

    /// <summary>
    /// IP Address configuration in the Device Configuration 
    /// </summary>
    public class IPConfigSettingsViewModel : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// The device model
        /// </summary>
        private readonly PeopleCounterAlgorithmLayerDeviceModel deviceModel;

        /// <summary>
        /// The parent view model
        /// </summary>
        private readonly InstallationDialogParentViewModel parentDialog;

        /// <summary>
        /// Is the Setting dialog shown
        /// </summary>
        private bool showIPConfigSettings;

        /// <summary>
        /// The IP Address
        /// </summary>
        private string ipaddress;

        /// <summary>
        /// The gateway
        /// </summary>
        private string gateway;

        /// <summary>
        /// New Password
        /// </summary>
        private string newPassword;

        /// <summary>
        /// Confirm New Password
        /// </summary>
        private string confirmNewPassword;

        /// <summary>
        /// IP Address Validation State
        /// </summary>
        private int ipaddressValidationState;

        /// <summary>
        /// Subnet Mask Validation State
        /// </summary>
        private int subNetMaskValidationState;

        /// <summary>
        /// Gateway validation state
        /// </summary>
        private int gatewayValidationState;

        /// <summary>
        /// New Password Validation State
        /// </summary>
        private int newPasswordValidationState;

        /// <summary>
        /// Confirm New Password Validation State
        /// </summary>
        private int confirmNewPasswordValidationState;

        /// <summary>
        /// IP Address Validation Error
        /// </summary>
        private string ipaddressValidationError;

        /// <summary>
        /// Subnet Mask Validation Error
        /// </summary>
        private string subNetMaskValidationError;

        /// <summary>
        /// Gateway Validation Error
        /// </summary>
        private string gatewayValidationError;

        /// <summary>
        /// New Password Validation Error
        /// </summary>
        private string newPasswordValidationError;

        /// <summary>
        /// Confirmed New Password Validation Error
        /// </summary>
        private string confirmedNewPasswordValidationError;

        /// <summary>
        /// Is DHCP enabled
        /// </summary>
        private bool dhcp;

        /// <summary>
        /// The subnet mask
        /// </summary>
        private string subnetMask;

        /// <summary>
        /// Is the password invalid
        /// </summary>
        private bool passwordIsInvalid;

        /// <summary>
        /// Initializes a new instance of the IPConfigSettingsViewModel class.
        /// </summary>
        /// <param name="parent">Parent dialog</param>
        /// <param name="model">Data model for the new dialog</param>
        internal IPConfigSettingsViewModel(InstallationDialogParentViewModel parent, PeopleCounterAlgorithmLayer model)
        {
            // Commands are created before any property is set because every validator calls
            // RaiseCanExecuteChanged on SaveCommand.
            this.SaveCommand = new DelegateCommand(new System.Action<object>(this.ExecuteSave), new System.Func<object, bool>(this.CanExecuteSave));
            this.RetryButton = new DelegateCommand(new System.Action<object>(this.ExecuteRetry), new System.Func<object, bool>(this.CanExecuteRetry));
            this.DoneButton = new DelegateCommand(new System.Action<object>(this.ExecuteDone), new System.Func<object, bool>(this.CanExecuteDone));
            this.parentDialog = parent;
            this.deviceModel = model.DeviceModel;
            // Sets the field directly, so hiding all dialogs does not raise a change notification
            // for ShowIPConfigSettingsDialog.
            VelriBex.PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) => { this.showIPConfigSettings = false; });
            this.InitViewModel();
        }

        /// <summary>
        /// Gets or sets the Save Command
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Gets or sets the Retry button Command
        /// </summary>
        public ICommand RetryButton { get; set; }

        /// <summary>
        /// Gets or sets the Done button Command
        /// </summary>
        public ICommand DoneButton { get; set; }

        /// <summary>
        /// Gets or sets the Subnetmask
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return this.subnetMask;
            }

            set
            {
                this.subnetMask = value;
                this.ValidateSubNetMask(value);
                this.NotifyPropertyChanged("SubnetMask");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the DHCP is enabled
        /// </summary>
        public bool DHCP
        {
            get
            {
                return this.dhcp;
            }

            set
            {
                this.dhcp = value;
                // With DHCP on, address, mask and gateway errors are cleared so stale
                // static-address errors do not block Save.
                if (value == true)
                {
                    var ret = this.GetErrorInfoForValidationResult(new Tuple<bool, string>(true, string.Empty));
                    this.SetErrorState("IPAddress", ret);
                    this.NotifyPropertyChanged("IPAddress");
                    this.SetErrorState("SubnetMask", ret);
                    this.NotifyPropertyChanged("SubnetMask");
                    this.SetErrorState("Gateway", ret);
                    this.NotifyPropertyChanged("Gateway");

                    if (this.SaveCommand != null)
                    {
                        (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
                    }
                }
                else
                {
                    // Revalidate values
                    this.SubnetMask = this.subnetMask;
                    // Reassigning each property through its setter reruns validation when DHCP is
                    // turned off, restoring any errors cleared while it was on.
                    this.Gateway = this.gateway;
                    this.IPAddress = this.ipaddress;
                }

                this.NotifyPropertyChanged("DHCP");
                // DHCPNotSelected has no setter, so its change must be raised here for bindings to
                // update.
                this.NotifyPropertyChanged("DHCPNotSelected");
            }
        }

        /// <summary>
        /// Gets a value indicating whether DHCPNotSelected is selected
        /// </summary>
        public bool DHCPNotSelected
        {
            get
            {
                return !this.DHCP;
            }
        }

        /// <summary>
        /// Gets or sets the IP Address
        /// </summary>
        public string IPAddress
        {
            get
            {
                return this.ipaddress;
            }

            set
            {
                this.ipaddress = value;
                this.ValidateIPAddress(value);
                this.NotifyPropertyChanged("IPAddress");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the IP Address dialog
        /// </summary>
        public bool ShowIPConfigSettingsDialog
        {
            get
            {
                return this.showIPConfigSettings;
            }

            set
            {
                this.showIPConfigSettings = value;
                this.NotifyPropertyChanged("ShowIPConfigSettingsDialog");
            }
        }

        /// <summary>
        /// Gets or sets the Gateway
        /// </summary>
        public string Gateway
        {
            get
            {
                return this.gateway;
            }

            set
            {
                this.gateway = value;
                this.ValidateGateway(value);
                this.NotifyPropertyChanged("Gateway");
            }
        }

        /// <summary>
        /// Gets or sets the NewPassword
        /// </summary>
        public string NewPassword
        {
            get
            {
                return this.newPassword;
            }

            set
            {
                this.newPassword = value;
                this.ValidateNewPassword(value);
                this.ValidateConfirmPassword(value);
                this.NotifyPropertyChanged("NewPassword");
            }
        }

        /// <summary>
        /// Gets or sets the confirm new password
        /// </summary>
        public string ConfirmNewPassword
        {
            get
            {
                return this.confirmNewPassword;
            }

            set
            {
                this.confirmNewPassword = value;
                this.ValidateConfirmPassword(value);
                this.ValidateNewPassword(value);
                this.NotifyPropertyChanged("ConfirmNewPassword");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the password is invalid
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                return this.passwordIsInvalid;
            }

            set
            {
                this.passwordIsInvalid = value;
                this.NotifyPropertyChanged("IsInvalid");
            }
        }

        /// <summary>
        /// Gets or sets the IP Address Validation State
        /// </summary>
        public int IPAddressValidationState
        {
            get
            {
                return this.ipaddressValidationState;
            }

            set
            {
                this.ipaddressValidationState = value;
                this.NotifyPropertyChanged("IPAddressValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the SubNet Mask Validation State
        /// </summary>
        public int SubNetMaskValidationState
        {
            get
            {
                return this.subNetMaskValidationState;
            }

            set
            {
                this.subNetMaskValidationState = value;
                this.NotifyPropertyChanged("SubNetMaskValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the gateway validation state
        /// </summary>
        public int GatewayValidationState
        {
            get
            {
                return this.gatewayValidationState;
            }

            set
            {
                this.gatewayValidationState = value;
                this.NotifyPropertyChanged("GatewayValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the NewPasswordValidationState
        /// </summary>
        public int NewPasswordValidationState
        {
            get
            {
                return this.newPasswordValidationState;
            }

            set
            {
                this.newPasswordValidationState = value;
                this.NotifyPropertyChanged("NewPasswordValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the ConfirmNewPasswordValidationState
        /// </summary>
        public int ConfirmNewPasswordValidationState
        {
            get
            {
                return this.confirmNewPasswordValidationState;
            }

            set
            {
                this.confirmNewPasswordValidationState = value;
                this.NotifyPropertyChanged("ConfirmNewPasswordValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the Ipaddress Validation Error
        /// </summary>
        public string IpAddressValidationError
        {
            get
            {
                return this.ipaddressValidationError;
            }

            set
            {
                this.ipaddressValidationError = value;
                this.NotifyPropertyChanged("IpAddressValidationError");
            }
        }

        /// <summary>
        /// Gets or sets the Subnet mask Validation Error
        /// </summary>
        public string SubNetMaskValidationError
        {
            get
            {
                return this.subNetMaskValidationError;
            }

            set
            {
                this.subNetMaskValidationError = value;
                this.NotifyPropertyChanged("SubNetMaskValidationError");
            }
        }

        /// <summary>
        /// Gets or sets the gateway Vaidation Error
        /// </summary>
        public string GatewayValidationError
        {
            get
            {
                return this.gatewayValidationError;
            }

            set
            {
                this.gatewayValidationError = value;
                this.NotifyPropertyChanged("GatewayValidationError");
            }
        }

        /// <summary>
        /// Gets or sets the NewPasswordValidationError
        /// </summary>
        public string NewPasswordValidationError
        {
            get
            {
                return this.newPasswordValidationError;
            }

            set
            {
                this.newPasswordValidationError = value;
                this.NotifyPropertyChanged("NewPasswordValidationError");
            }
        }

        /// <summary>
        /// Gets or sets the ConFirmNewPasswordValidationError
        /// </summary>
        public string ConfirmNewPasswordValidationError
        {
            get
            {
                return this.confirmedNewPasswordValidationError;
            }

            set
            {
                this.confirmedNewPasswordValidationError = value;
                this.NotifyPropertyChanged("ConfirmNewPasswordValidationError");
            }
        }

        /// <summary>
        /// Validate the IP Address text fields input by the user
        /// </summary>
        /// <param name="dhcpEnabled">Indicate if DHCP is enabled</param>
        /// <param name="address">The IP address</param>
        /// <param name="subnetMask">The subnet mask</param>
        /// <returns>Output validation result</returns>
        internal static System.Tuple<bool, string> ValidateAddress(bool dhcpEnabled, System.Net.IPAddress address, System.Net.IPAddress subnetMask)
        {
            // With DHCP enabled every address is accepted, including null; otherwise address and
            // mask must both be present and the mask valid.
            if (!dhcpEnabled)
            {
                if (null == address || null == subnetMask || !IPSettingsModel.ValidateSubnetMask(subnetMask).Item1)
                {
                    return new Tuple<bool, string>(false, "IP Address and Subnet Mask must be set and valid if DHCP is disabled");
                }
            }

            return new Tuple<bool, string>(true, null);
        }

        /// <summary>
        /// Validate the IP Address text fields input by the user
        /// </summary>
        /// <param name="dhcpEnabled">Indicate if DHCP is enabled</param>
        /// <param name="address">The IP address</param>
        /// <param name="subnetMask">The subnet mask</param>
        /// <returns>Output validation result</returns>
        internal static System.Tuple<bool, string> ValidateAddress(bool dhcpEnabled, string address, string subnetMask)
        {
            System.Net.IPAddress ipaddr = null;
            System.Net.IPAddress subnetaddr = null;
            if (!dhcpEnabled)
            {
                // The regex check comes first so only strict dotted-quad text reaches TryParse,
                // which on its own also accepts shorter or numeric forms such as "10.1".
                if (!IPConfigSettingsViewModel.ValidateTheIPAddress(address) || !System.Net.IPAddress.TryParse(address, out ipaddr))
                {
                    return new Tuple<bool, string>(false, "IP Address must be set and valid if DHCP is disabled");
                }
            }

            if (!dhcpEnabled)
            {
                if (!IPConfigSettingsViewModel.ValidateTheIPAddress(subnetMask) || !System.Net.IPAddress.TryParse(subnetMask, out subnetaddr))
                {
                    return new Tuple<bool, string>(false, "Subnet Mask must be set and valid if DHCP is disabled");
                }
            }

            // The parsed addresses are passed on so the mask is also checked by IPSettingsModel;
            // with DHCP on both are null and the result is success.
            return IPConfigSettingsViewModel.ValidateAddress(dhcpEnabled, ipaddr, subnetaddr);
        }

        /// <summary>
        /// Refresh the IPConfigSettigsViewModel from the device
        /// </summary>
        internal void Refresh()
        {
            this.deviceModel.IPSettingModel.GetIPSettingsFromDeviceAsync((result) =>
            {
                if (result == CommsTaskResult.PASS)
                {
                    // Mask is set before address because address validation reads SubnetMask; DHCP
                    // is set last so its setter sees the freshly loaded values.
                    this.SubnetMask = this.deviceModel.IPSettingModel.SubnetMask.ToString();
                    this.IPAddress = this.deviceModel.IPSettingModel.IPAddress.ToString();
                    this.Gateway = this.deviceModel.IPSettingModel.Gateway.ToString();

                    // Both password fields get the stored password so they match and no mismatch
                    // error shows after loading.
                    this.NewPassword = this.deviceModel.IPSettingModel.Password;
                    this.ConfirmNewPassword = this.deviceModel.IPSettingModel.Password;

                    this.DHCP = this.deviceModel.IPSettingModel.DHCPEnabled;
                }
            });
        }

        /// <summary>
        /// Validate the IP Address
        /// </summary>
        /// <param name="ipaddress">The IP address</param>
        /// <returns>The validation result</returns>
        private static bool ValidateTheIPAddress(string ipaddress)
        {
            System.Text.RegularExpressions.Match match = Regex.Match(ipaddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            if (match.Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Initialise the view model
        /// </summary>
        private void InitViewModel()
        {
        }

        /// <summary>
        /// Validate the IP Address 
        /// </summary>
        /// <param name="theipaddress">The IP to validate</param>
        private void ValidateIPAddress(string theipaddress)
        {
            var ret = this.GetErrorInfoForValidationResult(UniversalModel.IPSettingsModel.ValidateAddress(this.DHCP, theipaddress, this.SubnetMask));
            // The error set comes from the model check, but whether it is applied depends only on
            // the regex; a regex-valid address clears the error even if the model check failed.
            if (theipaddress == null || !ValidateTheIPAddressOnly(theipaddress))
            {
                this.SetErrorState("IPAddress", ret);
                this.IPAddressValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(ret.ErrorType);
                this.IpAddressValidationError = ret.Information;
            }
            else
            {
                var validReturn = this.GetErrorInfoForValidationResult(new Tuple<bool, string>(true, string.Empty));
                this.SetErrorState("IPAddress", validReturn);
                this.IPAddressValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(validReturn.ErrorType);
                this.IpAddressValidationError = string.Empty;
            }

            if (this.SaveCommand != null)
            {
                (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Validate the IP Address 
        /// </summary>
        /// <param name="ipaddress">The IP Address</param>
        /// <returns>The validation result</returns>
        private bool ValidateTheIPAddressOnly(string ipaddress)
        {
            System.Text.RegularExpressions.Match match = Regex.Match(ipaddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            if (match.Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate the subnet mask
        /// </summary>
        /// <param name="theSubNetMask">The subnet mask to validate</param>
        private void ValidateSubNetMask(string theSubNetMask)
        {
            var ret = this.GetErrorInfoForValidationResult(IPSettingsModel.ValidateSubnetMask(theSubNetMask));
            this.SetErrorState("SubnetMask", ret);
            this.SubNetMaskValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(ret.ErrorType);
            this.SubNetMaskValidationError = ret.Information;
            if (this.SaveCommand != null)
            {
                (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Validate the gateway address
        /// </summary>
        /// <param name="thegatewayAddress">The gateway address</param>
        private void ValidateGateway(string thegatewayAddress)
        {
            var ret = this.GetErrorInfoForValidationResult(IPSettingsModel.ValidateGateway(thegatewayAddress));
            this.SetErrorState("Gateway", ret);
            this.GatewayValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(ret.ErrorType);
            this.GatewayValidationError = ret.Information;
            if (this.SaveCommand != null)
            {
                (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Get Error Info For Validation Result
        /// </summary>
        /// <param name="validationResult">The input Validation Result</param>
        /// <returns>The output Error Info</returns>
        private ErrorInfo GetErrorInfoForValidationResult(Tuple<bool, string> validationResult)
        {
            // A new ErrorInfo is treated as no error; only a false result sets Error and its
            // message.
            ErrorInfo ret = new ErrorInfo();
            if (validationResult.Item1 == false)
            {
                ret.ErrorType = ErrorInfoType.Error;
                ret.Information = validationResult.Item2;
            }

            return ret;
        }

        /// <summary>
        /// Validate New Password
        /// </summary>
        /// <param name="password">The password to validate</param>
        private void ValidateNewPassword(string password)
        {
            var ret = this.GetErrorInfoForValidationResult(IPSettingsModel.ValidatePassword(password));
            if (ret.ErrorType == ErrorInfoType.None)
            {
                // Compares the stored fields, not the argument, so both must already be assigned;
                // the setters assign before validating.
                if (string.Compare(this.newPassword, this.confirmNewPassword) != 0)
                {
                    ret = this.GetErrorInfoForValidationResult(new Tuple<bool, string>(false, EVRONO.Windows.Resource.IPCONFIGSETTING_PASSWORD_DO_NOT_MATCH));
                }

                // IsInvalid reflects only the password rule, not a mismatch with the confirmation.
                this.IsInvalid = false;
            }
            else
            {
                this.IsInvalid = true;
            }

            this.SetErrorState("NewPassword", ret);
            this.NewPasswordValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(ret.ErrorType);
            this.NewPasswordValidationError = ret.Information;
            if (this.SaveCommand != null)
            {
                (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Validate the confirm password
        /// </summary>
        /// <param name="confirmPassword">The confirm password</param>
        private void ValidateConfirmPassword(string confirmPassword)
        {
            var ret = this.GetErrorInfoForValidationResult(IPSettingsModel.ValidatePassword(confirmPassword));
            if (ret.ErrorType == ErrorInfoType.None)
            {
                if (string.Compare(this.newPassword, this.confirmNewPassword) != 0)
                {
                    ret = this.GetErrorInfoForValidationResult(new Tuple<bool, string>(false, EVRONO.Windows.Resource.IPCONFIGSETTING_PASSWORD_DO_NOT_MATCH));
                }
            }

            this.SetErrorState("ConfirmNewPassword", ret);
            this.ConfirmNewPasswordValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(ret.ErrorType);
            this.ConfirmNewPasswordValidationError = ret.Information;
            if (this.SaveCommand != null)
            {
                (this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Execute Save new IP Address Settings
        /// </summary>
        /// <param name="obj">Input Object</param>
        private void ExecuteSave(object obj)
        {
            this.SaveDataToUnit();
        }

        /// <summary>
        /// Can Execute Save new IP Address Settings
        /// </summary>
        /// <param name="arg">Input Object</param>
        /// <returns>Can Execute Save</returns>
        private bool CanExecuteSave(object arg)
        {
            // Save is blocked while any property holds an error state in the base class.
            if (this.GetViewModelErrorState() == ErrorInfoType.Error)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Execute Done Button
        /// </summary>
        /// <param name="obj">Input Object</param>
        private void ExecuteDone(object obj)
        {
             // Hide the error dialog.
            VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
            // Closes the error and modal dialogs and the parent without refreshing it, so the
            // values just entered are not reloaded from the device.
            VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = false });
            this.parentDialog.ShowDialogWithoutRefresh(false);
            parentDialog.NotifyPropertyChanged("ShowDialog");
            this.ShowIPConfigSettingsDialog = false;
        }

        /// <summary>
        /// Can Execute Done Button
        /// </summary>
        /// <param name="obj">Input Object</param>
        /// <returns>Can Execute Done</returns>
        private bool CanExecuteDone(object obj)
        {
            return true;
        }

        /// <summary>
        /// Execute Retry Button
        /// </summary>
        /// <param name="obj">Input Object</param>
        private void ExecuteRetry(object obj)
        {
            this.SaveDataToUnit();
        }

        /// <summary>
        /// Write new IP Address Settings to Device
        /// </summary>
        private void SaveDataToUnit()
        {
            System.Net.IPAddress ipaddress = null;
            // Failed parses leave null; with DHCP off the validators should have blocked Save
            // before this point.
            System.Net.IPAddress.TryParse(this.IPAddress, out ipaddress);

            System.Net.IPAddress subnetMask = null;
            System.Net.IPAddress.TryParse(this.SubnetMask, out subnetMask);

            System.Net.IPAddress gateway = null;
            System.Net.IPAddress.TryParse(this.Gateway, out gateway);

            // Populate the IP address model from values in the DialogModel and call SaveIPSettingsToDeviceAsync to save all IP settings.
            if (this.DHCP == false)
            {
                // Static settings are copied only with DHCP off, so the model keeps its previous
                // address values when DHCP is on.
                this.deviceModel.IPSettingModel.IPAddress = ipaddress;
                this.deviceModel.IPSettingModel.SubnetMask = subnetMask;
                this.deviceModel.IPSettingModel.Gateway = gateway;
            }

            this.deviceModel.IPSettingModel.Password = this.newPassword;
            this.deviceModel.IPSettingModel.DHCPEnabled = this.DHCP;

            // Hide the parent dialog.
            this.parentDialog.ShowDialog = false;

            // Clears any earlier error dialog, which matters when this runs from Retry, before the
            // saving dialog is shown.
            VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
            VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = true });
            this.deviceModel.IPSettingModel.SaveIPSettingsToDeviceAsync((result) =>
            {
                VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = false });

                // Only Failed shows the error dialog, whose Retry resends the same values and
                // whose Done closes everything; any other result counts as success and triggers a
                // settings refresh.
                if (result == CommsTaskResult.FAIL)
                {
                    var eventPayload = new GlobalErrorDialogEvent();
                    eventPayload.Show = true;
                    eventPayload.ErrorTitle = EVRONO.Windows.Resource.IPCONFIGSETTING_WRITE_CONFIG_FAIL_TITLE;
                    eventPayload.ErrorDescription = EVRONO.Windows.Resource.IPCONFIGSETTING_WRITE_CONFIG_FAIL_DESCRIPTION;
                    eventPayload.ErrorCode = EVRONO.Windows.Resource.IPCONFIGSETTING_WRITE_CONFIG_FAIL_CODE;
                    eventPayload.ShowRetryButton = true;
                    eventPayload.RetryHandler = this.RetryButton;
                    eventPayload.ShowDoneButton = true;
                    eventPayload.DoneHandler = this.DoneButton;

                    VelriBex.PritaraEventManager.GetInstance().FireEvent(eventPayload);
                }
                else
                {
                    VelriBex.PritaraEventManager.GetInstance().FireEvent(new CounterSettingsUpdateEvent());
                }
            });
        }

        /// <summary>
        /// Can Execute Retry Button
        /// </summary>
        /// <param name="obj">Input Object</param>
        /// <returns>Can Execute Retry</returns>
        private bool CanExecuteRetry(object obj)
        {
            return true;
        }
    }
}
