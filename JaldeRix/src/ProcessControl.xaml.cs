/*
 * Shows a progress overlay for one long-running task, then one or two choice buttons.
 * ProcessControlButton carries a label, a handler event and a CloseOnClick flag. Callers run
 * StartProcess, then UpdateProgress any number of times, then EndProcess with one or two
 * ProcessControlButtons, whose template buttons route clicks through Clicked. EndProcess() with no
 * arguments just hides the control. The template parts are used without null checks, so each call
 * needs the template applied first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix
{
    public class ProcessControlButton
    {
        public delegate void ProcessControlButtonClicked();
        public string ButtonText { get; set; }

        public event ProcessControlButtonClicked ProcessControlButtonEvent;

        public bool CloseOnClick { get; set; }

        /// <summary>
        /// Raises the event and returns true only if a handler is subscribed; with none it returns
        /// false, and ProcessControl then leaves its visibility unchanged.
        /// </summary>
        public bool Clicked()
        {
            if (this.ProcessControlButtonEvent != null)
            {
                this.ProcessControlButtonEvent();
                return true;
            }
            return false;
        }

        public ProcessControlButton()
        {
            this.CloseOnClick = false;
        }
    }

    public class ProcessControl : Control
    {
        #region Constants

        /// <summary>
        /// These are the names the template parts must carry; a missing part leaves its property
        /// null, and the methods that use it throw.
        /// </summary>
        private const string _ProcessMessageTextBlock = "ProcessMessageTextBlock";
        private const string _ProcessProgressBar = "ProcessProgressBar";
        private const string _ProcessCompleteMessageTextBlock = "ProcessCompleteMessageTextBlock";

        private const string _ButtonsGrid = "ButtonsGrid";
        private const string _SingleButtonStackPanel = "SingleButtonStackPanel";
        private const string _SingleButton = "btnSingle";
        private const string _DoubleButtonsStackPanel = "DoubleButtonsStackPanel";
        private const string _DoubleButton1 = "btnDouble1";
        private const string _DoubleButton2 = "btnDouble2";

        #endregion //Constants

        #region Member Variables
        private TextBlock ProcessMessageTextBlock { get; set; }
        private TextBlock ProcessCompleteMessageTextBlock { get; set; }
        private ProgressBar ProcessProgressBar { get; set; }

        private Grid ButtonsGrid { get; set; }
        private StackPanel SingleButtonStackPanel { get; set; }
        private Button SingleButton { get; set; }
        private StackPanel DoubleButtonsStackPanel { get; set; }
        private Button DoubleButton1 { get; set; }
        private Button DoubleButton2 { get; set; }

        /// <summary>
        /// Holds the buttons passed to the latest EndProcess, which the click handlers read.
        /// </summary>
        private ProcessControlButton Button1 { get; set; }
        private ProcessControlButton Button2 { get; set; }

        #endregion //Member Variables

        public ProcessControl()
        {
            // Load our control's template.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }

        static ProcessControl()
        {
            // Set the style key to use our resource in the generic.xaml resource dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProcessControl), new FrameworkPropertyMetadata(typeof(ProcessControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ProcessMessageTextBlock = (TextBlock)Template.FindName(_ProcessMessageTextBlock, this);
            ProcessCompleteMessageTextBlock = (TextBlock)Template.FindName(_ProcessCompleteMessageTextBlock, this);
            ProcessProgressBar = (ProgressBar)Template.FindName(_ProcessProgressBar, this);

            ButtonsGrid = (Grid)Template.FindName(_ButtonsGrid, this);
            SingleButtonStackPanel = (StackPanel)Template.FindName(_SingleButtonStackPanel, this);
            SingleButton = (Button)Template.FindName(_SingleButton, this);
            DoubleButtonsStackPanel = (StackPanel)Template.FindName(_DoubleButtonsStackPanel, this);
            DoubleButton1 = (Button)Template.FindName(_DoubleButton1, this);
            DoubleButton2 = (Button)Template.FindName(_DoubleButton2, this);

            // The control stays hidden until StartProcess is called.
            this.Visibility = Visibility.Collapsed;
        }
        #region Interface

        public void StartProcess(string message)
        {
            ProcessMessageTextBlock.Text = message;
            ProcessProgressBar.Value = 0;
            ProcessCompleteMessageTextBlock.Text = "";
            // The buttons stay hidden while the task runs.
            ButtonsGrid.Visibility = Visibility.Collapsed;

            this.Visibility = Visibility.Visible;
        }

        public void UpdateProgress(int progress)
        {
            // Adds to the current value rather than setting it, so four calls with 25 reach 100.
            // The progress bar keeps Value within its Minimum and Maximum, so extra steps are
            // clamped.
            ProcessProgressBar.Value += progress;
        }

        public void EndProcess(string message, ProcessControlButton button1, ProcessControlButton button2)
        {
            ProcessCompleteMessageTextBlock.Text = message;
            ProcessProgressBar.Value = 100;
            ProcessMessageTextBlock.Text = "";

            ButtonsGrid.Visibility = Visibility.Visible;

            // A null button2 selects the single-button layout; button1 is dereferenced in both
            // branches and must not be null.
            if (button2 != null)
            {
                SingleButtonStackPanel.Visibility = Visibility.Collapsed;
                DoubleButtonsStackPanel.Visibility = Visibility.Visible;

                DoubleButton1.Content = button1.ButtonText;
                DoubleButton2.Content = button2.ButtonText;

                // Removing first keeps one handler per button even when EndProcess runs again
                // before a click; removing a handler that is not attached does nothing.
                DoubleButton1.Click -= DoubleButton1_Click;
                DoubleButton2.Click -= DoubleButton2_Click;
                DoubleButton1.Click += DoubleButton1_Click;
                DoubleButton2.Click += DoubleButton2_Click;

                Button1 = button1;
                Button2 = button2;

                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
                // Gives the first button logical focus within the control's focus scope.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), DoubleButton1);
            }
            else
            {
                SingleButtonStackPanel.Visibility = Visibility.Visible;
                DoubleButtonsStackPanel.Visibility = Visibility.Collapsed;

                SingleButton.Content = button1.ButtonText;

                SingleButton.Click -= SingleButton_Click;
                SingleButton.Click += SingleButton_Click;

                // Button2 keeps any earlier value; only DoubleButton2_Click reads it, and that
                // button is hidden here.
                Button1 = button1;

                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), SingleButton);
            }
        }

        /// <summary>
        /// Only hides the control; handlers attached by the last EndProcess stay attached until
        /// clicked.
        /// </summary>
        public void EndProcess()
        {
            this.Visibility = Visibility.Collapsed;
        }
        #endregion //Interface

        #region Events
        void SingleButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so further clicks do nothing until the next EndProcess
            // attaches it again.
            SingleButton.Click -= SingleButton_Click;

            // When Clicked returns false no handler was subscribed, and the control stays as it
            // is; otherwise CloseOnClick decides whether it hides.
            if (Button1.Clicked())
            {
                this.Visibility = Button1.CloseOnClick ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void DoubleButton1_Click(object sender, RoutedEventArgs e)
        {
            DoubleButton1.Click -= DoubleButton1_Click;

            if (Button1.Clicked())
            {
                this.Visibility = Button1.CloseOnClick ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void DoubleButton2_Click(object sender, RoutedEventArgs e)
        {
            // Detaching only this button's handler leaves the other button live, so each choice
            // can still fire once.
            DoubleButton2.Click -= DoubleButton2_Click;

            if (Button2.Clicked())
            {
                this.Visibility = Button2.CloseOnClick ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion //Events
    }
}
