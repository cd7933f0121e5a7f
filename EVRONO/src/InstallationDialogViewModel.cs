/*
 * Backs the installation-settings panel: it copies device ID, names, site, locale, log period and
 * time zone from the device's installation settings, validates each field on every change, and
 * enables Save only while no field has an error. Save writes the values back to the model, closes
 * the dialog and sends them to the device asynchronously. A progress dialog and, on failure, an
 * error dialog with Retry and Done commands are shown through global events. While the dialog is
 * open, a one-second DispatcherTimer keeps reading the unit's clock, one read at a time. It sets
 * CommunicationsSlow when reads fail twice in a row or one read stays pending for five or more
 * ticks.
 */
using System;
using System.Collections.Generic;
using VelriBex;
using UniversalModel;
using PritaraTime;
using JaldeRix.Commands;
using System.Windows;
using CommsModel;
using EVRONO.Windows;
namespace EVRONO
{
	public sealed class InstallationDialogViewModel : ViewModelDataErrorInfoBase
	{
		readonly PeopleCounterAlgorithmLayer model;
		readonly PeopleCounterAlgorithmLayerDeviceModel deviceModel;
		readonly InstallationDialogParentViewModel parentDialog;
		// The build version of the master, used for selecting and validating the valid range of characters in various settings (e.g. to determine if we should use the old or the new range of DeviceID characters).
		readonly string masterBuildVersion = String.Empty;
		#region Public properties

		public System.Windows.Input.ICommand RetryButton { get; set; }
		public System.Windows.Input.ICommand DoneButton { get; set; }
		public System.Windows.Input.ICommand SaveCommand { get; set; }
		public System.Windows.Input.ICommand SyncDateTime { get; set; }
		public System.Windows.Input.ICommand RetrySyncDateTime { get; set; }
		public System.Windows.Input.ICommand DoneSyncDateTime { get; set; }
		
		/// <summary>
		/// Fixed at construction from the master's build version; when false, UserString is never
		/// validated and so never blocks Save.
		/// </summary>
		public bool SupportsAllFeatures { get; private set; }

		/// <summary>
		/// The private setter raises no notification; the time-read callback raises it once, after
		/// it has settled the value.
		/// </summary>
		public bool CommunicationsSlow { get; private set; }


		public bool ShowMACAddress { get; private set; }

		string macAddress = String.Empty;
		public string MACAddress
		{
			get
			{
				return macAddress;
			}
			private set
			{
				macAddress = value;
				// Null and empty both hide the MAC address row; any other string shows it.
				ShowMACAddress = String.IsNullOrEmpty(macAddress) == false;
				NotifyPropertyChanged("MACAddress");
				NotifyPropertyChanged("ShowMACAddress");
			}
		}
		
		string deviceID = String.Empty;
		public string DeviceID
		{
			get { return deviceID; }
			set
			{
				deviceID = value;
				// Validation runs before the notification, so error state and Save's enabled state
				// are already current when the binding reacts.
				ValidateDeviceID(value);
				NotifyPropertyChanged("DeviceID");
			}
		}

		// Gets the maximum number of characters that should be allowed for the DeviceID based on the version of the connected master
		public int DeviceIDMaxLength
		{
			get
			{
				// Returns 159 when the master's build revision is above the CAN IO minimum build,
				// otherwise 59.
				if (BuildVersionValidator.BuildRevisionGreaterThan(this.masterBuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
				{
					return 159;
				}
				else
				{
					return 59;
				}
			}
		}
		int deviceIDValidationState;
		public int DeviceIDValidationState
		{
			get { return deviceIDValidationState; }
			set { deviceIDValidationState = value; NotifyPropertyChanged("DeviceIDValidationState"); }
		}
		
		string deviceIDValidationError = String.Empty;
		public string DeviceIDValidationError
		{
			get { return deviceIDValidationError; }
			set
			{
				deviceIDValidationError = value;
				NotifyPropertyChanged("DeviceIDValidationError");
			}
		}
		
		
		string deviceName = String.Empty;
		public string DeviceName
		{
			get { return deviceName; }
			set
			{
				deviceName = value;
				ValidateDeviceName(value);
				NotifyPropertyChanged("DeviceName");
			}
		}
		int deviceNameValidationState;
		public int DeviceNameValidationState
		{
			get { return deviceNameValidationState; }
			set { deviceNameValidationState = value; NotifyPropertyChanged("DeviceNameValidationState"); }
		}
		
		string deviceNameValidationError = String.Empty;
		public string DeviceNameValidationError
		{
			get { return deviceNameValidationError; }
			set
			{
				deviceNameValidationError = value;
				NotifyPropertyChanged("DeviceNameValidationError");
			}
		}


		public string DeviceDateTime
		{
			get;
			private set;
		}

		string siteName = String.Empty;
		public string SiteName
		{
			get { return siteName; }
			set
			{
				siteName = value;
				ValidateSiteName(value);
				NotifyPropertyChanged("SiteName");
			}
		}
		int siteNameValidationState;
		public int SiteNameValidationState
		{
			get { return siteNameValidationState; }
			set { siteNameValidationState = value; NotifyPropertyChanged("SiteNameValidationState"); }
		}
		
		string siteNameValidationError = String.Empty;
		public string SiteNameValidationError
		{
			get { return siteNameValidationError; }
			set
			{
				siteNameValidationError = value;
				NotifyPropertyChanged("SiteNameValidationError");
			}
		}
		
		
		string siteID = String.Empty;
		public string SiteID
		{
			get { return siteID; }
			set
			{
				siteID = value;
				ValidateSiteID(value);
				NotifyPropertyChanged("SiteID");
			}
		}
		int siteIDValidationState;
		public int SiteIDValidationState
		{
			get { return siteIDValidationState; }
			set { siteIDValidationState = value; NotifyPropertyChanged("SiteIDValidationState"); }
		}
		
		string siteIDValidationError = String.Empty;
		public string SiteIDValidationError
		{
			get { return siteIDValidationError; }
			set
			{
				siteIDValidationError = value;
				NotifyPropertyChanged("SiteIDValidationError");
			}
		}
		
		string locale = String.Empty;
		public string Locale
		{
			get { return locale; }
			set
			{
				locale = value;
				ValidateLocale(value);
				NotifyPropertyChanged("Locale");
			}
		}
		int localeValidationState;
		public int LocaleValidationState
		{
			get { return localeValidationState; }
			set { localeValidationState = value; NotifyPropertyChanged("LocaleValidationState"); }
		}
		
		string localeValidationError = String.Empty;
		public string LocaleValidationError
		{
			get { return localeValidationError; }
			set
			{
				localeValidationError = value;
				NotifyPropertyChanged("LocaleValidationError");
			}
		}
		string logPeriod = String.Empty;
		public string LogPeriod
		{
			get { return logPeriod; }
			set
			{
				logPeriod = value;
				ValidateLogPeriod(value);
				NotifyPropertyChanged("LogPeriod");
			}
		}
		int logPeriodValidationState;
		public int LogPeriodValidationState
		{
			get { return logPeriodValidationState; }
			set { logPeriodValidationState = value; NotifyPropertyChanged("LogPeriodValidationState"); }
		}
		
		string logPeriodValidationError = String.Empty;
		public string LogPeriodValidationError
		{
			get { return logPeriodValidationError; }
			set
			{
				logPeriodValidationError = value;
				NotifyPropertyChanged("LogPeriodValidationError");
			}
		}
		
		
		string userString = String.Empty;
		public string UserString
		{
			get { return userString; }
			set
			{
				userString = value;
				ValidateUserString(value);
				NotifyPropertyChanged("UserString");
			}
		}
		int userStringValidationState;
		public int UserStringValidationState
		{
			get { return userStringValidationState; }
			set { userStringValidationState = value; NotifyPropertyChanged("UserStringValidationState"); }
		}
		
		string userStringValidationError = String.Empty;
		public string UserStringValidationError
		{
			get { return userStringValidationError; }
			set
			{
				userStringValidationError = value;
				NotifyPropertyChanged("UserStringValidationError");
			}
		}
		
		PritaraTimeZoneInfo selectedTimeZone;

		public IEnumerable<PritaraTimeZoneInfo> TimeZones
		{
			get
			{
				return PritaraTimeZoneInfo.TimeZones;
			}
		}

		public PritaraTimeZoneInfo TimeZone
		{
			get
			{
				return selectedTimeZone;
			}

			set
			{
				selectedTimeZone = value;

				NotifyPropertyChanged("TimeZone");
				// SupportsDST is derived from the selected zone, so it must be re-announced
				// whenever the zone changes.
				NotifyPropertyChanged("SupportsDST");
			}
		}

		public bool SupportsDST
		{
			get
			{
				// False when no zone is selected, so the DST option is unavailable until a zone is
				// chosen.
				return selectedTimeZone != null && selectedTimeZone.SupportsDST;
			}
		}

		bool applyDST;
		public bool ApplyDST
		{
			get { return applyDST; }
			set
			{
				applyDST = value;
				NotifyPropertyChanged("ApplyDST");
			}
		}

        /// <summary>
        /// Fires every second while the dialog is open; each tick either starts a time read or
        /// counts how long the current one has been pending.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer getDeviceDateTimeTimer;
        /// <summary>
        /// True while a GetUnitTime or SetTime request is in flight; it keeps the timer from
        /// starting a second read on top of it.
        /// </summary>
        private bool gettingDeviceDateTime;

        /// <summary>
        /// ShowInstallationSettings.
        /// </summary>
        private bool showInstallationSettings;
        public bool ShowInstallationSettings
        {
            get { return showInstallationSettings; }
            set { showInstallationSettings = value; NotifyPropertyChanged("ShowInstallationSettings"); }
        }

        #endregion

        #region Constructor

        internal InstallationDialogViewModel(InstallationDialogParentViewModel parent, PeopleCounterAlgorithmLayer model)
		{
			this.model = model;
			deviceModel = model.DeviceModel;
			// Captured once; later DeviceID validation and DeviceIDMaxLength both use this value.
			this.masterBuildVersion = model.GroupModel.Master.BuildVersion;

			parentDialog = parent;
			this.SupportsAllFeatures = BuildVersionValidator.BuildRevisionGreaterThan(this.masterBuildVersion, BuildVersionValidator.TimeZoneSupportMinBuildVersion);

			SaveCommand = new DelegateCommand(ExecuteSave, CanExecuteSave);
			RetryButton = new DelegateCommand(ExecuteRetry, CanExecuteRetry);
			DoneButton = new DelegateCommand(ExecuteDone, CanExecuteDone);
			SyncDateTime = new DelegateCommand(ExecuteSyncDateTime, CanExecuteSyncDateTime);
			RetrySyncDateTime = new DelegateCommand(ExecuteRetrySyncDateTime, CanExecuteRetrySyncDateTime);
			DoneSyncDateTime = new DelegateCommand(ExecuteDoneSyncDateTime, CanExecuteDoneSyncDateTime);
            // The timer is created here but only started by Refresh, through GetTimeOffDevice.
            getDeviceDateTimeTimer = new System.Windows.Threading.DispatcherTimer();
            getDeviceDateTimeTimer.Tick += new EventHandler(GetDeviceDateTimeTimerTick);
            getDeviceDateTimeTimer.Interval = new TimeSpan(0, 0, 1);

			// IP masters use this dialog as well
			if (this.model.GroupModel.Master.Board == "IP"
				|| this.model.GroupModel.Master.Board == "Video IP Master"
				|| this.model.GroupModel.Master.Board == "IP Master"
				|| this.model.GroupModel.Master.Board == "IP (Unverified)")
			{
				// Only IP boards fetch IP settings; the callback ignores its result and copies
				// whatever MAC address the model then holds, which updates the MAC row.
				this.model.DeviceModel.IPSettingModel.GetIPSettingsFromDeviceAsync((r) => 
					{ 
						this.MACAddress = model.DeviceModel.IPSettingModel.MACAddress;
					});
			}

			// Runs after the commands exist, so the validators' CanExecuteChanged calls reach a
			// real SaveCommand.
			this.InitViewModel();
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Called by the parent each time the dialog opens: it shows a retrieving message, starts
		/// clock polling and reloads every field through its setter.
		/// </summary>
		internal void Refresh()
		{
			ShowInstallationSettings = true;

			// The placeholder stays until the first successful time read replaces it.
			DeviceDateTime = Resource.INSTALLATIONSETTINGS_RETRIEVING;
			NotifyPropertyChanged("DeviceDateTime");

			GetTimeOffDevice();

			DeviceID = deviceModel.InstallationSettingsModel.DeviceID;
			DeviceName = deviceModel.InstallationSettingsModel.DeviceName;
			UserString = deviceModel.InstallationSettingsModel.UserString;
			SiteID = deviceModel.InstallationSettingsModel.SiteID;
			SiteName = deviceModel.InstallationSettingsModel.SiteName;
			Locale = deviceModel.InstallationSettingsModel.Locale;

			PritaraTimeZone timeZone = deviceModel.InstallationSettingsModel.TimeZone;

			// With no zone in the model, the previous selection and ApplyDST value are kept.
			if (timeZone != null)
			{
				this.TimeZone = timeZone;
				this.ApplyDST = timeZone.ApplyDST;
			}

			// The integer log interval becomes text so it can be edited and checked by
			// ValidateLogInterval.
			LogPeriod = deviceModel.InstallationSettingsModel.LogInterval.ToString();

			// Rebuilds the error model from scratch after the setters have already validated each
			// field one by one.
			ValidateAllFields();
		}
		
		#endregion

		#region ValidateProperties
		void ValidateUserString(string userString)
		{
			if (!SupportsAllFeatures)
				return;

			// Every validator follows this pattern: the model's validator returns a pass flag and
			// a message, which become error state, a binding validation state and error text.
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateUserString(userString));
			SetErrorState("UserString", errorInfo);

			this.UserStringValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			UserStringValidationError = errorInfo.Information;

			// Makes the Save button query CanExecuteSave again, so it turns off as soon as any
			// field has an error and back on once all pass.
			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateLogPeriod(string logPeriod)
		{
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateLogInterval(logPeriod));
			SetErrorState("LogPeriod", errorInfo);

			this.LogPeriodValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			LogPeriodValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateLocale(string locale)
		{
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateLocale(locale));
			SetErrorState("Locale", errorInfo);

			this.LocaleValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			LocaleValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateSiteID(string siteID)
		{
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateSiteID(siteID));
			SetErrorState("SiteID", errorInfo);

			this.SiteIDValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			SiteIDValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateSiteName(string siteName)
		{
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateSiteName(siteName));
			SetErrorState("SiteName", errorInfo);

			this.SiteNameValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			SiteNameValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateDeviceName(string deviceName)
		{
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateDeviceName(deviceName));
			SetErrorState("DeviceName", errorInfo);

			this.DeviceNameValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			DeviceNameValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		void ValidateDeviceID(string deviceID)
		{
			// Unlike the other fields, the DeviceID rules depend on the master's build version.
			ErrorInfo errorInfo = GetErrorInfoForValidationResult(InstallationSettingsModel.ValidateDeviceID(deviceID, this.masterBuildVersion));
			SetErrorState("DeviceID", errorInfo);

			this.DeviceIDValidationState = ViewModelDataErrorInfoBase.ErrorStateFlagToValidationState(errorInfo.ErrorType);

			DeviceIDValidationError = errorInfo.Information;

			if (this.SaveCommand != null)
			{
				(this.SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}
		#endregion

		/// <summary>
		/// Item1 true means the value is valid and a new ErrorInfo is returned with nothing set;
		/// false marks it as an Error carrying Item2 as the message.
		/// </summary>
		private ErrorInfo GetErrorInfoForValidationResult(System.Tuple<bool, string> validationResult)
		{
			ErrorInfo errorInfo = new ErrorInfo();

			if (!validationResult.Item1)
			{
				errorInfo.ErrorType = ErrorInfoType.Error;
				errorInfo.Information = validationResult.Item2;
			}

			return errorInfo;
		}

		/// <summary>
		/// Writes the backing fields directly, so no per-field validation or notification happens
		/// here; ValidateAllFields then checks them all once.
		/// </summary>
		private void InitViewModel()
		{
			deviceID = deviceModel.InstallationSettingsModel.DeviceID;
			deviceName = deviceModel.InstallationSettingsModel.DeviceName;
			userString = deviceModel.InstallationSettingsModel.UserString;
			siteID = deviceModel.InstallationSettingsModel.SiteID;
			siteName = deviceModel.InstallationSettingsModel.SiteName;
			locale = deviceModel.InstallationSettingsModel.Locale;

			PritaraTimeZone timeZone = deviceModel.InstallationSettingsModel.TimeZone;

			if (timeZone != null)
			{
				selectedTimeZone = timeZone;
				applyDST = timeZone.ApplyDST;
			}

			logPeriod = deviceModel.InstallationSettingsModel.LogInterval.ToString();
				
			ValidateAllFields();
		}

		#region Private methods

		/// <summary>
		/// InitErrorModel runs first; each validator then records the state for its own field name,
		/// and CanExecuteSave reads the combined result.
		/// </summary>
		void ValidateAllFields()
		{
			InitErrorModel();

			ValidateDeviceID(deviceID);
			ValidateDeviceName(deviceName);
			ValidateUserString(userString);
			ValidateSiteID(siteID);
			ValidateSiteName(siteName);
			ValidateLocale(locale);
			ValidateLogPeriod(logPeriod);
		}

		/// <summary>
		/// Repeated Refresh calls neither restart the timer nor start a second read while one is
		/// pending.
		/// </summary>
		private void GetTimeOffDevice()
		{
			if (getDeviceDateTimeTimer.IsEnabled == false)
			{
				getDeviceDateTimeTimer.Start();
			}

			if(gettingDeviceDateTime == false)
			{
				GetDeviceDateTime();
			}
		}



		#region Save button

		/// <summary>
		/// Only an Error state blocks saving; any other error type still allows it.
		/// </summary>
		private bool CanExecuteSave(object arg)
		{
			// can execute save only when no fields have validation errors
			if (GetViewModelErrorState() == ErrorInfoType.Error)
				return false;

			return true;
		}

		private void ExecuteSave(object obj)
		{
			SaveDataToUnit();
		}

		void SaveDataToUnit()
		{
			deviceModel.InstallationSettingsModel.DeviceID = DeviceID;
			deviceModel.InstallationSettingsModel.DeviceName = DeviceName;
			deviceModel.InstallationSettingsModel.SiteID = SiteID;
			deviceModel.InstallationSettingsModel.SiteName = SiteName;
			deviceModel.InstallationSettingsModel.UserString = UserString;
			deviceModel.InstallationSettingsModel.Locale = Locale;
			// Parsed with the invariant culture, the same text Refresh produced from the integer;
			// Save is enabled only after ValidateLogInterval has passed it.
			deviceModel.InstallationSettingsModel.LogInterval = Int32.Parse(LogPeriod, System.Globalization.CultureInfo.InvariantCulture);

			if (selectedTimeZone != null)
			{
				// A new PritaraTimeZone is built from the selected info for the model.
				deviceModel.InstallationSettingsModel.TimeZone = new PritaraTimeZone(selectedTimeZone);
				// DST is stored as applied only if the zone supports it: with SupportsDST false
				// and ApplyDST true, false is written.
				deviceModel.InstallationSettingsModel.TimeZone.ApplyDST = SupportsDST && ApplyDST;
			}

			// The dialog is closed before the write, through the parent's setter, which hides the
			// sub-dialogs and fires ModalDialogEvent Show false.
			this.parentDialog.ShowDialog = false;

			VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = true });

			// The callback always hides the progress dialog; PASS announces updated settings, FAIL
			// shows an error dialog, and any other result shows nothing more.
			deviceModel.WriteInstallationSettings(
				(result) =>
					{
						VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = false });

						if (result == CommsTaskResult.PASS)
						{
							VelriBex.PritaraEventManager.GetInstance().FireEvent(new CounterSettingsUpdateEvent());
						}
						else if (result == CommsTaskResult.FAIL)
						{
							var error = new GlobalErrorDialogEvent
							{
								Show = true,
								ErrorTitle = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_TITLE,
								ErrorDescription = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_DESCRIPTION,
								ErrorCode = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_ERROR_CODE,

								ShowRetryButton = true,
								RetryHandler = this.RetryButton,

								ShowDoneButton = true,
								DoneHandler = this.DoneButton
							};

							VelriBex.PritaraEventManager.GetInstance().FireEvent(error);
						}
					});
		}

		void ExecuteRetry(object obj)
		{
			SaveDataToUnit();
		}

		bool CanExecuteRetry(object obj)
		{
			return true;
		}

		/// <summary>
		/// Reopens the dialog after a failed save without running Refresh, so the unsaved edits
		/// stay visible; ModalDialogEvent is fired here because that setup path is skipped.
		/// </summary>
		void ExecuteDone(object obj)
		{
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
			this.parentDialog.ShowDialogWithoutSetup(true);
			this.parentDialog.NotifyPropertyChanged("ShowDialog");

			this.ShowInstallationSettings = true;
		}

		bool CanExecuteDone(object obj)
		{
			return true;
		}

		#endregion

		#region SyncDateTime button

		void ExecuteSyncDateTime(object obj)
		{
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true, Transparent = true });
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = true });

			// Set before SetTime so timer ticks only count while the write is in flight instead of
			// starting a read.
			gettingDeviceDateTime = true;
			deviceModel.SetTime(DateTime.UtcNow,
				(result) =>
				{
					// Resets the pending-tick count and reads the clock back at once, so the newly
					// set time shows without waiting for a tick.
					getDeviceDateTimeTicks = 0;
					GetDeviceDateTime();
					VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = false });

					if (result == CommsTaskResult.PASS)
					{
						// Transparent false replaces the transparent overlay shown while syncing.
						VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true, Transparent = false });
					}
					else if (result == CommsTaskResult.FAIL)
					{
						var error = new GlobalErrorDialogEvent
						{
							Show = true,
							ErrorTitle = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_TITLE,
							ErrorDescription = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_DESCRIPTION,
							ErrorCode = Resource.EDIT_COUNTER_SETTINGS_WRITE_FAIL_ERROR_CODE,

							ShowRetryButton = true,
							RetryHandler = this.RetrySyncDateTime,

							ShowDoneButton = true,
							DoneHandler = this.DoneSyncDateTime
						};

						VelriBex.PritaraEventManager.GetInstance().FireEvent(error);
					}
				});
		}

		bool CanExecuteSyncDateTime(object obj)
		{
			return true;
		}

		void ExecuteRetrySyncDateTime(object obj)
		{
			ExecuteSyncDateTime(null);
		}

		bool CanExecuteRetrySyncDateTime(object obj)
		{
			return true;
		}

		/// <summary>
		/// Dismisses the error and restores the modal overlay so the installation dialog stays
		/// usable.
		/// </summary>
		void ExecuteDoneSyncDateTime(object obj)
		{
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
			VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
		}

		bool CanExecuteDoneSyncDateTime(object obj)
		{
			return true;
		}

		#endregion

        /// <summary>
        /// Starts one clock read; its callback updates the display and failure count, then either
        /// stops polling, chains another read or waits for the next tick.
        /// </summary>
        private void GetDeviceDateTime()
        {
            gettingDeviceDateTime = true;
            deviceModel.GetUnitTime(model.GroupModel.Master,
                (result) =>
                {
                    // Each completed read starts with the slow flag cleared; only the failure
                    // count or tick count below can set it again.
                    CommunicationsSlow = false;
                    if (result == CommsTaskResult.PASS)
                    {
                        getDeviceDateTimeFailures = 0;
                        // The unit's time is converted to local time and shown as a
                        // culture-dependent general date and time string.
                        DateTime date = model.GroupModel.Master.UnitTime.PritaraTimeToDateTime().ToLocalTime();
                        DeviceDateTime = date.ToString("G");
                        NotifyPropertyChanged("DeviceDateTime");
                    }
                    else
                    {
                        getDeviceDateTimeFailures++;
                        // Two failed reads in a row mark communications slow; a single success
                        // resets the count.
                        if (getDeviceDateTimeFailures >= 2)
                        {
                            CommunicationsSlow = true;
                        }
                    }

                    // The flag is cleared before the chained call below, which sets it again
                    // while that read is pending.
                    gettingDeviceDateTime = false;

                    // Polling stops only when a read completes after the dialog is closed; a read
                    // that is still pending when it closes still finishes first.
                    if (parentDialog.ShowDialog == false)
                    {
                        getDeviceDateTimeTimer.Stop();
                    }
                    else if (getDeviceDateTimeTicks >= 1)
                    {
                        if (getDeviceDateTimeTicks >= 5)
                        {
                            CommunicationsSlow = true;
                        }

                        getDeviceDateTimeTicks = 0;
                        GetDeviceDateTime();                        
                    }

                    // Raised on every completion because the flag may have been cleared and set
                    // again within this callback.
                    NotifyPropertyChanged("CommunicationsSlow");
                });
		}

        /// <summary>
        /// While a read is pending, a tick only adds to the count that the read's callback checks;
        /// otherwise it resets the count and starts a new read.
        /// </summary>
        private void GetDeviceDateTimeTimerTick(object sender, EventArgs e)
        {
            if (gettingDeviceDateTime)
            {
                getDeviceDateTimeTicks++;
            }
            else
            {
                getDeviceDateTimeTicks = 0;
                GetDeviceDateTime();
            }
        }

        /// <summary>
        /// Counts whole seconds a read has been pending; reset before every new read.
        /// </summary>
        private int getDeviceDateTimeTicks = 0;
        
        /// <summary>
        /// Counts consecutive failed time reads; a successful read resets it to zero.
        /// </summary>
        int getDeviceDateTimeFailures = 0;

        #endregion
	}
}
