using System.Windows;
using System.Windows.Controls;

namespace EVRONO.Views
{
    /// <summary>
    /// Handlers of the menu and settings views; each hands the event to its view model.
    /// </summary>
    public partial class SettingsViews : ResourceDictionary
    {
        public SettingsViews()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The discrimination sensitivity is written to the unit when the slider is let go (mouse
        /// or keys), and only if it moved.
        /// </summary>
        private void SensitivitySlider_Released(object sender, RoutedEventArgs e)
        {
            Slider slider = (Slider)sender;
            TuningSettingsViewModel viewModel = slider.DataContext as TuningSettingsViewModel;
            if (viewModel != null && (ushort)slider.Value != viewModel.DiscriminationSensitivity)
            {
                viewModel.UpdateDiscriminationSensitivity((ushort)slider.Value);
            }
        }
    }
}
