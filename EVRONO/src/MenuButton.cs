using System.Windows;
using System.Windows.Controls;

namespace EVRONO
{
    /// <summary>
    /// Button with extra properties a template can bind to: a corner radius, an icon marking a
    /// sub-menu, and a tick marking the active choice. Both visibilities default to Collapsed, so
    /// neither the icon nor the tick shows unless set.
    /// </summary>
    public class MenuButton : Button
    {
        /// <summary>
        /// Identifies the CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register
            ("CornerRadius", typeof(CornerRadius), typeof(MenuButton), new PropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty ChildIconVisibilityProperty = DependencyProperty.Register
            ("ChildIconVisibility", typeof(Visibility), typeof(MenuButton), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty TickVisibilityProperty = DependencyProperty.Register
            ("TickVisibility", typeof(Visibility), typeof(MenuButton), new PropertyMetadata(Visibility.Collapsed));
        static MenuButton()
        {
            // Makes WPF apply the theme style keyed by MenuButton rather than the one for Button.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
        }

        public MenuButton()
        {
            DefaultStyleKey = typeof(MenuButton);
        }

        /// <summary>
        /// Gets or sets the radius for the corners of the control's border.
        /// </summary>
        /// <returns>
        /// The degree to which the corners are rounded, expressed as values of the CornerRadius structure.
        /// </returns>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Visibility ChildIconVisibility
        {
            get { return (Visibility)GetValue(ChildIconVisibilityProperty); }
            set { SetValue(ChildIconVisibilityProperty, value); }
        }

        public Visibility TickVisibility
        {
            get { return (Visibility)GetValue(TickVisibilityProperty); }
            set { SetValue(TickVisibilityProperty, value); }
        }
        
        
    }
}
