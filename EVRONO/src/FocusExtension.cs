using System.Windows;
using System.Windows.Controls;

namespace EVRONO
{
    /// <summary>
    /// Extension class to add Focus, bordering on Focus Hack, logic to a Control
    /// </summary>
    internal static class FocusExtension
    {
        /// <summary>
        /// Set an arbitrary control to have the focus.  Supports XAML control that may not yet be initialized by having the control set
        /// a global delegate which is then used by the static FocusWrapper control to set the focus when the focus changes.
        /// To be used with EVRONO Switch UI control and keyboard focus when the test state changes.
        /// </summary>
        /// <param name="control">Control to focus</param>
        internal static void SetFocus(this Control control)
        {
            // A collapsed control cannot take focus, so the request is dropped.
            if (control.Visibility == Visibility.Collapsed)
                return;

            // A control that is not yet loaded waits for its Loaded event. Each call adds another
            // handler, and none is removed.
            if (control.IsLoaded)
                FocusWrapper.SetFocusDelegate(control);
            else control.Loaded += (sender, routedeventArgs) => { FocusWrapper.SetFocusDelegate(control); };
        }
    }

    /// <summary>
    /// Allows the test results grid container to declaratively be given the focus.
    /// To be used with EVRONO Switch UI control and keyboard focus when the test state changes.
    /// </summary>
    public class FocusWrapper : ContentControl
    {
        /// <summary>
        /// Backing dependency property for hosting the control to be focused or not focused
        /// </summary>
        public static readonly DependencyProperty FocusProperty =
            DependencyProperty.RegisterAttached("Focus",
                typeof(bool),
                typeof(FocusWrapper),
                new PropertyMetadata(false, FocusChanged));

        /// <summary>
        /// Constructor for FocusWrapper
        /// </summary>
        public FocusWrapper()
        {
        }

        /// <summary>
        /// Set the attached Tab control focus dependency property
        /// </summary>
        public static void SetFocus(DependencyObject obj, bool tabStop)
        {
            obj.SetValue(FocusProperty, tabStop);
        }

        /// <summary>
        /// Get the attached Tab control focus dependency property's value
        /// </summary>
        public static bool GetFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusProperty);
        }

        /// <summary>
        /// Given a control explicitly set it to be focused.
        /// </summary>
        /// <param name="control">Control to force a focus on</param>
        internal static void SetFocusDelegate(Control control)
        {
            // Focus can't be set if IsTabStop is false.
            control.IsTabStop = true;

            control.Focus();
        }

        #region Private Statics

        /// <summary>
        /// Private event handler that is added when the value for this control changes
        /// </summary>
        /// <param name="d">The object whose property changed</param>
        /// <param name="e">The property change arguments</param>
        private static void FocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The old value is the boxed default, false, so this check does not stop a first
            // change to true. Focus is only taken on a change to true.
            if (e.OldValue != null)
            {
                Control control = d as Control;

                if (control != null)
                {
                    if ((bool)e.NewValue == true)
                        control.SetFocus();
                }
            }
        }

        #endregion // Private Statics
    } // End class FocusWrapper
}
