namespace EVRONO
{
    using System.IO;
    using System.Security.AccessControl;
    using global::EVRONO.Windows;
    using JaldeRix.Commands;
    using VelriBex;
    using Microsoft.Win32;
    using UniversalModel;

    /// <summary>
    /// View model for the backup
    /// </summary>
    public class BackupViewModel : ViewModelBase
    {
        /// <summary>
        /// Stores the last location used in exporting settings too 
        /// </summary>
        private readonly string backupPathLocationConfigString = "BackupPathLocation";

        /// <summary>
        /// Model of the backup data
        /// </summary>
        private PeopleCounterBackupModel backupModal = new PeopleCounterBackupModel();

        /// <summary>
        /// Storage for the app config 
        /// </summary>
        private WriteableAppConfig config;

        /// <summary>
        /// Storing the last location back up in
        /// </summary>
        private string backupLocation;

        /// <summary>
        /// Dialog used to obtain the backup file location
        /// </summary>
        private SaveFileDialog saveFileDialog;

        /// <summary>
        /// Storage for the counter algorithm layer 
        /// </summary>
        private PeopleCounterAlgorithmLayer peopleCounterAlgorithmLayer;

        /// <summary>
        /// Storage for the showing of the backup 
        /// </summary>
        private bool showBackup = false;

        /// <summary>
        /// Initializes a new instance of the BackupViewModel class.
        /// </summary>
        /// <param name="alg">Algorithm layer</param>
        internal BackupViewModel(PeopleCounterAlgorithmLayer alg)
        {
            this.peopleCounterAlgorithmLayer = alg;
            this.config = new WriteableAppConfig();
            this.backupLocation = string.Empty;
            // Adds the setting key on first use, so the read below always finds an entry.
            if (this.config.Settings[this.backupPathLocationConfigString] == null)
            {
                this.config.Settings.Add(this.backupPathLocationConfigString, string.Empty);
            }

            this.backupLocation = this.config.Settings[this.backupPathLocationConfigString].Value;

            this.saveFileDialog = new SaveFileDialog() { Filter = Resource.BACKUPFILESTRING + " | *.irb" };

            PritaraEventManager.GetInstance().HandleEvent(
                (HideAllDialogsEvent payload) =>
                {
                    this.ShowBackup = false;
                });
        }

        /// <summary>
        /// Gets or sets a value indicating whether the options to show back up dialog box
        /// </summary>
        public bool ShowBackup
        {
            get
            {
                return this.showBackup;
            }

            set
            {           
                this.showBackup = value;
                // Setting ShowBackup to true opens the file dialog at once; that method sets the
                // flag back to false when it finishes.
                if (this.showBackup)
                {
                    this.ExecuteBrowserForBackUp();
                }

                this.NotifyPropertyChanged("ShowBackup");
            }
        }

        /// <summary>
        /// Executes the browser to give the file name and location to save the file as. When done backs it up.
        /// </summary>
        internal void ExecuteBrowserForBackUp()
        {
            var fullFilePath = string.Empty;
            var proposedFileLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The last backup's folder is offered only if it can still be modified; otherwise the
            // user's documents folder is offered.
            if (!string.IsNullOrEmpty(this.backupLocation) && FileHelperFunctions.HasPermissionsForFolder(this.backupLocation, FileSystemRights.Modify))
            {
                // backupLocation holds the full file path, so only its folder is used.
                proposedFileLocation = Path.GetDirectoryName(this.backupLocation);
            }

            this.saveFileDialog.FilterIndex = 1;
            this.saveFileDialog.InitialDirectory = proposedFileLocation;
            this.saveFileDialog.FileName = string.Empty;
            this.saveFileDialog.CheckFileExists = false;
            bool? dialogComplete = this.saveFileDialog.ShowDialog();
            // The backup runs only if the user confirmed a file and the backup was not hidden
            // while the dialog was open.
            if (dialogComplete == true && this.ShowBackup)
            {
                PritaraEventManager.GetInstance().FireEvent<GlobalCollectingCounterSettingsDialogEvent>(new GlobalCollectingCounterSettingsDialogEvent { Show = true });
                fullFilePath = this.saveFileDialog.FileName;
                // FileMode.Create overwrites an existing file with the same name.
                using (FileStream backupStream = new FileStream(fullFilePath, FileMode.Create))
                {
                    this.backupModal.BackupFile(this.peopleCounterAlgorithmLayer.GroupModel, backupStream);
                }
                // The chosen file is remembered so the next backup opens in the same folder.
                this.backupLocation = fullFilePath;
                this.Save();
                PritaraEventManager.GetInstance().FireEvent<GlobalCollectingCounterSettingsDialogEvent>(new GlobalCollectingCounterSettingsDialogEvent { Show = false });
                GlobalButtonDialogEvent dialogEvent = new GlobalButtonDialogEvent();
                dialogEvent.Show = true;
                dialogEvent.Title = Resource.BACKUP_TITLE;
                dialogEvent.Message = Resource.BACKUP_DESCRIPTION;
                dialogEvent.LeftButtonVisibility = System.Windows.Visibility.Collapsed;
                dialogEvent.RightButtonText = Resource.BUTTONTEXT_OK;
                dialogEvent.RightButtonIsDefault = true;
                dialogEvent.Show = true;
                dialogEvent.Height = 50;
                dialogEvent.RightButtonCommand = new DelegateCommand(o => { PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(new GlobalButtonDialogEvent { Show = false }); }, o => true);
                PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(dialogEvent);
            }
            
            // Runs whether the backup finished or was cancelled, so the property always ends up
            // false.
            this.ShowBackup = false;
        }

        /// <summary>
        /// Save the location back up file 
        /// </summary>
        private void Save()
        {
            this.config.Settings[this.backupPathLocationConfigString].Value = this.backupLocation;
            this.config.Save();
        }
    }
}
