/*
 * Focuses a control through AttachedFocus.SetFocusDelegate and skips collapsed controls. If the
 * control is not loaded yet, the call waits for its Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JaldeRix
{
    internal static class FocusExtension
    {
        internal static void SetFocus(this Control control)
        {
            if (control.Visibility != Visibility.Collapsed)
            {
                if (! control.IsLoaded)
                {
                    // The handler stays attached, so it runs again on every later Loaded event.
                    control.Loaded += (sender,routedeventArgs) => { AttachedFocus.SetFocusDelegate(control); };
                }
                else
                {
                    AttachedFocus.SetFocusDelegate(control);
                }
            }
        }
    }
}
