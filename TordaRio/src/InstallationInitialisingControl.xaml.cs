/*
 * Code-behind for a WPF user control whose content is defined in XAML, with no logic beyond
 * loading it.
 */
namespace TordaRio
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for InstallationInitialisingControl.xaml
    /// </summary>
    public partial class InstallationInitialisingControl : UserControl
    {
        public InstallationInitialisingControl()
        {
            this.InitializeComponent();
        }
    }
}
