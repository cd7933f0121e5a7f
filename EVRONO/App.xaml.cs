using System.Windows;
using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// The program: opens the main window (StartupUri) with the resources of App.xaml.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The menu's Exit and the wizard (after saving a diagnostic log) ask to disconnect:
            // the comms stop and the connect screen comes back.
            PritaraEventManager.GetInstance().HandleEvent<ConnectionDisconnectEvent>((payload) =>
            {
                ((MainWindow)this.MainWindow).Disconnect();
            });
        }
    }
}
