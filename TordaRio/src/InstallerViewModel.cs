/*
 * Top-level view model shared by both installer windows; it exposes the bootstrapper's product
 * name, owns the installation view model, and Refresh re-announces both to bindings.
 */
namespace TordaRio
{
    public class InstallerViewModel : ViewModelBase
    {
        public InstallerViewModel()
        {
            InstallationViewModel = new InstallationViewModel();
        }

        public static string ProductName
        {
            get { return SetupToolBootstrapper.ProductName; }
        }

        public InstallationViewModel InstallationViewModel { get; private set; }

        public void Refresh()
        {
            NotifyPropertyChanged("ProductName");
            InstallationViewModel.Refresh();
        }
    }
}
