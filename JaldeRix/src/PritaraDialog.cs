using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace JaldeRix
{
    /// <summary>
    /// Represents what will appear to the user as a fully functional dialog box. Wraps a UserControl which 
    /// is the actual window design/layout.
    /// </summary>
    public class PritaraDialog : ContentControl
    {
        /// <summary>
        /// Determines whether the dialog is visible.
        /// </summary>
        public static readonly DependencyProperty DisplayProperty = DependencyProperty.Register("Display",
                                                                                                typeof(bool),
                                                                                                typeof(PritaraDialog),
                                                                                                new PropertyMetadata(false, DisplayChanged));

        /// <summary>
        /// Determines whether keyboard focus is locked to the dialog
        /// </summary>
        public static readonly DependencyProperty LockFocusProperty = DependencyProperty.Register("LockFocus",
                                                                                                  typeof(bool),
                                                                                                  typeof(PritaraDialog),
                                                                                                  new PropertyMetadata(false, LockFocusPropertyChanged));

        /// <summary>
        /// Title of the dialog
        /// </summary>
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register("DialogTitle",
                                                                                                    typeof(string),
                                                                                                    typeof(PritaraDialog),
                                                                                                    new PropertyMetadata("Dialog"));

        /// <summary>
        /// Determines whether or not the Title UI of the dialog is visible.
        /// </summary>
        public static readonly DependencyProperty DialogTitleVisibilityProperty = DependencyProperty.Register("DialogTitleVisibility",
                                                                                                               typeof(Visibility),
                                                                                                               typeof(PritaraDialog),
                                                                                                               new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// <see cref="System.Windows.Input.ICommand"/> to execute when the dialog is closed.
        /// </summary>
        public static readonly DependencyProperty DialogClosedProperty = DependencyProperty.Register("DialogClosed",
                                                                                                     typeof(ICommand),
                                                                                                     typeof(PritaraDialog),
                                                                                                     new PropertyMetadata(null));

        /// <summary>
        /// Determines whether or not the Close UI of the dialog is visible.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility",
                                                                                                              typeof(Visibility),
                                                                                                              typeof(PritaraDialog),
                                                                                                              new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// <see cref="System.Windows.Input.ICommand"/> to execute when the Help button is clicked.
        /// </summary>
        public static readonly DependencyProperty HelpCommandProperty = DependencyProperty.Register("HelpCommand",
                                                                                                    typeof(ICommand),
                                                                                                    typeof(PritaraDialog),
                                                                                                    new PropertyMetadata(null, HelpCommandPropertyChanged));
        /// <summary>
        /// These are template part names. The template must supply a ContentPresenter by this name.
        /// A missing help button is tolerated, because every use of it checks for null.
        /// </summary>
        private const string HelpButtonName = "UI_DialogHelp";
        private const string ContentPresenterName = "TheContentPresenter";
        private Button helpButton;
        private ContentPresenter contentPresenter;
        /// <summary>
        /// This is the first focusable, enabled, visible descendant of the content, preferring a
        /// TextBox. It is null when none was found, and then the dialog itself receives focus.
        /// </summary>
        private Control focusableControl;

        static PritaraDialog()
        {
            // Makes the default style keyed by this type apply instead of ContentControl's, so the
            // template parts below can be found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritaraDialog), new FrameworkPropertyMetadata(typeof(PritaraDialog)));
        }

        /// <summary>
        /// Gets and sets the Display property.
        /// </summary>
        public bool Display
        {
            get { return (bool)GetValue(DisplayProperty); }
            set { SetValue(DisplayProperty, value); }
        }

        /// <summary>
        /// Gets and sets the LockFocus property.
        /// </summary>
        public bool LockFocus
        {
            get { return (bool)GetValue(LockFocusProperty); }
            set { SetValue(LockFocusProperty, value); }
        }

        /// <summary>
        /// Gets and sets the DialogTitle property.
        /// </summary>
        public string DialogTitle
        {
            get { return (string)GetValue(DialogTitleProperty); }
            set { SetValue(DialogTitleProperty, value); }
        }

        /// <summary>
        /// Gets and sets the DialogTitleVisibility property.
        /// </summary>
        public Visibility DialogTitleVisibility
        {
            get { return (Visibility)GetValue(DialogTitleVisibilityProperty); }
            set { SetValue(DialogTitleVisibilityProperty, value); }
        }


        /// <summary>
        /// Gets and sets the DialogClosed property.
        /// </summary>
        public ICommand DialogClosed
        {
            get { return (ICommand)GetValue(DialogClosedProperty); }
            set { SetValue(DialogClosedProperty, value); }
        }

        /// <summary>
        /// Gets and sets the CloseButtonVisibility property.
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets and sets the HelpCommand property.
        /// </summary>
        public ICommand HelpCommand
        {
            get { return (ICommand)GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        /// <summary>
        /// Called when the template is applied, this is a great place to hook up control event handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            helpButton = (Button)GetTemplateChild(HelpButtonName);
            // HelpCommand may have been set before the template existed, while helpButton was
            // still null and the callback skipped it. Running the callback now syncs the button's
            // visibility. The empty event args are not read by the callback.
            HelpCommandPropertyChanged(this, new DependencyPropertyChangedEventArgs());

            // Need to find the first focusable child for the dialog box
            contentPresenter = (ContentPresenter)GetTemplateChild(ContentPresenterName);
            // The content's visual tree is not built yet, so the focus search waits for Loaded.
            // This throws if the template lacks the named presenter.
            contentPresenter.Loaded += ContentPresenterLoaded;
        }

        /// <see cref="System.Windows.UIElement.KeyUp"/>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Run the help command when F1 is released
            if (e.Key == Key.F1 && HelpCommand != null && HelpCommand.CanExecute(null))
            {
                HelpCommand.Execute(null);
            }

            // If the user hits ESC key, close the Dialog
            if (e.Key == Key.Escape && DialogClosed != null && DialogClosed.CanExecute(null))
            {
                DialogClosed.Execute(null);
            }
        }

        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.propertymetadata.propertychangedcallback(v=vs.110).aspx"/>
        private static void DisplayChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dialog = obj as PritaraDialog;
            if (dialog != null)
            {
                // Both callbacks reapply display and lock together, so focus and tab lock always
                // reflect the latest pair of values.
                dialog.HandlePropertiesChanged((bool)args.NewValue, dialog.LockFocus);
            }
        }

        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.propertymetadata.propertychangedcallback(v=vs.110).aspx"/>
        private static void LockFocusPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dialog = obj as PritaraDialog;
            if (dialog != null)
            {
                dialog.HandlePropertiesChanged(dialog.Display, (bool)args.NewValue);
            }
        }

        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.propertymetadata.propertychangedcallback(v=vs.110).aspx"/>
        private static void HelpCommandPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dialog = obj as PritaraDialog;
            if (dialog != null && dialog.helpButton != null)
            {
                // A null command hides the button, leaving no Help action to offer.
                dialog.helpButton.Visibility = (dialog.HelpCommand != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void SetInitialState()
        {
            // Runs after the content loads. A hidden dialog takes no focus here, and later changes
            // go through HandlePropertiesChanged.
            if (Display)
            {
                if (focusableControl == null)
                {
                    // Control doesn't have a focusable child so set the dialog focus property
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Input,
                        new Action(
                            () =>
                                {
                                    AttachedFocus.SetFocusDelegate(this);
                                    AttachedTabLock.SetTabLockDelegate(this, LockFocus);
                                }
                            )
                    );
                }
                else
                {
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Input,
                        new Action(
                            () =>
                                {
                                    AttachedFocus.SetFocusDelegate(focusableControl);
                                    AttachedTabLock.SetTabLockDelegate(this, LockFocus);
                                }
                            )
                    );
                }
            }
        }

        private void HandlePropertiesChanged(bool display, bool lockFocus)
        {
            // Visibility changes at once, while focus and tab lock are queued. The queued work
            // uses the display and lockFocus values captured at call time.
            Visibility = display ? Visibility.Visible : Visibility.Collapsed;

            if (focusableControl == null)
            {
                // Control doesn't have a focusable child so set the dialog focus property
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Input,
                    new Action(
                        () =>
                        {
                            // With display false this writes false, so the same path both sets and
                            // clears the focus request.
                            SetValue(AttachedFocus.FocusProperty, display); 
                            SetValue(AttachedTabLock.TabLockProperty, lockFocus);
                        }
                    )
                );
            }
            else
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Input,
                    new Action(
                        () =>
                        {
                            focusableControl.SetValue(AttachedFocus.FocusProperty, display);
                            SetValue(AttachedTabLock.TabLockProperty, lockFocus);
                        }
                    )
                );
            }
        }

        private void ContentPresenterLoaded(object sender, RoutedEventArgs e)
        {
            // Need to find a focusable child so FocusManager doesn't complain when trying to lock to the dialog
            CheckForFocusableChildren(contentPresenter);

            if (focusableControl != null)
            {
                // Once a child can take focus, the presenter itself is kept out of focus and tab
                // order.
                contentPresenter.Focusable = false;
            }

            SetInitialState();
        }

        // The search for the first focusable child is sorted so textboxes will take precedence, allowing the 
        // cursor to blink right away, the first focusable child that is not a textbox will be selected for
        // focus otherwise
        private void CheckForFocusableChildren(Visual vis)
        {
            // Once a TextBox is chosen the search is over, since nothing outranks it.
            if (focusableControl is TextBox)
            {
                return;
            }

            int count = VisualTreeHelper.GetChildrenCount(vis);

            for (int t = 0; t < count; t++)
            {
                var childVis = (Visual)VisualTreeHelper.GetChild(vis, t);

                // need to find the top focusable control
                if (childVis is Control)
                {
                    var childControl = childVis as Control;
                    // Only controls the user could actually focus count. Hidden, disabled or
                    // non-focusable ones are skipped, but their children are still searched.
                    if (childControl.Focusable && childControl.IsEnabled && childControl.Visibility == Visibility.Visible)
                    {
                        // In depth-first order the first match wins unless a later TextBox
                        // appears. For example, a Button followed by a TextBox yields the TextBox.
                        if (focusableControl == null)
                        {
                            focusableControl = childControl;
                        }
                        else if (!(focusableControl is TextBox) && childControl is TextBox) //if there's a text box, select that bad boy
                        {
                            focusableControl = childControl;
                        }
                    }
                }

                // Descends into every child, including a matched control's own children, until a
                // TextBox holds the slot.
                if (!(focusableControl is TextBox))
                {
                    CheckForFocusableChildren(childVis);
                }
            }
        }
    }
}
