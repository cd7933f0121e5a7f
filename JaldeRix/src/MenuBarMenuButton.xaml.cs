/*
 * Wraps one button in a control that forwards its click, mouse-enter and mouse-leave as
 * parameterless events. Show and hide work by animating the button's Opacity over 200
 * milliseconds. Hit testing is switched along with the fade, so a hidden button ignores the mouse.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;


namespace JaldeRix
{
    public partial class MenuBarMenuButton : UserControl
    {
        public delegate void MenuBarButtonClicked();
        public delegate void MenuBarMouseLeave();
        public delegate void MenuBarMouseEnter();

        /// <summary>
        /// Events raised when the MenuBarMenuButton is clicked, when the user's mouse leaves the
        /// button region and when the user's mouse enters the button region.
        /// </summary>
        public event MenuBarButtonClicked MenuBarButtonClickedEvent;
        public event MenuBarMouseLeave MenuBarMouseLeaveEvent;
        public event MenuBarMouseEnter MenuBarMouseEnterEvent;

        public MenuBarMenuButton(string content, bool canClick)
        {
            InitializeComponent();
            // Keeps the button from taking keyboard focus.
            btn.Focusable = false;
            btn.Content = content;

            // canClick maps to IsEnabled, so a non-clickable entry is shown disabled rather than
            // left out.
            btn.IsEnabled = canClick;

            btn.Click += (object o, RoutedEventArgs e) =>
            {
                // The null check means a click with no subscribers does nothing.
                if (MenuBarButtonClickedEvent != null)
                {
                    MenuBarButtonClickedEvent();
                }
            };

            btn.MouseEnter += (object o, MouseEventArgs e) =>
            {
                if (MenuBarMouseEnterEvent != null) { MenuBarMouseEnterEvent(); }
            };

            btn.MouseLeave += (object o, MouseEventArgs e) =>
            {
                if (MenuBarMouseLeaveEvent != null)
                {
                    MenuBarMouseLeaveEvent();
                }
            };
        }

        /// <summary>
        /// Makes a hidden button visible
        /// </summary>
        public void MakeVisible()
        {
            // Hit testing comes back before the fade starts, so the button responds while it is
            // still fading in.
            this.btn.IsHitTestVisible = true;
            Storyboard fadeInStoryboard = new Storyboard(); // Fade in button background over 0.2 seconds
            DoubleAnimation animation = new DoubleAnimation();
            // Starting from the current Opacity lets an interrupted fade carry on from where it
            // stopped instead of jumping.
            animation.From = btn.Opacity;
            animation.To = 1.0f;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(animation, this.btn.Name);
            Storyboard.SetTarget(animation, this.btn);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));
            fadeInStoryboard.Children.Add(animation);
            fadeInStoryboard.Begin();
        }

        /// <summary>
        /// Hides the button from view
        /// </summary>
        public void Hide()
        {
            Storyboard fadeOutStoryboard = new Storyboard(); // Fade out the button background
            DoubleAnimation animation = new DoubleAnimation();

            animation.From = btn.Opacity;
            animation.To = 0.0f;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(animation, this.btn.Name);
            Storyboard.SetTarget(animation, this.btn);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));
            fadeOutStoryboard.Children.Add(animation);
            fadeOutStoryboard.Begin();

            // This is set right after the fade starts, not when it ends, so the button stops
            // taking input while it fades out.
            this.btn.IsHitTestVisible = false;

            // Switches the button to its "Normal" visual state without transition animations.
            VisualStateManager.GoToState(btn, "Normal", false);
        }
    }
}
