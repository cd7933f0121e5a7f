namespace EVRONO
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Override of the control
    /// </summary>
    public class UnitLightsControl : Control
    {
        /// <summary>
        /// Initializes static members of the <see cref="UnitLightsControl"/> class.
        /// </summary>
        static UnitLightsControl()
        {
            // Default is Collapsed, so the lights stay off until a caller sets Visible.
            LightsOnProperty =
                DependencyProperty.Register("LightsOn", typeof(Visibility), typeof(UnitLightsControl),
                new PropertyMetadata(Visibility.Collapsed, LightsOnChanged));
            // Points the default style lookup at this type, so the control takes its template from
            // the theme style keyed to UnitLightsControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UnitLightsControl), new FrameworkPropertyMetadata(typeof(UnitLightsControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitLightsControl"/> class.
        /// </summary>
        public UnitLightsControl()
        {
            DefaultStyleKey = typeof(UnitLightsControl);
        }

        /// <summary>
        /// LightsOns the property.
        /// </summary>
        public static readonly DependencyProperty LightsOnProperty;

        /// <summary>
        /// Gets or sets the visibility of the working lights.
        /// </summary>
        /// <value>The visibility of the working lights.</value>
        public Visibility LightsOn
        {
            get
            {
                return (Visibility)GetValue(LightsOnProperty);
            }

            set
            {
                SetValue(LightsOnProperty, value);
            }
        }

        /// <summary>
        /// Lightses the on changed.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The args.</param>
        public static void LightsOnChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Visibility vis = (Visibility)args.NewValue;
            UnitLightsControl control = obj as UnitLightsControl;
            // Before OnApplyTemplate runs the template part is unknown, so any change made then
            // moves the control to no state; a value set early takes effect when the template is
            // applied.
            if (control.animationParent != null)
            {
                switch (vis)
                {
                    case Visibility.Collapsed:
                        // Hidden goes through the template part's own states and uses transitions,
                        // so the animation can wind down; Visible switches the control itself at
                        // once.
                        VisualStateManager.GoToElementState(control.animationParent, "Stop", true);
                        break;
                    case Visibility.Visible:
                        VisualStateManager.GoToState(control, "WorkingState", false);
                        break;
                    // Hidden leaves the animation in whatever state it was in.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Lightses the on coerce.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="valueIn">The value in.</param>
        /// <returns></returns>
        public static object LightsOnCoerce(DependencyObject obj, object valueIn)
        {
            // This is not wired into the property metadata registered above, so WPF never calls
            // it; OnApplyTemplate calls it to apply the current value. Any value returns unchanged
            // whatever the state switch did.
            Visibility vis = (Visibility)valueIn;
            UnitLightsControl control = obj as UnitLightsControl;

            if (control.animationParent != null)
            {
                switch (vis)
                {
                    case Visibility.Collapsed:
                        VisualStateManager.GoToElementState(control.animationParent, "Stop", true);
                        break;
                    case Visibility.Visible:
                        VisualStateManager.GoToState(control, "WorkingState", false);
                        break;
                    default:
                        break;
                }
            }

            return valueIn;
        }


        /// <summary>
        /// The animation parent
        /// </summary>
        private StackPanel animationParent;


        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding 
        /// layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is 
        /// called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must hold a StackPanel named WorkingAnimation; a part of another type
            // makes this cast throw, and a missing part leaves the field null so state changes are
            // skipped.
            this.animationParent = (StackPanel)Template.FindName("WorkingAnimation", this);
            LightsOnCoerce(this, this.LightsOn);
        }
    }
}
