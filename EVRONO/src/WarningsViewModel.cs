using System;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeRix.Commands;
using VelriBex;
using Microsoft.Win32;
using System.Windows;

namespace EVRONO
{
	/// <summary>
	/// Warnings class for the warnings dialog,
	/// Manages all the data bindings between the WarningsViewModel and its view
	/// </summary>
	public class WarningsViewModel : ViewModelBase
	{
		/// <summary>
		/// Constructor for Warnings ViewModel
		/// </summary>
		/// <param name="algModel">the algorithm model of the unit group</param>
		internal WarningsViewModel(UniversalModel.PeopleCounterAlgorithmLayer algModel)
		{
			this.algModel = algModel;

			this.SaveLog = new DelegateCommand(SaveLogClicked,
				o => true);

            this.Reset = new DelegateCommand(ResetClicked, o => true);

            this.Warnings = new ObservableCollection<WarningItemModel>();

			this.DialogClosed = new DelegateCommand(ExecuteDialogClose, o => true);

            // The shared errors and warnings model is pointed at this group's algorithm layer, and
            // the reset later runs against it.
            ErrorsAndWarningsModel.GetInstance().Model = algModel;

			NotifyPropertyChanged(null);

			// Register for messages to close all dialogs
			PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(
				(HideAllDialogsEvent payload) =>
				{
					this.ShowWarningsView = false;
				});
		}
		
		/// <summary>
		///  Warnings Model
		/// </summary>
        public WarningsModel WarningsModel
		{ 
			get
			{
				return warningsModel;
			}
			set
			{
				warningsModel = value;
                this.Warnings = new ObservableCollection<WarningItemModel>();

                // Position warnings and unit warnings are merged into one list, with the newest
                // recorded first.
                if (warningsModel.PositionWarnings.Count > 0)
                    foreach (WarningItemModel warning in warningsModel.PositionWarnings)
                        this.Warnings.Add(warning);

                if (warningsModel.UnitWarnings.Count > 0)
                    foreach (WarningItemModel warning in warningsModel.UnitWarnings)
                        this.Warnings.Add(warning);

                // A new collection replaces the old one, so the change notice below is needed for
                // bindings to pick it up.
                this.Warnings = new ObservableCollection<WarningItemModel>(this.Warnings.OrderByDescending(p => p.DateTimeRecorded));
				NotifyPropertyChanged("Warnings");
			}
		}

        /// <summary>
        /// Command for showing help.
        /// </summary>
        public System.Windows.Input.ICommand HelpCommand { get; set; }

		/// <summary>
		/// Field that returns or sets whether to show the warnings view
		/// </summary>
		public bool ShowWarningsView
		{
			get { return showWarningsView; }
			set 
			{
				showWarningsView = value;
				// The list is emptied whenever visibility is set, either to show or to hide.
				Warnings.Clear();
				NotifyPropertyChanged("ShowWarningsView");
			}
		}
		

		/// <summary>
		/// This command is used to execute the user selection of "close" on the close (x).
		/// </summary>
		public System.Windows.Input.ICommand DialogClosed { get; set; }

		/// <summary>
		/// This command is used to execute the user selection of "save" to save the diagnostic log.
		/// </summary>
		public System.Windows.Input.ICommand SaveLog { get; set; }

		/// <summary>
		/// This command is used to execute the user selection of "reset" to help reset the warnings.
		/// </summary>
		public System.Windows.Input.ICommand Reset { get; set; }

        /// <summary>
        /// The warnings on the unit obtained from the Model
        /// </summary>
        public ObservableCollection<WarningItemModel> Warnings { get; set; }

		
		#region Methods

		/// <summary>
		/// Handle the "Save Log" button action. On click the user is prompted with a "Save File" dialog,
		/// where he can choose the directory and name of the file to be saved. An Event "SaveDiagnostics" is fired
		/// which passes in the file the User selected.
		/// </summary>
		public void SaveLogClicked(object o)
		{
			// Hide this dialog
			showWarningsView = false;
			// The backing field is set directly, so the setter does not clear the warnings before
			// the save completes.
			NotifyPropertyChanged("ShowWarningsView");

			// The default file name is the master's serial number and today's date, for example
			// ABC123_20240131.
			string fileName = algModel.GroupModel.Master.FriendlySerialNumber + "_" + DateTime.Now.Date.ToString("yyyyMMdd");

			SaveFileDialog dialog = new SaveFileDialog();
			dialog.DefaultExt = ".iew";
			dialog.Filter = "Diagnostic logs (.iew)|*.iew";
			dialog.FilterIndex = 1;
			dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dialog.FileName = fileName;
			dialog.CheckFileExists = false;
			// The dialog returns true only on a confirmed save; Cancel brings the warnings view
			// back.
			bool? result = dialog.ShowDialog();

			if(result == true)
			{
				// Hide the modal dialog
				PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent() { Show = false });

                PritaraEventManager.GetInstance().FireEvent(new SaveDiagnosticLogEvent()
                    {
                        FileStream = dialog.OpenFile(),
                        RetryHandler = () =>
                            {
                                // A retry runs the whole flow again, so the user is asked for a
                                // file name once more.
                                SaveLogClicked(null);
                            }
                    });
			}
			else
			{
				showWarningsView = true;
				NotifyPropertyChanged("ShowWarningsView");
			}
		}

        /// <summary>
        /// Resets a unit.  Which resets errors and warnings.
        /// </summary>
        /// <param name="obj">Unused</param>
        public void ResetClicked(object obj)
        {
            // Ask user to confirm
            var firstButtonDialogArgs = new GlobalButtonDialogEvent()
            {
                Show = true,
                Title = "Reset Errors and Warnings",
                Message = "Are you sure you want to reset errors and warnings on all units?",
                LeftButtonText = "Reset",
                LeftButtonIsDefault = true,
                LeftButtonCommand = new DelegateCommand(o =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });

                    PritaraEventManager.GetInstance().FireEvent(new GlobalWaitingDialogEvent()
                    {
                        Show = true,
                        Message = "Resetting Errors and Warnings"
                    });

                    // Only a successful reset clears the shown list and the model's unit warnings.
                    // A failure leaves both as they were and shows an error dialog.
                    ErrorsAndWarningsModel.GetInstance().ResetErrorsAndWarnings((success) =>
                        {
                            // Close the waiting dialog
                            PritaraEventManager.GetInstance().FireEvent(new GlobalWaitingDialogEvent() { Show = false });

                            if (success)
                            {
                                // Clear the warning list
                                this.Warnings.Clear();
                                // Position warnings are not cleared here, only the unit warnings.
                                this.WarningsModel.UnitWarnings.Clear();

                                ShowWarningsView = false;

                                // Hide the dialog
                                PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = false });
                            }
                            else
                            {
                                // Warn user resets failed
                                PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent()
                                    {
                                        Show = true,
                                        Title = "Error",
                                        Message = "Unable to reset errors and warnings",
                                        LeftButtonText = "OK",
                                        LeftButtonIsDefault = true,
                                        LeftButtonCommand = new DelegateCommand(ob =>
                                        {
                                            PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });
                                        }, ob => true),
                                        RightButtonVisibility = Visibility.Collapsed
                                    }
                                );
                            }
                       });
                }, o => true),
                RightButtonText = "Cancel",
                RightButtonCommand = new DelegateCommand(o =>
                {
                    PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });

                }, o => true)
            };

            // Show the confirmation dialog
            PritaraEventManager.GetInstance().FireEvent(firstButtonDialogArgs);
        }
		
		/// <summary>
		/// Handle Dialog Close by the "X" the head right corner
		/// </summary>
		private void ExecuteDialogClose(object obj)
		{			
			ShowWarningsView = false;

			// Hide the dialog
			PritaraEventManager.GetInstance().FireEvent<ModalDialogEvent>(new ModalDialogEvent() { Show = false });
		}
		
		#endregion // Methods

		#region Class Data

		/// <summary> 
		/// Backing field for the warnings model
		/// </summary>
		private WarningsModel warningsModel;

		/// <summary>
		/// Backing field for showing visable saved warnings display
		/// </summary>
		private bool showWarningsView;
		
		/// <summary>
		/// Model of the unit group algorithm layer
		/// </summary>
		private UniversalModel.PeopleCounterAlgorithmLayer algModel;

		#endregion // Class Data
	} // class WarningsViewModel
}
