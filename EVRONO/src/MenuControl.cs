/*
 * Builds a settings drop-down menu as a templated control. A CheckBox opens and closes a grid of
 * top-level MenuButtons, and hovering some of them reveals second- and third-level groups, each
 * framed by its own Border. OnApplyTemplate looks up every named part, wires the mouse and click
 * handlers, and then syncs the tick marks; after that, the MouseEnter handlers only flip
 * Visibility, showing the group under the pointer and hiding other groups. Whether the menu is
 * open is held in two places, the ShowMenuOptions property and the CheckBox state, and each one's
 * change handler pushes to the other. Ticks follow MainViewModel, bound properties and
 * PritaraEventManager events; Escape, a modal dialog or a unit choice closes the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelriBex;
using JaldeRix;

namespace EVRONO
{
    public class MenuControl : Control
    {
        #region Dependency properties

        /// <summary>
        /// Mirrors the settings CheckBox: setting it from outside opens or closes the menu through
        /// ShowMenuOptionsChangedCallBack, and the CheckBox handlers write it back when the user
        /// toggles the box.
        /// </summary>
        public static readonly DependencyProperty ShowMenuOptionsProperty = DependencyProperty.Register
            ("ShowMenuOptions", typeof(bool), typeof(MenuControl), new PropertyMetadata(ShowMenuOptionsChangedCallBack));

        /// <summary>
        /// The ICommand properties are only stored here; no code in this class reads or executes
        /// them.
        /// </summary>
        public static readonly DependencyProperty InstallationSettingsProperty = DependencyProperty.Register
            ("InstallationSettings", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty BackupProperty = DependencyProperty.Register
            ("Backup", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty RestoreProperty = DependencyProperty.Register
            ("Restore", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TuningProperty = DependencyProperty.Register
            ("Tuning", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TamperDetectionProperty = DependencyProperty.Register
            ("TamperDetection", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        /// <summary>
        /// TamperDetectionSupported, VideoEnabled and PathMapSupported have no change callback and
        /// are not read anywhere in this class.
        /// </summary>
        public static readonly DependencyProperty TamperDetectionSupportedProperty = DependencyProperty.Register
            ("TamperDetectionSupported", typeof(bool), typeof(MenuControl), new PropertyMetadata(null));

        /// <summary>
        /// A change moves the tick on the tamper detection item through
        /// TamperDetectionEnabledChangedCallBack; a value set before the template is applied is
        /// picked up at the end of OnApplyTemplate instead.
        /// </summary>
        public static readonly DependencyProperty TamperDetectionEnabledProperty = DependencyProperty.Register
            ("TamperDetectionEnabled", typeof(bool), typeof(MenuControl), new PropertyMetadata(TamperDetectionEnabledChangedCallBack));

        public static readonly DependencyProperty VideoEnabledProperty = DependencyProperty.Register
            ("VideoEnabled", typeof(bool), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty VideoProperty = DependencyProperty.Register
            ("Video", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty WarningsProperty = DependencyProperty.Register
            ("Warnings", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ResetPathMapProperty = DependencyProperty.Register
            ("ResetPathMap", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty PathMapSupportedProperty = DependencyProperty.Register
            ("PathMapSupported", typeof(bool), typeof(MenuControl), new PropertyMetadata(null));

        /// <summary>
        /// Changed by clicking the path map enable item or from outside; either way the callback
        /// moves that item's tick.
        /// </summary>
        public static readonly DependencyProperty PathMapEnabledProperty = DependencyProperty.Register
            ("PathMapEnabled", typeof(bool), typeof(MenuControl), new PropertyMetadata(PathMapEnabledChangedCallBack));

        public static readonly DependencyProperty HelpProperty = DependencyProperty.Register
            ("Help", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ExitToolProperty = DependencyProperty.Register
            ("ExitTool", typeof(ICommand), typeof(MenuControl), new PropertyMetadata(null));
        #endregion

        /// <summary>
        /// Named template parts, null until OnApplyTemplate has run; handlers that can fire
        /// earlier, namely the property callbacks and the event manager handlers, first check
        /// settings or metric for null.
        /// </summary>
        private Grid mainGrid;
        private CheckBox settings;
        private MenuButton installationSettings;
        private MenuButton backupRestore;
        private MenuButton backup;
        private MenuButton restore;
        private MenuButton advanced;
        private MenuButton tuning;
        private MenuButton tamperDetection;
        private MenuButton view;
        private MenuButton video;
        private MenuButton warnings;
        private MenuButton pathMap;
        private MenuButton enablePathMap;
        private MenuButton resetPathMap;
        private MenuButton measurementUnits;
        private MenuButton metric;
        private MenuButton imperial;
        private MenuButton help;
        private MenuButton exitTool;
        /// <summary>
        /// Each Border frames one submenu group and is shown and hidden together with that group's
        /// buttons; backgroundBorder frames no group and on hover only closes every submenu.
        /// </summary>
        private Border backgroundBorder;
        private Border backupRestoreBorder;
        private Border advancedBorder;
        private Border viewBorder;
        private Border pathMapBorder;
        private Border measurementUnitsBorder;

        static MenuControl()
        {
            // Makes WPF look up the default style keyed by MenuControl, which supplies the
            // template whose named parts OnApplyTemplate expects.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuControl), new FrameworkPropertyMetadata(typeof(MenuControl)));
        }

        public MenuControl()
        {
            DefaultStyleKey = typeof(MenuControl);

            // Hide any open sub menus when the mouse leaves the control
            MouseLeave += HideAllSubMenus;

            // Register for notifications of changes to units of measurement
            PritaraEventManager.GetInstance().HandleEvent<UnitsOfMeasurementChangedEvent>(UnitsOfMeasurementChangedHandler);

            // Register for notifications of modal dialogs coming up so we can close the menu
            PritaraEventManager.GetInstance().HandleEvent<ModalDialogEvent>(ModalDisplayChangedHandler);
        }

        #region Dependency property definitions

        public bool ShowMenuOptions
        {
            get { return (bool)GetValue(ShowMenuOptionsProperty); }
            set { SetValue(ShowMenuOptionsProperty, value); }
        }

        public ICommand InstallationSettings
        {
            get { return (ICommand)GetValue(InstallationSettingsProperty); }
            set { SetValue(InstallationSettingsProperty, value); }
        }

        public ICommand Backup
        {
            get { return (ICommand)GetValue(BackupProperty); }
            set { SetValue(BackupProperty, value); }
        }

        public ICommand Restore
        {
            get { return (ICommand)GetValue(RestoreProperty); }
            set { SetValue(RestoreProperty, value); }
        }

        public ICommand Tuning
        {
            get { return (ICommand)GetValue(TuningProperty); }
            set { SetValue(TuningProperty, value); }
        }

        public ICommand TamperDetection
        {
            get { return (ICommand)GetValue(TamperDetectionProperty); }
            set { SetValue(TamperDetectionProperty, value); }
        }

        public bool TamperDetectionSupported
        {
            get { return (bool)GetValue(TamperDetectionSupportedProperty); }
            set { SetValue(TamperDetectionSupportedProperty, value); }
        }

        public bool TamperDetectionEnabled
        {
            get { return (bool)GetValue(TamperDetectionEnabledProperty); }
            set { SetValue(TamperDetectionEnabledProperty, value); }
        }

        public bool VideoEnabled
        {
            get { return (bool)GetValue(VideoEnabledProperty); }
            set { SetValue(VideoEnabledProperty, value); }
        }

        public ICommand Video
        {
            get { return (ICommand)GetValue(VideoProperty); }
            set { SetValue(VideoProperty, value); }
        }

        public ICommand Warnings
        {
            get { return (ICommand)GetValue(WarningsProperty); }
            set { SetValue(WarningsProperty, value); }
        }

        public bool PathMapSupported
        {
            get { return (bool)GetValue(PathMapSupportedProperty); }
            set { SetValue(PathMapSupportedProperty, value); }
        }

        public bool PathMapEnabled
        {
            get { return (bool)GetValue(PathMapEnabledProperty); }
            set { SetValue(PathMapEnabledProperty, value); }
        }

        public ICommand ResetPathMap
        {
            get { return (ICommand)GetValue(ResetPathMapProperty); }
            set { SetValue(ResetPathMapProperty, value); }
        }

        public ICommand Help
        {
            get { return (ICommand)GetValue(HelpProperty); }
            set { SetValue(HelpProperty, value); }
        }

        public ICommand ExitTool
        {
            get { return (ICommand)GetValue(ExitToolProperty); }
            set { SetValue(ExitToolProperty, value); }
        }

        #endregion

        /// <summary>
        /// Resolves each part by exact name and type: a part of another type makes the cast throw
        /// InvalidCastException, and a missing name for a part that gets a handler makes the
        /// subscription throw NullReferenceException.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // KeyUp is a bubbling routed event, so Escape released while focus is on any element
            // inside the control also reaches MenuControl_KeyUp.
            KeyUp += MenuControl_KeyUp;

            mainGrid = (Grid)Template.FindName("maingrid", this);
            
            // Backup/Restore
            backup = (MenuButton)Template.FindName("backup", this);
            // Hovering backup or restore hides the other second-level groups and both third-level
            // groups, so Backup/Restore stays the only open group.
            backup.MouseEnter += BackupRestoreEnter;
            restore = (MenuButton)Template.FindName("restore", this);
            restore.MouseEnter += BackupRestoreEnter;

            // Settings dropdown
            settings = (CheckBox)Template.FindName("settings", this);
            // These two handlers are the only code that shows or hides mainGrid and raises or
            // lowers the control's Z-order.
            settings.Checked += Settings_Checked;
            settings.Unchecked += Settings_Unchecked;

            installationSettings = (MenuButton)Template.FindName("installationsettings", this);
            installationSettings.MouseEnter += HideAllSubMenus;

            advanced = (MenuButton)Template.FindName("advanced", this);
            // tuning and tamperDetection get no hover handler of their own; they sit inside
            // advancedBorder, whose MouseEnter hides the other groups.
            advanced.MouseEnter += Advanced_MouseEnter;
            tuning = (MenuButton)Template.FindName("tuning", this);
            tamperDetection = (MenuButton)Template.FindName("tamperdetection", this);

            help = (MenuButton)Template.FindName("help", this);
            help.MouseEnter += HideAllSubMenus;

            exitTool = (MenuButton)Template.FindName("exittool", this);
            exitTool.MouseEnter += HideAllSubMenus;

            view = (MenuButton)Template.FindName("view", this);
            video = (MenuButton)Template.FindName("video", this);
            video.MouseEnter += HideViewSubMenus;
            warnings = (MenuButton)Template.FindName("warnings", this);
            warnings.MouseEnter += HideViewSubMenus;
            pathMap = (MenuButton)Template.FindName("pathmap", this);
            pathMap.MouseEnter += PathMap_MouseEnter;
            resetPathMap = (MenuButton)Template.FindName("pathmapreset", this);
            enablePathMap = (MenuButton)Template.FindName("pathmapenabled", this);
            // Unlike metric and imperial, this click leaves the menu open and only toggles
            // PathMapEnabled.
            enablePathMap.Click += EnablePathMap_Click;

            backupRestore = (MenuButton)Template.FindName("backuprestore", this);
            backupRestore.MouseEnter += BackupRestore_MouseEnter;
            view.MouseEnter += View_MouseEnter;
            measurementUnits = (MenuButton)Template.FindName("measurementunits", this);
            measurementUnits.MouseEnter += MeasurementUnits_MouseEnter;
            metric = (MenuButton)Template.FindName("metric", this);
            metric.Click += Metric_Click;
            imperial = (MenuButton)Template.FindName("imperial", this);
            imperial.Click += Imperial_Click;

            backgroundBorder = (Border)Template.FindName("backgroundborder", this);
            backgroundBorder.MouseEnter += HideAllSubMenus;
            backupRestoreBorder = (Border)Template.FindName("backuprestoreborder", this);
            // Hovering a submenu's Border runs the same hiding as hovering its items, so a pointer
            // resting on the frame between items also closes the other groups.
            backupRestoreBorder.MouseEnter += BackupRestoreEnter;
            advancedBorder = (Border)Template.FindName("advancedborder", this);
            advancedBorder.MouseEnter += AdvancedEnter;
            // viewBorder, pathMapBorder and measurementUnitsBorder get no handler; they are only
            // shown and hidden by the handlers below.
            viewBorder = (Border)Template.FindName("viewborder", this);
            pathMapBorder = (Border)Template.FindName("pathmapborder", this);
            measurementUnitsBorder = (Border)Template.FindName("measurementunitsborder", this);

            // Callbacks that ran before the template existed were skipped by their settings or
            // metric checks, so the ticks are brought in line with current values here. The units
            // handler ignores its argument, so null is passed.
            UnitsOfMeasurementChangedHandler(null);
            TamperAlertsEnabledChangedHandler(TamperDetectionEnabled);
            PathMapEnabledChangedHandler(PathMapEnabled);
        }

        /// <summary>
        /// Checked and Unchecked fire only on a real change, and so does this callback. When
        /// Settings_Checked sets ShowMenuOptions to true, this callback sets IsChecked to true,
        /// which it already is, so the round trip stops.
        /// </summary>
        private static void ShowMenuOptionsChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuControl control = d as MenuControl;
            if (control != null && control.settings != null)
            {
                if ((bool)e.NewValue)
                    control.settings.IsChecked = true;
                else
                    control.settings.IsChecked = false;
            }
        }

        /// <summary>
        /// settings stands in as the sign that OnApplyTemplate has run; if it has not,
        /// OnApplyTemplate applies the current value itself later.
        /// </summary>
        private static void TamperDetectionEnabledChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuControl control = d as MenuControl;
            if (control != null && control.settings != null)
            {
                control.TamperAlertsEnabledChangedHandler((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Same guard as the tamper callback; the new value is passed on, so the handler does not
        /// read the property again.
        /// </summary>
        private static void PathMapEnabledChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuControl control = d as MenuControl;
            if (control != null && control.settings != null)
            {
                control.PathMapEnabledChangedHandler((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Unchecking the box runs Settings_Unchecked, which hides the grid, clears ShowMenuOptions
        /// and resets the Z-order.
        /// </summary>
        private void MenuControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && settings != null)
            {
                settings.IsChecked = false;
            }
        }

        /// <summary>
        /// Clearing ShowMenuOptions closes the menu through ShowMenuOptionsChangedCallBack and then
        /// Settings_Unchecked. The metric and imperial ticks are not touched here; only
        /// UnitsOfMeasurementChangedHandler sets them.
        /// </summary>
        private void Imperial_Click(object sender, RoutedEventArgs e)
        {
            ShowMenuOptions = false;
            // Use the MainViewmodel rather than the Settings.  This updates the active model, and sets this value in settings.
            MainViewModel.CurrentUnitsOfMeasurement = UnitOfMeasurement.YARD;
        }

        /// <summary>
        /// Same flow as Imperial_Click, but with METRE, the one value for which
        /// UnitsOfMeasurementChangedHandler ticks metric.
        /// </summary>
        private void Metric_Click(object sender, RoutedEventArgs e)
        {
            ShowMenuOptions = false;
            // Use the MainViewmodel rather than the Settings.  This updates the active model, and sets this value in settings.
            MainViewModel.CurrentUnitsOfMeasurement = UnitOfMeasurement.METRE;
        }

        /// <summary>
        /// Attached to backup, restore and backupRestoreBorder. Hides the Advanced group, the View
        /// items and both third-level groups, leaving Backup/Restore as the only open group.
        /// </summary>
        private void BackupRestoreEnter(object sender, MouseEventArgs e)
        {
            advancedBorder.Visibility = Visibility.Hidden;
            tuning.Visibility = Visibility.Hidden;
            tamperDetection.Visibility = Visibility.Hidden;
            viewBorder.Visibility = Visibility.Hidden;
            video.Visibility = Visibility.Hidden;
            warnings.Visibility = Visibility.Hidden;
            pathMap.Visibility = Visibility.Hidden;
            pathMapBorder.Visibility = Visibility.Hidden;
            enablePathMap.Visibility = Visibility.Hidden;
            resetPathMap.Visibility = Visibility.Hidden;
            measurementUnits.Visibility = Visibility.Hidden;
            measurementUnitsBorder.Visibility = Visibility.Hidden;
            metric.Visibility = Visibility.Hidden;
            imperial.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Attached only to advancedBorder; like BackupRestoreEnter, it hides every group except
        /// its own, Advanced.
        /// </summary>
        private void AdvancedEnter(object sender, MouseEventArgs e)
        {
            backupRestoreBorder.Visibility = Visibility.Hidden;
            backup.Visibility = Visibility.Hidden;
            restore.Visibility = Visibility.Hidden;
            viewBorder.Visibility = Visibility.Hidden;
            video.Visibility = Visibility.Hidden;
            warnings.Visibility = Visibility.Hidden;
            pathMap.Visibility = Visibility.Hidden;
            pathMapBorder.Visibility = Visibility.Hidden;
            enablePathMap.Visibility = Visibility.Hidden;
            resetPathMap.Visibility = Visibility.Hidden;
            measurementUnits.Visibility = Visibility.Hidden;
            measurementUnitsBorder.Visibility = Visibility.Hidden;
            metric.Visibility = Visibility.Hidden;
            imperial.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the path map group and closes its sibling, measurement units, so that at most one
        /// of the two third-level groups shows; the View group around them is left as it is.
        /// </summary>
        private void PathMap_MouseEnter(object sender, MouseEventArgs e)
        {
            measurementUnitsBorder.Visibility = Visibility.Hidden;
            metric.Visibility = Visibility.Hidden;
            imperial.Visibility = Visibility.Hidden;
            pathMapBorder.Visibility = Visibility.Visible;
            enablePathMap.Visibility = Visibility.Visible;
            resetPathMap.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Goes through the property, so PathMapEnabledChangedCallBack moves the tick and a two-way
        /// binding on PathMapEnabled sees the new value.
        /// </summary>
        private void EnablePathMap_Click(object sender, RoutedEventArgs e)
        {
            PathMapEnabled = !PathMapEnabled;
        }

        /// <summary>
        /// Mirror of PathMap_MouseEnter: it closes the path map group and opens the metric/imperial
        /// group.
        /// </summary>
        private void MeasurementUnits_MouseEnter(object sender, MouseEventArgs e)
        {
            pathMapBorder.Visibility = Visibility.Hidden;
            enablePathMap.Visibility = Visibility.Hidden;
            resetPathMap.Visibility = Visibility.Hidden;
            measurementUnitsBorder.Visibility = Visibility.Visible;
            metric.Visibility = Visibility.Visible;
            imperial.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the four View items but leaves their third-level groups as they were; it hides the
        /// Backup/Restore and Advanced groups.
        /// </summary>
        private void View_MouseEnter(object sender, MouseEventArgs e)
        {
            viewBorder.Visibility = Visibility.Visible;
            video.Visibility = Visibility.Visible;
            warnings.Visibility = Visibility.Visible;
            pathMap.Visibility = Visibility.Visible;
            measurementUnits.Visibility = Visibility.Visible;              
            backupRestoreBorder.Visibility = Visibility.Hidden;
            backup.Visibility = Visibility.Hidden;
            restore.Visibility = Visibility.Hidden;
            advancedBorder.Visibility = Visibility.Hidden;
            tuning.Visibility = Visibility.Hidden;
            tamperDetection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides only the Advanced group before showing Backup/Restore; the View items and the
        /// third-level groups are not touched here.
        /// </summary>
        private void BackupRestore_MouseEnter(object sender, MouseEventArgs e)
        {
            advancedBorder.Visibility = Visibility.Hidden;
            tuning.Visibility = Visibility.Hidden;
            tamperDetection.Visibility = Visibility.Hidden;
            backupRestoreBorder.Visibility = Visibility.Visible;
            backup.Visibility = Visibility.Visible;
            restore.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears every group first, including the third-level ones, then shows the Advanced group,
        /// so no other group stays visible.
        /// </summary>
        private void Advanced_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllSubMenus(sender, e);
            advancedBorder.Visibility = Visibility.Visible;
            tuning.Visibility = Visibility.Visible;
            tamperDetection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes both View sub-menus, measurement units and path map. It is attached to video and
        /// warnings, which have no sub-menu of their own.
        /// </summary>
        private void HideViewSubMenus(object sender, MouseEventArgs e)
        {
            pathMapBorder.Visibility = Visibility.Hidden;
            enablePathMap.Visibility = Visibility.Hidden;
            resetPathMap.Visibility = Visibility.Hidden;
            measurementUnitsBorder.Visibility = Visibility.Hidden;
            metric.Visibility = Visibility.Hidden;
            imperial.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Used for MouseLeave on the whole control, for hovering installationSettings, help,
        /// exitTool and backgroundBorder, and as the first step of Advanced_MouseEnter. It leaves
        /// the top-level items and mainGrid alone, so the menu itself stays open.
        /// </summary>
        private void HideAllSubMenus(object sender, MouseEventArgs e)
        {
            measurementUnitsBorder.Visibility = Visibility.Hidden;
            metric.Visibility = Visibility.Hidden;
            imperial.Visibility = Visibility.Hidden;
            viewBorder.Visibility = Visibility.Hidden;
            video.Visibility = Visibility.Hidden;
            warnings.Visibility = Visibility.Hidden;
            pathMap.Visibility = Visibility.Hidden;
            pathMapBorder.Visibility = Visibility.Hidden;
            enablePathMap.Visibility = Visibility.Hidden;
            resetPathMap.Visibility = Visibility.Hidden;
            measurementUnits.Visibility = Visibility.Hidden;
            backupRestoreBorder.Visibility = Visibility.Hidden;
            backup.Visibility = Visibility.Hidden;
            restore.Visibility = Visibility.Hidden;
            advancedBorder.Visibility = Visibility.Hidden;
            tuning.Visibility = Visibility.Hidden;
            tamperDetection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A ZIndex of 0 puts the closed control back at the default stacking level among its
        /// siblings in the parent Panel.
        /// </summary>
        private void Settings_Unchecked(object sender, RoutedEventArgs e)
        {
            mainGrid.Visibility = Visibility.Hidden;
            ShowMenuOptions = false;
            SetValue(Panel.ZIndexProperty, 0);
        }

        /// <summary>
        /// A ZIndex of 999 draws the open menu above sibling elements with a lower ZIndex in the
        /// parent Panel, so the expanded grid is not covered by them.
        /// </summary>
        private void Settings_Checked(object sender, RoutedEventArgs e)
        {
            mainGrid.Visibility = Visibility.Visible;
            ShowMenuOptions = true;
            SetValue(Panel.ZIndexProperty, 999);
        }

        /// <summary>
        /// Reads the current value from MainViewModel instead of from the event, so it also works
        /// when called with null; any value other than METRE ticks imperial. For example, METRE
        /// gives metric Visible and imperial Collapsed.
        /// </summary>
        private void UnitsOfMeasurementChangedHandler(UnitsOfMeasurementChangedEvent evt)
        {
            if (metric != null)
            {
                if (MainViewModel.CurrentUnitsOfMeasurement == UnitOfMeasurement.METRE)
                {
                    metric.TickVisibility = System.Windows.Visibility.Visible;
                    imperial.TickVisibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    metric.TickVisibility = System.Windows.Visibility.Collapsed;
                    imperial.TickVisibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Only an event with Show set to true closes the menu; an event with Show set to false
        /// leaves the menu as it is.
        /// </summary>
        private void ModalDisplayChangedHandler(ModalDialogEvent evt)
        {
            if (evt.Show && settings != null)
            {
                settings.IsChecked = false;
            }
        }

        /// <summary>
        /// Has no null check of its own; it is reached from the callback only once settings is set,
        /// and from the end of OnApplyTemplate.
        /// </summary>
        private void TamperAlertsEnabledChangedHandler(bool enabled)
        {
            if (enabled)
            {
                tamperDetection.TickVisibility = Visibility.Visible;
            }
            else
            {
                tamperDetection.TickVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same pattern as TamperAlertsEnabledChangedHandler, applied to the path map enable item.
        /// </summary>
        private void PathMapEnabledChangedHandler(bool enabled)
        {
            if (enabled)
            {
               enablePathMap.TickVisibility = Visibility.Visible;
            }
            else
            {
                enablePathMap.TickVisibility = Visibility.Collapsed;
            }
        }
    }
}
