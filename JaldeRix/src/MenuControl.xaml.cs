/*
 * Builds a horizontal menu bar from a list of MenuBarMenuItem objects. Each item becomes a button
 * in its own grid column, and each of its SubItems becomes a button in row 1 of that column,
 * shifted sideways by render offsets. Assigning the list, or a CollectionChanged on it, goes
 * through CreateMenu, which keeps one subscription on the current list and calls Draw to rebuild
 * every button. Draw needs the MenuGrid template part, while OpenMenu and CloseMenu animate its
 * width and set MenuState.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeRix
{
    public class MenuControl : Control
    {
        private const string _MenuGrid = "MenuGrid";
        /// <summary>
        /// Each assignment runs MenuBarMenuItemsChanged, which moves the collection-changed
        /// subscription to the new list and redraws.
        /// </summary>
        public static readonly DependencyProperty MenuBarMenuItemsProperty = DependencyProperty.Register(
            "MenuBarMenuItems",
            typeof(IList<MenuBarMenuItem>),
            typeof(MenuControl),
            new PropertyMetadata(MenuBarMenuItemsChanged));

        private Grid MenuGrid { get; set; }

        public MenuState MenuState { get; set; }

        public MenuControl()
        {
            // Load our control's template.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }

        static MenuControl()
        {
            // Set the style key to use our resource in the generic.xaml resource dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuControl), new FrameworkPropertyMetadata(typeof(MenuControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Stays null until the template is applied; Draw quietly does nothing while it is
            // null, so items assigned before Loaded are drawn here once the grid exists.
            MenuGrid = (Grid)Template.FindName(_MenuGrid, this);
            // Draw enumerates the list without a null check, so it only runs here once a list is
            // set.
            if (MenuBarMenuItems != null)
            {
                Draw();
            }
        }

        public IList<MenuBarMenuItem> MenuBarMenuItems
        {
            get
            {
                return (IList<MenuBarMenuItem>)GetValue(MenuBarMenuItemsProperty);
            }
            set
            {
                SetValue(MenuBarMenuItemsProperty, value);
            }
        }

        /// <summary>
        /// Callback for when our menu item list is changed in code.
        /// </summary>
        private static void MenuBarMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When this runs the property already holds the new list, so only the old one has to
            // be unhooked here; CreateMenu's remove and add act on the new one.
            if (e.OldValue is INotifyCollectionChanged)
            {
                (e.OldValue as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler((d as MenuControl).MenuControl_CollectionChanged);
            }
            (d as MenuControl).CreateMenu((IList<MenuBarMenuItem>)e.NewValue);
        }

        /// <summary>
        /// The old list's handler is removed in the property-changed callback, so a replaced
        /// collection no longer triggers redraws.
        /// </summary>
        private void CreateMenu(IList<MenuBarMenuItem> menuItems)
        {
            RemoveCollectionChangedHandler();
            // In both callers this is already the property's current value, and the property
            // system raises no change callback for an unchanged value, so this does not recurse.
            this.MenuBarMenuItems = menuItems;
            // Removing before adding keeps a single subscription on the list, so each change to it
            // causes one redraw, not one per CreateMenu call.
            AddCollectionChangedHandler();

            Draw();
        }

        private void Draw()
        {
            if (this.MenuGrid == null)
            {
                return;
            }
            // Every redraw leaves the menu closed at zero width, so after the items change a
            // caller has to call OpenMenu again to show it.
            MenuState = MenuState.CLOSED;
            MenuGrid.Children.Clear();
            MenuGrid.ColumnDefinitions.Clear();
            MenuGrid.Width = 0;
            MenuGrid.Height = 200;
            MenuGrid.HorizontalAlignment = HorizontalAlignment.Left;

            // One column per top-level item; the loop below walks the columns, so column x holds
            // item x.
            foreach (var menuBarMenuItem in this.MenuBarMenuItems)
            {
                MenuGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int x = 0; x < MenuGrid.ColumnDefinitions.Count; x++)
            {
                MenuBarMenuButton menuBarButton = new MenuBarMenuButton(MenuBarMenuItems[x].Title, MenuBarMenuItems[x].CanClick);
                menuBarButton.Margin = new Thickness(5);
                menuBarButton.DataContext = MenuBarMenuItems[x];
                MenuGrid.Children.Add(menuBarButton);
                Grid.SetColumn(menuBarButton, x);

                // A click hides the other columns' submenus, then runs the item's action, and
                // closes the whole menu if Clicked returns true.
                menuBarButton.MenuBarButtonClickedEvent += () =>
                    {
                        CloseSubMenus(Grid.GetColumn(menuBarButton));
                        if ((menuBarButton.DataContext as MenuBarMenuItem).Clicked())
                        {
                            CloseMenu();
                        }
                    };
                
                // GetColumn returns an int, which never equals a null int?, so entering any
                // top-level button hides every submenu.
                menuBarButton.MenuBarMouseEnterEvent += () =>
                    {
                        CloseSubMenus(null);
                    };
                menuBarButton.MenuBarMouseLeaveEvent += () =>
                    {
                        CloseSubMenus(Grid.GetColumn(menuBarButton));
                    };

                // Sub buttons share the parent's column and sit 100 units apart. With 3 items the
                // count is odd, rows = 1, and the start is (0 - 100) * 1 = -100, giving -100, 0,
                // 100. With 4 items the start is (-50 - 100) * 1 = -150, giving -150, -50, 50,
                // 150. A single item stays at 0.
                if (MenuBarMenuItems[x].SubItems.Count > 0)
                {
                    bool even = false;
                    if (MenuBarMenuItems[x].SubItems.Count % 2 == 0)
                        even = true;
                    int translateX = even ? -50 : 0;
                    int rows = (int)Math.Ceiling((double)MenuBarMenuItems[x].SubItems.Count / 2) - 1;
                    translateX = rows > 0 ? (translateX - 100) * rows : translateX;
                    foreach (var subMenuItem in MenuBarMenuItems[x].SubItems)
                    {
                        MenuBarMenuButton btn = new MenuBarMenuButton(subMenuItem.Title, subMenuItem.CanClick);
                        btn.Margin = new Thickness(5);
                        btn.DataContext = subMenuItem;
                        TranslateTransform translate = new TranslateTransform();
                        translate.X = translateX;
                        translateX += 100;
                        btn.RenderTransform = translate;
                        MenuGrid.Children.Add(btn);
                        Grid.SetColumn(btn, x);
                        // Row 1 is how CloseSubMenus tells sub buttons apart from top-level
                        // buttons, which stay in the default row 0.
                        Grid.SetRow(btn, 1);

                        // Handlers run in the order they were added, so this one runs after the
                        // handler hooked when the top-level button was made: other columns are
                        // hidden first, then this column's sub buttons are shown.
                        menuBarButton.MenuBarButtonClickedEvent += () =>
                            {
                                btn.MakeVisible();
                            };
                        btn.MenuBarButtonClickedEvent += () =>
                            {
                                // A sub item closes the whole menu when its Clicked returns true;
                                // otherwise the menu stays as it is.
                                if ((btn.DataContext as MenuBarMenuItem).Clicked())
                                {
                                    CloseMenu();
                                }
                            };
                        btn.MenuBarMouseLeaveEvent += () =>
                        {
                                CloseSubMenus(Grid.GetColumn(menuBarButton));
                        };
                    }
                    // Hides every row-1 button added so far, so new submenus start hidden until
                    // their parent is clicked.
                    CloseSubMenus(null);
                }
            }
        }

        /// <summary>
        /// Animates the width from its current value to 100 per column over 700 ms, so 3 items open
        /// to 300. MenuState becomes OPEN when the animation starts, not when it ends. MenuGrid is
        /// used unchecked, so the template must be applied first.
        /// </summary>
        public void OpenMenu()
        {
            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.DoubleAnimation expandMenuAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            expandMenuAnimation.From = MenuGrid.Width;
            expandMenuAnimation.To = MenuGrid.ColumnDefinitions.Count * 100;
            expandMenuAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(700));
            System.Windows.Media.Animation.Storyboard.SetTargetName(expandMenuAnimation, _MenuGrid);
            System.Windows.Media.Animation.Storyboard.SetTarget(expandMenuAnimation, MenuGrid);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(expandMenuAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            storyboard.Children.Add(expandMenuAnimation);
            storyboard.Begin();

            MenuState = MenuState.OPEN;
        }

        /// <summary>
        /// Runs the same animation back to width 0; submenus are hidden at once rather than when
        /// the animation ends.
        /// </summary>
        public void CloseMenu()
        {
            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.DoubleAnimation expandMenuAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            expandMenuAnimation.From = MenuGrid.Width;
            expandMenuAnimation.To = 0;
            expandMenuAnimation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(700));
            System.Windows.Media.Animation.Storyboard.SetTargetName(expandMenuAnimation, _MenuGrid);
            System.Windows.Media.Animation.Storyboard.SetTarget(expandMenuAnimation, MenuGrid);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(expandMenuAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            CloseSubMenus(null);

            storyboard.Children.Add(expandMenuAnimation);

            storyboard.Begin();

            MenuState = MenuState.CLOSED;
        }

        /// <summary>
        /// With null every row-1 button is hidden; with a column number, that column's sub buttons
        /// are left alone. The foreach cast holds because Draw only adds MenuBarMenuButton
        /// children.
        /// </summary>
        private void CloseSubMenus(int? column)
        {
            foreach (MenuBarMenuButton child in MenuGrid.Children)
            {
                if (Grid.GetRow(child) == 1 && Grid.GetColumn(child) != column)
                {
                    child.Hide();
                }
            }
        }

        #region ICollectionChanged - AddCollectionChanged / RemoveCollectionChanged 
        private void AddCollectionChangedHandler()
        {
            // If we are bound to an INotifyCollectionChanged object then hook in to the event and reset this collection when it changes
            if (MenuBarMenuItems is INotifyCollectionChanged)
            {
                (MenuBarMenuItems as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(MenuControl_CollectionChanged);
            }
        }

        private void RemoveCollectionChangedHandler()
        {
            if (MenuBarMenuItems is INotifyCollectionChanged)
            {
                (MenuBarMenuItems as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(MenuControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Any change, whether add, remove or reset, rebuilds the whole menu from the sender list.
        /// </summary>
        void MenuControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CreateMenu(sender as IList<MenuBarMenuItem>);
        }

        #endregion
    }
}
