/*
 * Declares a UserControl with one bindable DialogTitle string, which starts as null, and overrides
 * the default style key so the style keyed to DialogControl's type supplies its look.
 */
namespace JaldeRix
{
	using System.Windows;
	using System.Windows.Controls;

	public class DialogControl : UserControl
	{
		public static readonly DependencyProperty DialogTitleProperty;

		private const string _TitleBar = "TitleBar";

		static DialogControl()
		{
			DialogTitleProperty = DependencyProperty.Register("DialogTitle", typeof(string), typeof(DialogControl));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogControl), new FrameworkPropertyMetadata(typeof(DialogControl)));
		}

		public string DialogTitle
		{
			get { return (string)GetValue(DialogTitleProperty); }
			set { SetValue(DialogTitleProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}
	}
}
