/*
 * Defines an attached bool property whose change callback hands a Control to
 * FocusExtension.SetFocus whenever the new value is true. SetFocusDelegate puts a control in the
 * tab order and gives it both logical and keyboard focus.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix {
	public class AttachedFocus : ContentControl {
		public static readonly DependencyProperty FocusProperty =
			DependencyProperty.RegisterAttached("Focus", typeof(bool), typeof(AttachedFocus), new PropertyMetadata(false, new PropertyChangedCallback(FocusChanged)));
		public static void SetFocus(DependencyObject obj, bool focused) {
			obj.SetValue(FocusProperty, focused);
		}
		public static bool GetFocus(DependencyObject obj) {
			return (bool)obj.GetValue(FocusProperty);
		}
		/// <summary>
		/// This asks for logical focus through Focus and then keyboard focus through
		/// Keyboard.Focus, after making the control a tab stop.
		/// </summary>
		internal static void SetFocusDelegate(Control control) {
			control.IsTabStop = true;
			control.Focus();
			Keyboard.Focus(control);
		}

		private static void FocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (e.OldValue != null) {
				Control control = (Control)d;
				if (control != null) {
					if ((bool)e.NewValue) {
						FocusExtension.SetFocus(control);
					}
				}
			}
		}
	}
}
