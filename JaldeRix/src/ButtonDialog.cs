/*
 * Defines a templated WPF control for a message dialog with a title, a message and two buttons,
 * each with its own command, text, visibility and default/cancel flags. All settings are
 * dependency properties registered once in the static constructor, so they can be bound and
 * styled. The Display flag drives whether the dialog shows: its change callback and
 * OnApplyTemplate both call HandleDisplayChanged, which shows or collapses the control and copies
 * the flag into the AttachedFocus and AttachedTabLock attached properties.
 */
namespace JaldeRix
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class ButtonDialog : Control
	{
		/// <summary>
		/// Identifier fields for the properties below, assigned in the static constructor, which
		/// runs before the first instance is created.
		/// </summary>
		public static readonly DependencyProperty DisplayProperty;
		public static readonly DependencyProperty MessageProperty;
		public static readonly DependencyProperty LeftButtonCommandProperty;
		public static readonly DependencyProperty LeftButtonIsDefaultProperty;
		public static readonly DependencyProperty LeftButtonIsCancelProperty;
		public static readonly DependencyProperty LeftButtonTextProperty;
		public static readonly DependencyProperty LeftButtonVisibilityProperty;
		public static readonly DependencyProperty RightButtonCommandProperty;
		public static readonly DependencyProperty RightButtonIsDefaultProperty;
		public static readonly DependencyProperty RightButtonIsCancelProperty;
		public static readonly DependencyProperty RightButtonTextProperty;
		public static readonly DependencyProperty RightButtonVisibilityProperty;
		public static readonly DependencyProperty ContentMarginProperty;
		public static readonly DependencyProperty TitleVisibilityProperty;
		public static readonly DependencyProperty TitleProperty;
		public static readonly DependencyProperty CloseButtonVisibilityProperty;

		static ButtonDialog()
		{
			// Display defaults to false, so the change callback does not run for a dialog that
			// never changes Display; OnApplyTemplate covers that case.
			DisplayProperty = DependencyProperty.Register("Display", typeof(bool), typeof(ButtonDialog), new PropertyMetadata(false, DisplayChanged));
			// Message defaults to an empty string. The text, Title and command properties have no
			// metadata and start as null.
			MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ButtonDialog), new PropertyMetadata(string.Empty));
			LeftButtonCommandProperty = DependencyProperty.Register("LeftButtonCommand", typeof(ICommand), typeof(ButtonDialog));
			LeftButtonIsDefaultProperty = DependencyProperty.Register("LeftButtonIsDefault", typeof(bool), typeof(ButtonDialog), new PropertyMetadata(false));
			LeftButtonIsCancelProperty = DependencyProperty.Register("LeftButtonIsCancel", typeof(bool), typeof(ButtonDialog), new PropertyMetadata(false));
			LeftButtonTextProperty = DependencyProperty.Register("LeftButtonText", typeof(string), typeof(ButtonDialog));
			LeftButtonVisibilityProperty = DependencyProperty.Register("LeftButtonVisibility", typeof(Visibility), typeof(ButtonDialog), new PropertyMetadata(Visibility.Visible));
			RightButtonCommandProperty = DependencyProperty.Register("RightButtonCommand", typeof(ICommand), typeof(ButtonDialog));
			RightButtonIsDefaultProperty = DependencyProperty.Register("RightButtonIsDefault", typeof(bool), typeof(ButtonDialog), new PropertyMetadata(false));
			RightButtonIsCancelProperty = DependencyProperty.Register("RightButtonIsCancel", typeof(bool), typeof(ButtonDialog), new PropertyMetadata(false));
			RightButtonTextProperty = DependencyProperty.Register("RightButtonText", typeof(string), typeof(ButtonDialog));
			RightButtonVisibilityProperty = DependencyProperty.Register("RightButtonVisibility", typeof(Visibility), typeof(ButtonDialog), new PropertyMetadata(Visibility.Visible));
			// The default margin is 10 on the left, right and bottom, with no gap at the top.
			ContentMarginProperty = DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(ButtonDialog), new PropertyMetadata(new Thickness(10, 0, 10, 10)));
			TitleVisibilityProperty = DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(ButtonDialog), new PropertyMetadata(Visibility.Visible));
			TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ButtonDialog));
			// The close button starts collapsed, unlike the title and both action buttons, which
			// start visible.
			CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(ButtonDialog), new PropertyMetadata(Visibility.Collapsed));

			// Makes WPF look up the default style keyed to ButtonDialog's type; without it the
			// control would get no template and render nothing.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonDialog), new FrameworkPropertyMetadata(typeof(ButtonDialog)));
		}

		/// <summary>
		/// XAML and bindings call SetValue directly and skip this setter, so any reaction to
		/// Display belongs in DisplayChanged, not here.
		/// </summary>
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

		public ICommand LeftButtonCommand
		{
			get { return (ICommand)GetValue(LeftButtonCommandProperty); }
			set { SetValue(LeftButtonCommandProperty, value); }
		}

		public bool LeftButtonIsDefault
		{
			get { return (bool)GetValue(LeftButtonIsDefaultProperty); }
			set { SetValue(LeftButtonIsDefaultProperty, value); }
		}

		public bool LeftButtonIsCancel
		{
			get { return (bool)GetValue(LeftButtonIsCancelProperty); }
			set { SetValue(LeftButtonIsCancelProperty, value); }
		}

		public string LeftButtonText
		{
			get { return (string)GetValue(LeftButtonTextProperty); }
			set { SetValue(LeftButtonTextProperty, value); }
		}

		public Visibility LeftButtonVisibility
		{
			get { return (Visibility)GetValue(LeftButtonVisibilityProperty); }
			set { SetValue(LeftButtonVisibilityProperty, value); }
		}

		public ICommand RightButtonCommand
		{
			get { return (ICommand)GetValue(RightButtonCommandProperty); }
			set { SetValue(RightButtonCommandProperty, value); }
		}

		public bool RightButtonIsDefault
		{
			get { return (bool)GetValue(RightButtonIsDefaultProperty); }
			set { SetValue(RightButtonIsDefaultProperty, value); }
		}

		public bool RightButtonIsCancel
		{
			get { return (bool)GetValue(RightButtonIsCancelProperty); }
			set { SetValue(RightButtonIsCancelProperty, value); }
		}

		public string RightButtonText
		{
			get { return (string)GetValue(RightButtonTextProperty); }
			set { SetValue(RightButtonTextProperty, value); }
		}

		public Visibility RightButtonVisibility
		{
			get { return (Visibility)GetValue(RightButtonVisibilityProperty); }
			set { SetValue(RightButtonVisibilityProperty, value); }
		}

		public Thickness ContentMargin
		{
			get { return (Thickness)GetValue(ContentMarginProperty); }
			set { SetValue(ContentMarginProperty, value); }
		}

		public Visibility TitleVisibility
		{
			get { return (Visibility)GetValue(TitleVisibilityProperty); }
			set { SetValue(TitleVisibilityProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public Visibility CloseButtonVisibility
		{
			get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
			set { SetValue(CloseButtonVisibilityProperty, value); }
		}

		/// <summary>
		/// WPF calls this only when Display actually changes. The as-cast ignores other objects,
		/// and NewValue can be unboxed safely because the property is registered as bool.
		/// </summary>
		public static void DisplayChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var controller = obj as ButtonDialog;
			if (controller != null) { controller.HandleDisplayChanged((bool)args.NewValue); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Reapplies the current Display value once the template exists, so a dialog left at
			// false still starts collapsed.
			HandleDisplayChanged(Display);
		}

		/// <summary>
		/// Visibility is set before the attached values, so anything reacting to them sees the
		/// control already shown or collapsed. Collapsed also frees the layout space. This local
		/// value replaces any Visibility from a style or binding.
		/// </summary>
		private void HandleDisplayChanged(bool display)
		{
			Visibility = display ? Visibility.Visible : Visibility.Collapsed;
			SetValue(AttachedFocus.FocusProperty, display);
			SetValue(AttachedTabLock.TabLockProperty, display);
		}
	}
}
