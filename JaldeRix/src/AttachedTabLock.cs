/*
 * Defines an attached bool property that sets a Control's Tab and Ctrl+Tab navigation to Cycle
 * when true and back to Continue when false. Cycle keeps focus moving round inside the control.
 * The change callback and the internal SetTabLockDelegate both go to one private handler, so code
 * can apply or release the lock without setting the property.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix {
	public class AttachedTabLock : ContentControl {
		public static readonly DependencyProperty TabLockProperty =
			DependencyProperty.RegisterAttached("TabLock", typeof(bool), typeof(AttachedTabLock), new PropertyMetadata(false, new PropertyChangedCallback(TabLockChanged)));
		public static void SetTabLock(DependencyObject obj, bool locked) {
			obj.SetValue(TabLockProperty, locked);
		}
		public static bool GetTabLock(DependencyObject obj) {
			return (bool)obj.GetValue(TabLockProperty);
		}
		/// <summary>
		/// The value is still stored on elements that are not Controls, but it has no effect on
		/// them.
		/// </summary>
		public static void TabLockChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
			Control control = obj as Control;
			if (control != null) {
				HandleTabLockChanged(control, (bool)args.NewValue);
			}
		}
		internal static void SetTabLockDelegate(Control control, bool lockTab) {
			HandleTabLockChanged(control, lockTab);
		}
		private static void HandleTabLockChanged(Control control, bool lockTab) {
			if (lockTab) {
				KeyboardNavigation.SetTabNavigation(control, KeyboardNavigationMode.Cycle);
				KeyboardNavigation.SetControlTabNavigation(control, KeyboardNavigationMode.Cycle);
			}
			else {
				KeyboardNavigation.SetTabNavigation(control, KeyboardNavigationMode.Continue);
				KeyboardNavigation.SetControlTabNavigation(control, KeyboardNavigationMode.Continue);
			}
		}
	}
}
