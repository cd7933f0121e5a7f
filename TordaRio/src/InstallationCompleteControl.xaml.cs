namespace TordaRio
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InstallationCompleteControl.xaml: the last screen, shown for both
    /// Applied and Failed; the view model's Title tells which outcome it was.
    /// </summary>
    public partial class InstallationCompleteControl : UserControl
    {
        /// <summary>
        /// Builds the visual tree from the XAML. The converter creates this once and reuses it.
        /// </summary>
        public InstallationCompleteControl()
        {
            this.InitializeComponent();
        }
    }
}
