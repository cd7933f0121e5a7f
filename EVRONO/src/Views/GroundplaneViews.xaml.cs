using System.Windows;
using System.Windows.Input;
using JaldeRix;

namespace EVRONO.Views
{
    /// <summary>
    /// Handlers of the ground-plane views; each hands the event to GroundplaneViewModel.
    /// </summary>
    public partial class GroundplaneViews : ResourceDictionary
    {
        public GroundplaneViews()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The settings button of a field of view opens that unit's settings dialog. Removing
        /// first keeps one handler when the control is loaded again.
        /// </summary>
        private void FOVControl_Loaded(object sender, RoutedEventArgs e)
        {
            FOVControl control = (FOVControl)sender;
            GroundplaneViewModel viewModel = control.DataContext as GroundplaneViewModel;
            if (viewModel != null)
            {
                control.SettingsDelegeteEvent -= viewModel.SetupCounterSettingsDialog;
                control.SettingsDelegeteEvent += viewModel.SetupCounterSettingsDialog;
            }
        }

        /// <summary>
        /// A right-click on a count line opens its context menu; the Tag holds the ground plane's
        /// view model.
        /// </summary>
        private void Countline_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((GroundplaneViewModel)((FrameworkElement)sender).Tag).CountLines_MouseRightButtonDown(sender, e);
        }

        /// <summary>
        /// A count line dragged to a new place is written back to the unit.
        /// </summary>
        private void Countline_Initialized(object sender, System.EventArgs e)
        {
            CountlineControl control = (CountlineControl)sender;
            control.CountlineChangedEvent += points => ((GroundplaneViewModel)control.Tag).SaveBackCountlines();
        }
    }
}
