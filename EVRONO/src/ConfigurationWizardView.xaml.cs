using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.Ports;
using System.Windows.Markup;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;


namespace EVRONO
{
    public partial class ConfigurationWizardView : UserControl
    {

        public ConfigurationWizardView()
        {
            // Creates the CounterList field used by the focus handler.
            InitializeComponent();
        }


        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {

            // The counter list does not select the row when one of its text boxes is edited, so
            // set the selected item to make it the current item when editing.
            // Then set the focus to the textbox of the counter
            var control = sender as TextBox;
            // Inside the item template, the text box's DataContext is its counter from Counters,
            // so the ListBox can select it.
            CounterList.SelectedItem = control.DataContext;
            control.Focus();

        }


        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The direct cast throws if DataContext is not a ConfigurationWizardViewModel. This
            // handler runs on every keystroke in any of the three fields, so the save state
            // follows each edit.
            ConfigurationWizardViewModel vm = (ConfigurationWizardViewModel)this.DataContext;
            
            // If there is an error, we need to disable the save button, and if there are no errors we need to
            // enable it so that we can save the configuration.
            vm.CheckIfAnyErrorsUpdateStatusButton();
        }

    }
}
