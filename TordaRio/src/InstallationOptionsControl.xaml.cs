/*
 * Builds the options control from its XAML and copies each edit made in a text box into the bound
 * view model's InstallLocation.
 */
namespace TordaRio
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for InstallationOptionsControl.xaml
    /// </summary>
    public partial class InstallationOptionsControl : UserControl
    {
        public InstallationOptionsControl()
        {
            this.InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            InstallationViewModel vm = tb.DataContext as InstallationViewModel;
            // The DataContext may be unset or of another type, which leaves vm null; that edit is
            // then dropped and nothing is stored.
            if (vm == null || tb == null)
            {
                return; //no data context just yet
            }
            vm.InstallLocation = tb.Text;
        }
    }
}
