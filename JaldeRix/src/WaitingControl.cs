/*
 * Defines a templated busy indicator that shows a Message while Display is true. Like
 * ButtonDialog, its change callback and OnApplyTemplate both call HandleDisplayChanged, which
 * shows or collapses the control and sets the AttachedFocus and AttachedTabLock values to match.
 */
namespace JaldeRix
{
	using System.Windows;
	using System.Windows.Controls;

	public class WaitingControl : Control
	{
		public static readonly DependencyProperty DisplayProperty;
		public static readonly DependencyProperty MessageProperty;

		static WaitingControl()
		{
			DisplayProperty = DependencyProperty.Register("Display", typeof(bool), typeof(WaitingControl), new PropertyMetadata(false, DisplayChanged));
			// Unlike ButtonDialog's Message, this one has no default and starts as null.
			MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(WaitingControl));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitingControl), new FrameworkPropertyMetadata(typeof(WaitingControl)));
		}

		public bool Display
		{
			get { return (bool)GetValue(DisplayProperty); }
			set { SetValue(DisplayProperty, value); }
		}

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public static void DisplayChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var controller = obj as WaitingControl;
			if (controller != null) { controller.HandleDisplayChanged((bool)args.NewValue); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Applies Display once the template exists, because the callback does not fire for the
			// initial false.
			HandleDisplayChanged(Display);
		}

		private void HandleDisplayChanged(bool display)
		{
			Visibility = display ? Visibility.Visible : Visibility.Collapsed;
			SetValue(AttachedFocus.FocusProperty, display);
			SetValue(AttachedTabLock.TabLockProperty, display);
		}
	}
}
