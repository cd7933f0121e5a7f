/*
 * Hosts the installation dialog and its four settings panels (installation, input/output,
 * Bluetooth, IP), all sharing one model. Setting ShowDialog to true refreshes the panels and fires
 * a ModalDialogEvent with Show true. Setting it to false hides each panel's sub-dialog and fires
 * the event with Show false. The two ShowDialogWith… methods change the flag without that setup
 * work, so a child can reopen the dialog and keep the user's unsaved edits.
 */
using VelriBex;
using UniversalModel;
using JaldeRix.Commands;
using System.Windows;
using CommsModel;
namespace EVRONO
{
	public sealed class InstallationDialogParentViewModel : ViewModelBase
	{
		#region Constructor
		private readonly InstallationDialogViewModel installationDialogViewModel;
		private readonly IPConfigSettingsViewModel ipconfigSettingViewModel;
		private readonly InputOutputSettingsViewModel inputOutputSettingsViewModel;
		private readonly BluetoothSettingsViewModel bluetoothSettingsViewModel;
		private readonly PeopleCounterAlgorithmLayer model;
		
		/// <summary>
		/// Constructor
		/// </summary>
		internal InstallationDialogParentViewModel(PeopleCounterAlgorithmLayer model)
		{
			this.model = model;

			// Each child gets this parent so it can close or reopen the shared dialog itself; the
			// installation panel does this after saving and from its Done command.
			installationDialogViewModel = new InstallationDialogViewModel(this, model);
			this.inputOutputSettingsViewModel = new InputOutputSettingsViewModel(this, model);
			this.bluetoothSettingsViewModel = new BluetoothSettingsViewModel(this, model);
			ipconfigSettingViewModel = new IPConfigSettingsViewModel(this, model);
			
			// Closing goes through the ShowDialog setter, so its false branch runs and every
			// sub-dialog is hidden.
			DialogClosed = new DelegateCommand(o => ShowDialog = false, o => true);

			// A global HideAllDialogsEvent closes this dialog through the same setter path as the
			// close command.
			PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(payload => ShowDialog = false);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// InstallationDialogViewModel.
		/// </summary>
		public InstallationDialogViewModel InstallationDialogViewModel
		{
			get { return installationDialogViewModel; }
		}

		/// <summary>
		/// IPConfigSettingsViewModel.
		/// </summary>
		public IPConfigSettingsViewModel IPConfigSettingsViewModel
		{
			get { return ipconfigSettingViewModel; }
		}

		/// <summary>
		/// InputOutputSettingsViewModel.
		/// </summary>
		public InputOutputSettingsViewModel InputOutputSettingsViewModel
		{
			get { return inputOutputSettingsViewModel; }
		}
		/// <summary>
		/// BluetoothSettingsViewModel.
		/// </summary>
		public BluetoothSettingsViewModel BluetoothSettingsViewModel
		{
			get { return bluetoothSettingsViewModel; }
		}
		
		public System.Windows.Input.ICommand DialogClosed { get; set; }
		
		bool showDialog;

		/// <summary>
		/// ShowDialog.
		/// </summary>
		public bool ShowDialog
		{
			get { return showDialog;}
			set
			{
				showDialog = value;
				this.NotifyPropertyChanged("ShowDialog");

				// Opening reloads the panels from the model, so values left unsaved in an earlier
				// session are discarded.
				if(showDialog)
				{
					InstallationDialogViewModel.Refresh();
					InputOutputSettingsViewModel.Refresh();
					// Bluetooth is refreshed only while that panel is enabled; the same flag
					// decides whether its dialog is hidden on close.
					if(DisplayBluetoothConfigSettings)
					{
						BluetoothSettingsViewModel.Refresh();
					}
					string board = model.GroupModel.Master.Board;
					// IP settings are reloaded only for these four exact board names; any other
					// board string skips the refresh.
					if (board == "IP" || board == "Video IP Master" || board == "IP Master" ||
						board == "IP (Unverified)")
					{
						IPConfigSettingsViewModel.Refresh();
					}

					PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = true });
				}
				else
				{
					InstallationDialogViewModel.ShowInstallationSettings = false;
					if(DisplayBluetoothConfigSettings)
					{
						BluetoothSettingsViewModel.ShowBluetoothSettingsDialog = false;
					}

					InputOutputSettingsViewModel.HideFilterSettingsPopup();

					// Unlike the refresh, hiding the IP dialog does not depend on the board type.
					IPConfigSettingsViewModel.ShowIPConfigSettingsDialog = false;

					VelriBex.PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent { Show = false });
				}
			}
		}

		bool displayIPConfigSettings;
		public bool DisplayIPConfigSettings
		{
			get { return displayIPConfigSettings; }
			set
			{
				displayIPConfigSettings = value;
				NotifyPropertyChanged("DisplayIPConfigSettings");
			}
		}

		bool displayIOConfigSettings;
		public bool DisplayIOConfigSettings
		{
			get { return displayIOConfigSettings; }
			set
			{
				displayIOConfigSettings = value;
				NotifyPropertyChanged("DisplayIOConfigSettings");
			}
		}
		
		bool displayBluetoothConfigSettings;
		public bool DisplayBluetoothConfigSettings
		{
			get { return displayBluetoothConfigSettings; }
			set
			{
				displayBluetoothConfigSettings = value;
				NotifyPropertyChanged("DisplayBluetoothConfigSettings");
			}
		}
		
		/// <summary>
		/// Sets only the backing field: no change notification, no panel refresh and no modal
		/// event, so bindings see the new value only after ShowDialog is raised some other way.
		/// </summary>
		public void ShowDialogWithoutRefresh(bool show)
		{
			showDialog = show;
		}

		/// <summary>
		/// Raises ShowDialog for bindings but skips the refresh and events in the setter;
		/// ExecuteDone in the installation panel uses this to reopen the dialog with the user's
		/// edits intact.
		/// </summary>
		internal void ShowDialogWithoutSetup(bool show)
		{
			showDialog = show;
			this.NotifyPropertyChanged("ShowDialog");
		}
		#endregion
	}
}
