/*
 * Defines a templated control that exposes an integer Value and a Message string as dependency
 * properties for its style to display; nothing here limits Value to a range.
 */
namespace JaldeRix
{
	using System.Windows;
	using System.Windows.Controls;

	public class ProgressControl : Control
	{
		public static readonly DependencyProperty ValueProperty;
		public static readonly DependencyProperty MessageProperty;

		public string Message
		{
			get { return GetValue(MessageProperty) as string; }
			set { SetValue(MessageProperty, value); }
		}

		public int Value
		{
			get { return (int)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		static ProgressControl()
		{
			// Registered without metadata, so Value starts at 0 and Message at null.
			ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(ProgressControl));
			MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ProgressControl));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressControl), new FrameworkPropertyMetadata(typeof(ProgressControl)));
		}
	}
}
