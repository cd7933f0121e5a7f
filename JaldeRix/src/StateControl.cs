/*
 * Shows a validation state as a glyph in a set color, plus a tooltip that appears only when it has
 * text. Two dependency properties drive it. Their change callbacks act only once OnApplyTemplate
 * has found the template parts. OnApplyTemplate then applies the current values, so anything set
 * earlier is not lost.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeRix
{
    public class StateControl : Control
    {
        #region static

        /// <summary>
        /// The int value is cast to ValidationState when displayed.
        /// </summary>
        public static readonly DependencyProperty StateProperty;
        public static readonly DependencyProperty ToolTipTextProperty;

        static StateControl()
        {
            // Register the State property as a dependency property
            StateProperty = DependencyProperty.Register("State",
                                                                typeof(int),
                                                                typeof(StateControl),
                                                                new PropertyMetadata(default(int), StateChanged));

            ToolTipTextProperty = DependencyProperty.Register("ToolTipText",
                                                   typeof(string),
                                                   typeof(StateControl),
                                                   new PropertyMetadata(string.Empty, ToolTipChanged));
            // WPF looks up a default style keyed by this type. That style's template must supply a
            // TextBlock named StateIndicator and a ToolTip named StateToolTip.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StateControl), new FrameworkPropertyMetadata(typeof(StateControl)));
        }
        #endregion

        public StateControl()
        {
            DefaultStyleKey = typeof(StateControl);
        }

        #region Instance

        #region Fields

        private TextBlock stateIndicator;
        private ToolTip stateToolTip;

        #endregion

        #region Properties

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.controls.control.onapplytemplate%28v=vs.95%29.aspx"/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If a part has another type, the cast throws. If a name is missing, the field stays
            // null, and HandleState or HandleToolTip then fails when it uses it.
            stateIndicator = (TextBlock) Template.FindName("StateIndicator", this);
            stateToolTip = (ToolTip) Template.FindName("StateToolTip", this);

            // The change callbacks skip values set before the parts existed, so the current values
            // are applied here.
            this.HandleState(State);
            this.HandleToolTip(ToolTipText);
        }

       
        #endregion

        #region Utilities

        internal void HandleState(int state)
        {
            // A value matching none of the three cases leaves the glyph and color as they were.
            switch ((ValidationState) state)
            {
                case ValidationState.VALID:
                    stateIndicator.Text = "\uF00C";
                    // Valid uses opaque grey, invalid red and warning orange, each in a new brush
                    // per call.
                    stateIndicator.Foreground = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
                    break;
                case ValidationState.INVALID:
                    stateIndicator.Text = "\uF06A";
                    stateIndicator.Foreground = new SolidColorBrush(Color.FromArgb(255, 206, 28, 55));
                    break;
                case ValidationState.WARNING:
                    stateIndicator.Text = "\uF071";
                    stateIndicator.Foreground = new SolidColorBrush(Color.FromArgb(255, 243, 159, 27));
                    break;
            }
        }
        internal void HandleToolTip(string text)
        {
            // A null or empty text collapses the tooltip, and any other text shows it.
            if (string.IsNullOrEmpty(text))
            {
                stateToolTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                stateToolTip.Visibility = Visibility.Visible;
            }
        }


        private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StateControl;
            // The callback runs on every change, even before templating, when stateIndicator is
            // still null and the update must wait for OnApplyTemplate.
            if (control != null && control.stateIndicator != null)
            {
                control.HandleState((int)e.NewValue);
            }
        }
        private static void ToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StateControl;
            // Skips the update until the template has supplied the tooltip part.
            if (control != null && control.stateToolTip != null)
            {
                control.HandleToolTip((string)e.NewValue);
            }
        }
        
        #endregion
    }
}
