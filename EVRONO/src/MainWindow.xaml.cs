using System.ComponentModel;
using System.Windows;
using JaldeRix;
using JaldeRix.Commands;
using VelriBex;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
    /// <summary>
    /// The program's window: the connect screen, then the wizard and the ground plane of the
    /// MainViewModel it holds.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();
            this.viewModel = new MainViewModel();
            this.DataContext = this.viewModel;
        }

        /// <summary>
        /// Stops the comms, lets go of the connection and shows the connect screen again.
        /// </summary>
        internal void Disconnect()
        {
            this.viewModel.StopAllComms();
            this.viewModel.WizardViewModel.Cleanup();
            PritaraEventManager.GetInstance().FireEvent(new HideAllDialogsEvent());
            this.viewModel.MenuViewModel.ShowMenu = false;
            this.viewModel.ShowModalBackground = true;
            this.connectionControl.Disconnect(true);
            this.connectionControl.Display = true;
        }

        /// <summary>
        /// A connection is made: validation of the network behind it starts.
        /// </summary>
        private void ConnectionControl_ConnectionComplete(CommsManagerWrapper cm)
        {
            this.viewModel.StartNetworkValidation(cm.CommsManager);
        }

        /// <summary>
        /// A connection that was not closed by the user, lost while the connect screen is closed,
        /// is a fatal comms error: its screen offers Done, which disconnects.
        /// </summary>
        private void ConnectionControl_DisconnectionComplete(bool userInitiated)
        {
            if (!userInitiated && !this.connectionControl.Display)
            {
                this.viewModel.ShowFatalCommsModal = true;
                PritaraEventManager.GetInstance().FireEvent(new FatalCommsErrorEvent()
                {
                    Show = true,
                    ErrorTitle = Resource.FATAL_COMMS_ERROR_TITLE,
                    ErrorDescription = Resource.FATAL_COMMS_ERROR_DESC,
                    ErrorCode = Resource.FATAL_COMMS_ERROR_CODE,
                    DoneHandler = new DelegateCommand((o) =>
                    {
                        this.viewModel.ShowFatalCommsModal = false;
                        PritaraEventManager.GetInstance().FireEvent(new FatalCommsErrorEvent() { Show = false });
                        PritaraEventManager.GetInstance().FireEvent(new ConnectionDisconnectEvent());
                    }, (o) => { return true; }),
                });
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.viewModel.StopAllComms();
            this.viewModel.WizardViewModel.Cleanup();
        }
    }
}
