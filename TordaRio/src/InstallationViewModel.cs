/*
 * A WPF view model for a WiX Burn bootstrapper UI. It turns the engine's detect, plan and apply
 * callbacks into a single InstallationState, a title, a message and a progress value for the view,
 * and it exposes commands that move the user through the setup options and licence pages and start
 * the engine. The run goes in a fixed order: detect events record whether the product is installed
 * or a downgrade exists, and DetectComplete picks the state; Plan records the action and window
 * handle; PlanComplete calls Apply; ApplyComplete ends in Applied or Failed. The Canceled flag is
 * shared between UI commands and engine callbacks under lock(this), and each engine callback that
 * can stop the run returns Cancel while the flag is set.
 */
namespace TordaRio {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using JaldeRix.Commands; 
    using System.Collections.Generic;
    

    public class InstallationViewModel : ViewModelBase
    {
        /// <summary>
        /// Counts ResolveSource calls per package or container id, so downloads are tried at most
        /// three times. ApplyBegin clears it.
        /// </summary>
        private Dictionary<string, int> downloadRetries = new Dictionary<string, int>();

        /// <summary>
        /// Drives Title, the page the view shows, and the CanExecute of the install and repair
        /// commands.
        /// </summary>
        private InstallationState state;

        private bool downgrade;

        private bool installed;

        private bool canceled;

        /// <summary>
        /// Set by Plan and cleared by DetectBegin. In the Failed state, Title uses it to tell a
        /// failed action apart from a failure before anything was planned.
        /// </summary>
        private bool planAttempted;
        
        private bool licenceAccepted;

        /// <summary>
        /// Chosen in Plan. In the Applying, Applied and Failed states it picks the action-specific
        /// title.
        /// </summary>
        private LaunchAction plannedAction;

        /// <summary>
        /// Captured in Plan and passed to Engine.Apply in PlanComplete, so MSI dialogs are parented
        /// to the installer window. It is IntPtr.Zero when there is no view.
        /// </summary>
        private IntPtr hwnd;

        private string message;

        private string installLocation;

        private string completionMessage;

        private int progress;

        private int executeProgress;

        public InstallationViewModel()
        {
            // Install is offered only after detection finds the product absent.
            this.InstallProduct = new DelegateCommand( 
                o => this.Plan(LaunchAction.Install),
                o => this.state == InstallationState.DetectedAbsent);
                
            // Uninstall follows the installed field, which DetectPackageComplete writes directly.
            this.UninstallProduct = new DelegateCommand(
                o => this.Plan(LaunchAction.Uninstall),
                o => this.installed);

            this.RepairProduct = new DelegateCommand(
                o => this.Plan(LaunchAction.Repair),
                o => this.state == InstallationState.DetectedPresent);
                
            this.BrowseInstallLocation = new DelegateCommand(
                BrowseInstallLocationAction,
                o => true);
                
            // A blank location disables OK. The InstallLocation setter re-queries this whenever
            // the path changes.
            this.SetupOptionsOk = new DelegateCommand(
                SetupOptionsOKAction,
                o => !String.IsNullOrEmpty(this.installLocation)); 
                
            // Returns to the licence page without writing the edited location into the engine.
            this.SetupOptionsCancel = new DelegateCommand(
                o => this.State = InstallationState.LicenceAgreement,
                o => true); 
                
            this.LicenceAgreementOptions = new DelegateCommand(
                LicenceAgreementOptionsAction,
                o => true); 
                
            // The branded OK needs the licence checkbox, while the unbranded OK below is always
            // enabled. Both plan an install through StartInstallation.
            this.LicenceAgreementOk = new DelegateCommand(
                o => this.StartInstallation(),
                o => this.licenceAccepted);

            this.LicenceAgreementUnbrandedOk = new DelegateCommand(
                o => this.StartInstallation(),
                o => true);

            // Cancel and Quit ask for confirmation before closing, but CompleteClose closes at
            // once.
            this.LicenceAgreementCancel = new DelegateCommand(
                o => CloseInstaller(true),
                o => true);
                
            this.CompleteClose = new DelegateCommand(
                o => CloseInstaller(false),
                o => true);

            this.CancelInstall = new DelegateCommand(
                this.CancelInstallAction,
                o => true);
                
            this.QuitInstall = new DelegateCommand(
                o => CloseInstaller(true),
                o => true);

            // Handlers are attached to the shared bootstrapper for the lifetime of that object.
            // Handlers that touch the view go through its Dispatcher, and those that read Canceled
            // take lock(this), because engine callbacks can arrive while the user is answering a
            // dialog.
            SetupToolBootstrapper.Model.Bootstrapper.DetectBegin += this.Bootstrapper_DetectBegin;
            SetupToolBootstrapper.Model.Bootstrapper.DetectRelatedBundle += this.Bootstrapper_DetectRelatedBundle;
            SetupToolBootstrapper.Model.Bootstrapper.DetectPackageComplete += this.Bootstrapper_DetectPackageComplete;
            SetupToolBootstrapper.Model.Bootstrapper.DetectComplete += this.Bootstrapper_DetectComplete;
            SetupToolBootstrapper.Model.Bootstrapper.PlanPackageBegin += this.Bootstrapper_PlanPackageBegin;
            SetupToolBootstrapper.Model.Bootstrapper.PlanComplete += this.Bootstrapper_PlanComplete;
            SetupToolBootstrapper.Model.Bootstrapper.CacheAcquireProgress += this.Bootstrapper_CacheAcquireProgress;
            SetupToolBootstrapper.Model.Bootstrapper.ApplyBegin += this.Bootstrapper_ApplyBegin;
            SetupToolBootstrapper.Model.Bootstrapper.ExecuteProgress += this.Bootstrapper_ExecuteProgress;
            SetupToolBootstrapper.Model.Bootstrapper.Progress += this.Bootstrapper_Progress;
            SetupToolBootstrapper.Model.Bootstrapper.ExecuteMsiMessage += this.Bootstrapper_ExecuteMsiMessage;
            SetupToolBootstrapper.Model.Bootstrapper.Error += this.Bootstrapper_Error;
            SetupToolBootstrapper.Model.Bootstrapper.ResolveSource += this.Bootstrapper_ResolveSource;
            SetupToolBootstrapper.Model.Bootstrapper.ApplyComplete += this.Bootstrapper_ApplyComplete;
            SetupToolBootstrapper.Model.Bootstrapper.ExecutePackageBegin += this.Bootstrapper_ExecutePackageBegin;
            SetupToolBootstrapper.Model.Bootstrapper.RestartRequired += this.Bootstrapper_RestartRequired;
            SetupToolBootstrapper.Model.Bootstrapper.DetectRelatedMsiPackage += this.Bootstrapper_DetectRelatedMsiPackage;
        }

        public ICommand InstallProduct { get; set; }

        public ICommand UninstallProduct { get; set; }

        public ICommand RepairProduct { get; set; }

        public ICommand BrowseInstallLocation { get; set; }

        public ICommand SetupOptionsOk { get; set; }

        public ICommand SetupOptionsCancel { get; set; }

        public ICommand LicenceAgreementOptions { get; set; }

        public ICommand LicenceAgreementOk { get; set; }

        public ICommand LicenceAgreementUnbrandedOk { get; set; }

        public ICommand LicenceAgreementCancel { get; set; }

        public ICommand CompleteClose { get; set; }

        public ICommand CancelInstall { get; set; }

        public ICommand QuitInstall { get; set; }

        public bool Downgrade
        {
            get
            {
                return this.downgrade;
            }

            set
            {
                // As in every setter here, the change notification is raised only when the value
                // actually differs.
                if (this.downgrade != value)
                {
                    this.downgrade = value;
                    this.NotifyPropertyChanged("Downgrade");
                }
            }
        }

        public bool Installed
        {
            get
            {
                return this.installed;
            }

            set
            {
                if (this.installed != value)
                {
                    this.installed = value;
                    this.NotifyPropertyChanged("Installed");
                }
            }
        }

        public bool Canceled
        {
            get
            {
                return this.canceled;
            }

            set
            {
                if (this.canceled != value)
                {
                    this.canceled = value;
                    this.NotifyPropertyChanged("Canceled");
                }
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    this.NotifyPropertyChanged("Message");
                }
            }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    this.NotifyPropertyChanged("Progress");
                }
            }
        }

        public int ExecuteProgress
        {
            get
            {
                return this.executeProgress;
            }

            set
            {
                if (this.executeProgress != value)
                {
                    this.executeProgress = value;
                    this.NotifyPropertyChanged("ExecuteProgress");
                }
            }
        }

        public InstallationState State
        {
            get
            {
                return this.state;
            }

            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// This is computed and has no setter, so CancelInstallAction raises its change
        /// notification explicitly.
        /// </summary>
        public bool ShowCancelInstallationButton
        {
            get { return !this.Canceled; }
        }
        
        /// <summary>
        /// Derived from state, Canceled, planAttempted and plannedAction. For example, Failed with
        /// Canceled false, planAttempted true and plannedAction Repair gives TITLE_REPAIR_FAILED,
        /// while a failed detection, where planAttempted is false, gives TITLE_UNEXPECTED_FAILURE.
        /// </summary>
        public string Title
        {
            get
            {
                switch (this.state)
                {
                case InstallationState.Initializing:
                    return Resource.TITLE_INITIALISING + "...";
                case InstallationState.DetectedPresent:
                    return Resource.TITLE_INSTALLED;
                case InstallationState.DetectedNewer:
                    return Resource.TITLE_NEW_VERSION_DETECTED;
                case InstallationState.DetectedAbsent:
                    return Resource.TITLE_NOTINSTALLED;
                case InstallationState.Applying:
                    // A requested cancel takes precedence over the planned action while the engine
                    // is still applying.
                    if (this.Canceled)
                    {
                        return Resource.TITLE_CANCELING + "...";
                    }

                    switch (this.plannedAction)
                    {
                    case LaunchAction.Install:
                        return Resource.TITLE_INSTALLING + "...";
                    case LaunchAction.Repair:
                        return Resource.TITLE_REPAIRING + "...";
                    case LaunchAction.Uninstall:
                        return Resource.TITLE_UNINSTALLING + "...";
                    default:
                        return Resource.TITLE_UNEXPECTED_STATE;
                    }
                
                case InstallationState.Applied:
                    switch (this.plannedAction)
                    {
                    case LaunchAction.Install:
                        return Resource.TITLE_INSTALL_SUCCESS;
                    case LaunchAction.Repair:
                        return Resource.TITLE_REPAIR_SUCCESS;
                    case LaunchAction.Uninstall:
                        return Resource.TITLE_UNINSTALL_SUCCESS;
                    default:
                        return Resource.TITLE_UNEXPECTED_STATE;
                    }

                case InstallationState.Failed:
                    // As with Applying, a cancel outranks the action-specific failure title,
                    // because a cancelled run also ends in Failed.
                    if (this.Canceled)
                    {
                        return Resource.TITLE_INSTALLATION_CANCELED;
                    }
                    else if (this.planAttempted)
                    {
                        switch (this.plannedAction)
                        {
                        case LaunchAction.Install:
                            return Resource.TITLE_INSTALL_FAILED;
                        case LaunchAction.Repair:
                            return Resource.TITLE_REPAIR_FAILED;
                        case LaunchAction.Uninstall:
                            return Resource.TITLE_UNINSTALL_FAILED;
                        default:
                            return Resource.TITLE_UNEXPECTED_STATE;
                        }
                    }
                    else
                    {
                        return Resource.TITLE_UNEXPECTED_FAILURE;
                    }    
                
                default:

                    // Reached by states with no case of their own, such as LicenceAgreement and
                    // SetupOptions.
                    return "Unknown view model state";
                }
            }
        }

        public string InstallLocation
        {
            get
            {
                return this.installLocation;
            }

            set
            {
                if (this.installLocation != value)
                {
                    this.installLocation = value;
                    this.NotifyPropertyChanged("InstallLocation");
                    // DelegateCommand.CanExecute raises CanExecuteChanged when the result changes.
                    this.SetupOptionsOk.CanExecute(null);
                }
            }
        }

        public string CompletionMessage
        {
            get
            {
                return this.completionMessage;
            }

            set
            {
                if (this.completionMessage != value)
                {
                    this.completionMessage = value;
                    this.NotifyPropertyChanged("CompletionMessage");
                }
            }
        }

        public bool LicenceAccepted
        {
            get
            {
                return this.licenceAccepted;
            }
            set
            {
                if (this.licenceAccepted != value)
                {
                    this.licenceAccepted = value;
                    this.NotifyPropertyChanged("LicenceAccepted");
                    // As with InstallLocation, this raises CanExecuteChanged when the result changes.
                    this.LicenceAgreementOk.CanExecute(null);
                }
            }
        }

        /// <summary>
        /// Clears the cancel request through the property, so bindings update, and reruns
        /// detection. DetectBegin then resets the state to Initializing and clears planAttempted.
        /// </summary>
        public void Refresh()
        {
            this.Canceled = false;
            SetupToolBootstrapper.Model.Engine.Detect();
        }

        /// <summary>
        /// With showWarning set, answering No leaves the window open. Without it, the view closes
        /// immediately.
        /// </summary>
        internal static void CloseInstaller(bool showWarning)
        {
            if (showWarning)
            {
                if (MessageBoxResult.No == MessageBox.Show(SetupToolBootstrapper.View, Resource.ARE_SURE_CANCEL, String.Format(Resource.ERROR_DIALOG_TITLE, SetupToolBootstrapper.ProductName), MessageBoxButton.YesNo, MessageBoxImage.Warning))
                    return;
            }
            SetupToolBootstrapper.View.Close();
        }

        /// <summary>
        /// Stores the chosen path in the engine's InstallFolder string variable, so the engine
        /// holds it before the licence page leads on to planning.
        /// </summary>
        internal void SetupOptionsOKAction(object o)
        {
            SetupToolBootstrapper.Model.Engine.StringVariables["InstallFolder"] = this.InstallLocation;
            this.State = InstallationState.LicenceAgreement;
        }

        /// <summary>
        /// The variable may hold unexpanded references, so FormatString resolves it before it is
        /// shown in the options page.
        /// </summary>
        internal void LicenceAgreementOptionsAction(object o)
        {
            String installationFolder = SetupToolBootstrapper.Model.Engine.StringVariables["InstallFolder"];
            this.InstallLocation = SetupToolBootstrapper.Model.Engine.FormatString(installationFolder);
            this.State = InstallationState.SetupOptions;
        }

        /// <summary>
        /// The state changes to Applying before planning starts, so the progress page appears at
        /// once. PlanComplete later either keeps Applying or switches to Failed.
        /// </summary>
        internal void StartInstallation()
        {
            this.State = InstallationState.Applying;
            this.Plan(LaunchAction.Install);
        }

        /// <summary>
        /// The question is shown while the lock is held, so engine callbacks that take the same
        /// lock wait until the user answers. Answering No sets Canceled back to false.
        /// </summary>
        internal void CancelInstallAction(object o)
        {
            lock (this)
            {
                this.Canceled = MessageBoxResult.Yes == MessageBox.Show(SetupToolBootstrapper.View, Resource.ARE_SURE_CANCEL, String.Format(Resource.ERROR_DIALOG_TITLE, SetupToolBootstrapper.ProductName), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                this.NotifyPropertyChanged("Title");
                this.NotifyPropertyChanged("ShowCancelInstallationButton");
            }
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog. Any result other than OK leaves InstallLocation
        /// unchanged.
        /// </summary>
        internal void BrowseInstallLocationAction(object o)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (System.Windows.Forms.DialogResult.OK == folderBrowserDialog.ShowDialog())
                {
                    this.InstallLocation = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// A related MSI downgrade answers Close to the engine and moves straight to DetectedNewer.
        /// DetectComplete keeps that state because Downgrade is now true.
        /// </summary>
        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            if (e.Operation == RelatedOperation.Downgrade)
            {
                e.Result = Result.Close;
                this.Downgrade = true;
                this.State = InstallationState.DetectedNewer;
            }
        }

        /// <summary>
        /// Engine.Plan only starts planning, and the outcome arrives in PlanComplete. The canceled
        /// field is cleared directly, so no Canceled change notification is raised here.
        /// </summary>
        private void Plan(LaunchAction action)
        {
            this.planAttempted = true;
            this.plannedAction = action;
            
            // Acquire the window handle of Windows Installer UI so we can 
            // make all MSI dialogs modal to it
            this.hwnd = SetupToolBootstrapper.View == null ? IntPtr.Zero : new WindowInteropHelper(SetupToolBootstrapper.View).Handle;

            this.canceled = false;
            SetupToolBootstrapper.Model.Engine.Plan(this.plannedAction);
        }

        /// <summary>
        /// Names the package being processed. Returning Cancel here stops the engine before the
        /// package runs.
        /// </summary>
        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            lock (this)
            {
                this.Message = Resource.PROCESSING + ": " + e.PackageId;
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// Status is an HRESULT, so any negative value means failure. For example, 0 gives Applied,
        /// and a cancelled run gives a negative status and therefore Failed.
        /// </summary>
        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.State = (e.Status >= 0) ? InstallationState.Applied : InstallationState.Failed;
        }

        /// <summary>
        /// TryGetValue leaves retries at 0 for a new id. The first call stores 1 and returns
        /// Download if a download source exists. The fourth call sees 3 and returns Ok, as it does
        /// whenever there is no download source.
        /// </summary>
        private void Bootstrapper_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            int retries = 0;
            downloadRetries.TryGetValue(e.PackageOrContainerId, out retries);
            downloadRetries[e.PackageOrContainerId] = retries + 1;
            e.Result = ((retries < 3) && !String.IsNullOrEmpty(e.DownloadSource)) ? Result.Download : Result.Ok;
        }

        /// <summary>
        /// After a cancel, errors are neither shown nor stored in Message. Otherwise the dialog
        /// runs on the UI thread through Dispatcher.Invoke, which blocks this callback and keeps
        /// the lock held until the dialog is dismissed.
        /// </summary>
        private void Bootstrapper_Error(object sender, ErrorEventArgs e)
        {
            lock (this)
            {
                if (!this.Canceled)
                {
                    this.Message = e.ErrorMessage;
                    SetupToolBootstrapper.View.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(SetupToolBootstrapper.View, e.ErrorMessage, String.Format(Resource.ERROR_DIALOG_TITLE, SetupToolBootstrapper.ProductName), MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }

                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// MSI messages are not displayed; this handler only passes on a pending cancel.
        /// </summary>
        private void Bootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// Writes OverallPercentage into Progress and passes on a pending cancel.
        /// </summary>
        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                this.Progress = e.OverallPercentage;
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// The execute phase also writes into Progress, so the view shows one combined percentage.
        /// </summary>
        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                this.Progress = e.OverallPercentage;
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// Each apply starts with a fresh download budget of three attempts per package or
        /// container.
        /// </summary>
        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            this.downloadRetries.Clear();
        }

        private void Bootstrapper_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
        }

        /// <summary>
        /// On success the engine applies using the window handle captured in Plan. On failure,
        /// planAttempted is already true, so Title shows the action-specific failure.
        /// </summary>
        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                this.State = InstallationState.Applying;
                SetupToolBootstrapper.Model.Engine.Apply(this.hwnd);
            }
            else
            {
                this.State = InstallationState.Failed;
            }
        }

        private void Bootstrapper_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            
        }

        /// <summary>
        /// When the command line asks for uninstall, the detection status is ignored. Plan is run
        /// on the UI thread because it reads the view's window handle. Otherwise Downgrade outranks
        /// Installed, and Installed outranks absent.
        /// </summary>
        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // If the command-line was for uninstall then automatically plan that action.
            
            if (SetupToolBootstrapper.Model.Command.Action == LaunchAction.Uninstall)
            {
                SetupToolBootstrapper.View.Dispatcher.Invoke((Action)(() => { this.Plan(LaunchAction.Uninstall); }));

            }
            else if (e.Status >= 0)
            {
                if (this.Downgrade)
                {
                    this.State = InstallationState.DetectedNewer;
                }
                else if (this.Installed)
                {
                    this.State = InstallationState.DetectedPresent;
                }
                else
                {
                    this.State = InstallationState.DetectedAbsent;
                }
            }
            else
            {
                this.State = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Only the package with the id Setup decides whether the product counts as installed. The
        /// field is written without notification, and DetectComplete reads it afterwards.
        /// </summary>
        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId.Equals("Setup", StringComparison.Ordinal))
            {
                this.installed = e.State == PackageState.Present;
            }
        }

        /// <summary>
        /// Unlike the MSI handler, this only records the downgrade and leaves the state choice to
        /// DetectComplete.
        /// </summary>
        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            if (e.Operation == RelatedOperation.Downgrade)
            {
                this.Downgrade = true;
            }
        }

        /// <summary>
        /// Runs at the start of every detection, including one started by Refresh, so a previous
        /// plan no longer affects the failure title.
        /// </summary>
        private void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            this.State = InstallationState.Initializing;
            this.planAttempted = false;
        }

        private void Bootstrapper_RestartRequired(object sender, RestartRequiredEventArgs e)
        {
            // not required for this setup
        }
    }
}
