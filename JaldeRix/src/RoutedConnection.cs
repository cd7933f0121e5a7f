/*
 * A WPF panel for the routed connection type. The user picks a saved endpoint, browses its device
 * groups and devices through an EMAPIHelper, and connects through a tool server that is started
 * for the chosen device. The constructor looks up named elements in the dialog's data template,
 * wires their events and binds three observable collections to them. Control runs from the
 * endpoint combo box, to Next (which loads the groups tree), to a group (whose devices are polled
 * every ten seconds by a DispatcherTimer), to a device (which lets Validate pass), and then to
 * Connect. A separate configuration pane edits the endpoint list in place: a snapshot list lets
 * Close discard the edits, and Save writes them to RecentConnectionCache. Background calls run on
 * the thread pool, and their continuations run on the captured UI synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using JaldeRix.Commands;
using JaldeRix.EstateManager;
using Microsoft.Win32;

namespace JaldeRix
{
    public class RoutedConnection : ConnectionType
    {
        #region Constants
        /// <summary>
        /// Each constant is the element name the constructor looks up in DialogTemplate, so these
        /// strings and the names in the template must stay in step.
        /// </summary>
        const string RoutedConnectionContentName = "RoutedConnectionContent";
        const string RoutedConnectionComboboxName = "RoutedConnectionComboBox";
        const string RoutedConnectionComboBoxNoItemsTextName = "RoutedConnectionComboBoxNoItemsText";
        const string RoutedConnectionDevicesContentName = "RoutedConnectionDevicesContent";
        const string RoutedConnectionOptionsTreeName = "RoutedConnectionOptions";
        const string RoutedConnectionDevicesListName = "RoutedConnectionDevices";
        const string RoutedConnectionNoDevicesTextName = "RoutedConnectionNoDevicesMessage";
        const string RoutedConnectionConfigurationButtonName = "RoutedConnectionConfigurationButton";
        const string RoutedConnectionConfigurationContentName = "RoutedConnectionConfigurationContent";
        const string RoutedConnectionConfigurationCloseButtonName = "RoutedConnectionConfigurationClose";
        const string RoutedConnectionConfgurationEndPointListName = "RoutedConnectionConfigurationList";
        const string RoutedConnectionConfigurationHasItemsContainerName = "RoutedConnectionConfigurationHasItemsContainer";
        const string RoutedConnectionConfigurationAddressTextBoxName = "RoutedConnectionConfigurationAddress";
        const string RoutedConnectionConfigurationPortTextBoxName = "RoutedConnectionConfigurationPort";
        const string RoutedConnectionConfigurationApiKeyTextBoxName = "RoutedConnectionConfigurationApiKey";
        const string RoutedConnectionConfigurationImportButtonName = "RoutedConnectionConfigurationImport";
        const string RoutedConnectionConfigurationAddButtonName = "RoutedConnectionConfigurationAdd";
        const string RoutedConnectionConfigurationSaveButtonName = "RoutedConnectionConfigurationSave";
        const string RoutedConnectionNextButtonName = "RoutedConnectionNextButton";
        const string RoutedConnectionErrorIndicatorName = "RoutedConnectionErrorIndicator";
        const string RoutedConnectionSpinnerName = "RoutedConnectionSpinner";
        const string RoutedConnectionStatusTextName = "RoutedConnectionMessage";
        const string RoutedConnectionDevicesSpinnerName = "RoutedConnectionDevicesSpinner";
        #endregion

        #region Element members
        /// <summary>
        /// Element references are resolved once, in the constructor, and are held for the object's
        /// lifetime.
        /// </summary>
        readonly Grid routedConnectionContent;
        readonly ComboBox routedConnectionCombobox;
        readonly StackPanel routedConnectionComboBoxNoItemsText;
        readonly Grid routedConnectionDevicesContent;
        readonly TreeView routedConnectionOptionsTree;
        readonly ListBox routedConnectionDevicesList;
        readonly TextBlock routedConnectionNoDevicesText;
        readonly Button routedConnectionConfigurationButton;
        readonly Grid routedConnectionConfigurationContent;
        readonly Button routedConnectionConfigurationCloseButton;
        readonly ListBox routedConnectionConfigurationEndPointList;
        readonly Grid routedConnectionConfigurationHasItemsContainer;
        readonly TextBox routedConnectionConfigurationAddressTextBox;
        readonly TextBox routedConnectionConfigurationPortTextBox;
        readonly TextBox routedConnectionConfigurationApiKeyTextBox;
        readonly Button routedConnectionConfigurationImportButton;
        readonly Button routedConnectionConfigurationAddButton;
        readonly Button routedConnectionConfigurationSaveButton;
        readonly Button routedConnectionNextButton;
        readonly TextBlock routedConnectionErrorIndicator;
        readonly WaitSpinner routedConnectionSpinner;
        readonly TextBlock routedConnectionStatusText;
        readonly WaitSpinner routedConnectionDevicesSpinner;
        #endregion

        #region Private members
        /// <summary>
        /// Backing field for IsChosenType.
        /// </summary>
        bool isChosenType;
        /// <summary>
        /// True only while Connect(string, Action&lt;Connection&gt;) is waiting on its background
        /// call. RoutedConnectionSelectionChanged checks it so that it leaves the status, the
        /// device pane and Address alone during an automatic connect.
        /// </summary>
        bool autoConnect;
        /// <summary>
        /// Snapshot of AvailableRoutedConnections, taken after a cache load and on Save, that
        /// CloseConfigurationWithoutSaving restores from. It holds references to the same endpoint
        /// objects, so restoring it undoes additions and removals, while changes made on an
        /// endpoint object itself are shared with the snapshot.
        /// </summary>
        List<RoutedConnectionEndPoint> tempRoutedConnections;
        /// <summary>
        /// The device poll timer. At most one is live, because each new load stops and replaces it;
        /// null means no polling.
        /// </summary>
        DispatcherTimer updateDevicesTimer;
        /// <summary>
        /// Backing field for Address. It starts empty, which makes SelectFirstRoutedConnection fall
        /// back to the first endpoint.
        /// </summary>
        string address = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// The three collection properties are auto-properties with no change notification of their
        /// own. The bindings below are created while they are still null, and the
        /// NotifyPropertyChanged calls made after they are filled are what let the controls pick
        /// them up.
        /// </summary>
        public RoutedConnection(PritaraDialog dialog, ContentPresenter contentPresenter, Action<bool> isBusyCallback, Action<bool> canConnectCallback)
            : base(dialog, contentPresenter, isBusyCallback, canConnectCallback)
        {

            routedConnectionContent = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionContentName, contentPresenter);

            routedConnectionCombobox = (ComboBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionComboboxName, contentPresenter);
            // The combo box lists AvailableRoutedConnections, and every selection change runs
            // RoutedConnectionSelectionChanged.
            routedConnectionCombobox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AvailableRoutedConnections") { Source = this });
            routedConnectionCombobox.SelectionChanged += new SelectionChangedEventHandler(RoutedConnectionCombobox_SelectionChanged);

            routedConnectionComboBoxNoItemsText = (StackPanel)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionComboBoxNoItemsTextName, contentPresenter);

            routedConnectionDevicesContent = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionDevicesContentName, contentPresenter);
            // The device pane stays hidden until LoadDeviceGroups succeeds.
            routedConnectionDevicesContent.Visibility = Visibility.Collapsed;

            routedConnectionOptionsTree = (TreeView)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionOptionsTreeName, contentPresenter);
            // The groups tree shows RoutedDeviceGroups, and picking a node starts polling devices
            // for that group.
            routedConnectionOptionsTree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RoutedDeviceGroups") { Source = this });
            routedConnectionOptionsTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(RoutedConnectionOptions_SelectedItemChanged);

            routedConnectionDevicesList = (ListBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionDevicesListName, contentPresenter);
            routedConnectionDevicesList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RoutedDevices") { Source = this });
            routedConnectionDevicesList.SelectionChanged += new SelectionChangedEventHandler(RoutedConnectionDevices_SelectionChanged);

            routedConnectionConfigurationButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationButtonName, contentPresenter);
            routedConnectionConfigurationButton.Click += new RoutedEventHandler(RoutedConnectionConfigurationButton_Click);

            routedConnectionConfigurationContent = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationContentName, contentPresenter);
            routedConnectionConfigurationContent.Visibility = Visibility.Collapsed;

            routedConnectionConfigurationCloseButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationCloseButtonName, contentPresenter);
            routedConnectionConfigurationCloseButton.Click += new RoutedEventHandler(RoutedConnectionConfigurationClose_Click);

            routedConnectionConfigurationEndPointList = (ListBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfgurationEndPointListName, contentPresenter);
            // The configuration list is bound to the same collection as the combo box, so adding,
            // importing or deleting an endpoint in the configuration pane changes the combo box
            // items at once.
            routedConnectionConfigurationEndPointList.SetBinding(ListBox.ItemsSourceProperty, new Binding("AvailableRoutedConnections") { Source = this, Mode = BindingMode.TwoWay });
            routedConnectionConfigurationEndPointList.SelectionChanged += new SelectionChangedEventHandler(RoutedConnectionConfigurationList_SelectionChanged);

            routedConnectionConfigurationHasItemsContainer = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationHasItemsContainerName, contentPresenter);

            routedConnectionConfigurationAddressTextBox = (TextBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationAddressTextBoxName, contentPresenter);
            routedConnectionConfigurationPortTextBox = (TextBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationPortTextBoxName, contentPresenter);
            routedConnectionConfigurationApiKeyTextBox = (TextBox)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationApiKeyTextBoxName, contentPresenter);

            // Each text box revalidates its own field on every edit and then recomputes the Save
            // button state across all endpoints.
            routedConnectionConfigurationAddressTextBox.TextChanged += new TextChangedEventHandler(RoutedConnectionConfigurationAddress_TextChanged);
            routedConnectionConfigurationPortTextBox.TextChanged += new TextChangedEventHandler(RoutedConnectionConfigurationPort_TextChanged);
            routedConnectionConfigurationApiKeyTextBox.TextChanged += new TextChangedEventHandler(RoutedConnectionConfigurationApiKey_TextChanged);

            routedConnectionConfigurationImportButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationImportButtonName, contentPresenter);
            routedConnectionConfigurationImportButton.Click +=new RoutedEventHandler(RoutedConnectionConfigurationImport_Click);

            routedConnectionConfigurationAddButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationAddButtonName, contentPresenter);
            routedConnectionConfigurationAddButton.Click += new RoutedEventHandler(RoutedConnectionConfigurationAdd_Click);

            routedConnectionConfigurationSaveButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionConfigurationSaveButtonName, contentPresenter);
            routedConnectionConfigurationSaveButton.Click += new RoutedEventHandler(RoutedConnectionConfigurationSave_Click);

            routedConnectionErrorIndicator = (TextBlock)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionErrorIndicatorName, contentPresenter);
            routedConnectionErrorIndicator.Visibility = Visibility.Collapsed;

            routedConnectionSpinner = (WaitSpinner)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionSpinnerName, contentPresenter);
            routedConnectionSpinner.Visibility = Visibility.Collapsed;

            routedConnectionNoDevicesText = (TextBlock)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionNoDevicesTextName, contentPresenter);
            routedConnectionNoDevicesText.Visibility = Visibility.Collapsed;

            routedConnectionStatusText = (TextBlock)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionStatusTextName, contentPresenter);
            routedConnectionStatusText.Visibility = Visibility.Collapsed;

            routedConnectionNextButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionNextButtonName, contentPresenter);
            // Next stays disabled until an endpoint is selected.
            routedConnectionNextButton.IsEnabled = false;
            routedConnectionNextButton.Click += new RoutedEventHandler(RoutedConnectionNextButton_Click);

            routedConnectionDevicesSpinner = (WaitSpinner)VisualTreeUtilities.GetElementFromDataTemplate(DialogTemplate, RoutedConnectionDevicesSpinnerName, contentPresenter);
            routedConnectionDevicesSpinner.Visibility = Visibility.Collapsed;

            AvailableRoutedConnections = new ObservableCollection<RoutedConnectionEndPoint>();
            RoutedDeviceGroups = new ObservableCollection<EMGroup>();
            RoutedDevices = new ObservableCollection<EMDevice>();

            // Needs the collections and the configuration list created above, because it fills
            // AvailableRoutedConnections, sets the list's SelectedIndex and takes the snapshot.
            LoadConnectionsFromCache();

            // Going through the setter runs its hidden-state branch, which collapses the content,
            // clears the status and leaves no timer running.
            IsChosenType = false;
            NotifyPropertyChanged("IsChosenType");

            // Shows the configuration editor fields only if the cache produced at least one
            // endpoint.
            UpdateConfigurationVisualState();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Shared by the combo box and the configuration list. Editing it changes both views.
        /// </summary>
        public ObservableCollection<RoutedConnectionEndPoint> AvailableRoutedConnections { get; set; }
        /// <summary>
        /// Top-level groups from the address book, plus the Id 0 entry for orphaned devices that
        /// LoadDeviceGroups appends.
        /// </summary>
        public ObservableCollection<EMGroup> RoutedDeviceGroups { get; set; }
        /// <summary>
        /// Devices of the selected group, merged by Serial on each poll.
        /// </summary>
        public ObservableCollection<EMDevice> RoutedDevices { get; set; }

        /// <summary>
        /// Setting Address also selects the first combo box item whose Address matches exactly
        /// (case-sensitive), or clears the selection when none matches, and then reports Validate
        /// to CanConnectCallback. When two endpoints share an address, the first one wins.
        /// </summary>
        public override string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;

                var availableConnection = routedConnectionCombobox.Items.Cast<RoutedConnectionEndPoint>().FirstOrDefault(c => c.Address == value);
                routedConnectionCombobox.SelectedItem = availableConnection;

                CanConnectCallback(Validate());
            }
        }
        /// <summary>
        /// Reads the selected endpoint's port as text, or an empty string with no selection.
        /// Setting it always throws, because the port comes only from the endpoint.
        /// </summary>
        public override string Port
        {
            get
            {
                RoutedConnectionEndPoint selected = routedConnectionCombobox.SelectedItem as RoutedConnectionEndPoint;
                return selected == null ? string.Empty : selected.Port.ToString();
            }
            set
            {
                throw new InvalidOperationException("Port cannot be set on this connection type");
            }
        }

        /// <summary>
        /// Both accessors throw, since this connection type has no baud rate.
        /// </summary>
        public override int BaudRate
        {
            get { throw new InvalidOperationException("Baud rate not supported on this connection type"); }
            set { throw new InvalidOperationException("Baud rate not supported on this connection type"); }
        }

        public override ConnectionMode Mode
        {
            get { return ConnectionMode.ROUTED; }
        }

        /// <summary>
        /// Choosing this type shows the panel, rebuilds the endpoint list from the cache file,
        /// restores a selection and reports validity. Deselecting hides every pane, clears the
        /// status and stops and drops the poll timer, so no device refresh runs while the type is
        /// not chosen.
        /// </summary>
        public override bool IsChosenType
        {
            get { return isChosenType; }
            set
            {
                isChosenType = value;
                if (isChosenType)
                {
                    routedConnectionContent.Visibility = Visibility.Visible;
                    routedConnectionNextButton.Visibility = Visibility.Visible;

                    // Clearing and refilling the collection drops the combo box selection.
                    // SelectFirstRoutedConnection then reselects by Address, or picks index 0.
                    LoadConnectionsFromCache();
                    SelectFirstRoutedConnection();
                    CanConnectCallback(Validate());
                }
                else
                {
                    routedConnectionContent.Visibility = Visibility.Collapsed;
                    routedConnectionDevicesContent.Visibility = Visibility.Collapsed;
                    routedConnectionNextButton.Visibility = Visibility.Collapsed;

                    SetRoutedConnectionStatus(false, string.Empty, false, false);

                    if (updateDevicesTimer != null)
                    {
                        updateDevicesTimer.Stop();
                        updateDevicesTimer = null;
                    }
                }
                NotifyPropertyChanged("IsChosenType");
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// While the configuration pane is open, closing acts as Cancel for that pane: the snapshot
        /// is restored and the dialog stays open. Only otherwise does the base close run.
        /// </summary>
        public override void CloseDialog()
        {
            if (routedConnectionConfigurationContent.Visibility == Visibility.Visible)
            {
                CloseConfigurationWithoutSaving();
            }
            else
            {
                base.CloseDialog();
            }
        }
        /// <summary>
        /// True only when all three hold: the device pane is shown, a device is selected and the
        /// configuration pane is hidden. For example, after Next succeeds and a poll auto-selects a
        /// connected device, it returns true; opening configuration makes it false again.
        /// </summary>
        public override bool Validate()
        {
            return 
                routedConnectionDevicesContent.Visibility == Visibility.Visible &&
                routedConnectionDevicesList.SelectedItem != null && 
                routedConnectionConfigurationContent.Visibility != Visibility.Visible;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Stops polling first so that a tick cannot reload the list mid-connect. It then asks the
        /// helper to start a tool server for the selected device's FriendlySerial, connects to the
        /// IP and port that come back, and stamps the endpoint's address, port and key onto the
        /// connection. It relies on Validate having passed, so that a device and an endpoint are
        /// selected.
        /// </summary>
        internal override Connection Connect()
        {
            if (updateDevicesTimer != null)
            {
                updateDevicesTimer.Stop();
                updateDevicesTimer = null;
            }

            EMDevice selected = routedConnectionDevicesList.SelectedItem as EMDevice;
            EMAPIHelper helper = CreateAPIHelper();
            // Clears any earlier error before the attempt.
            SetRoutedConnectionStatus(false, string.Empty, false, false);
            try
            {
                EMToolConnection toolConnection = helper.StartToolServer(selected.FriendlySerial);
                Connection c = ConnectionManager.Instance.Connect(toolConnection.IPAddress, toolConnection.Port);
                RoutedConnectionEndPoint routedConnection = routedConnectionCombobox.SelectedItem as RoutedConnectionEndPoint;

                c.EstateManagerAddress = routedConnection.Address;
                c.EstateManagerPort = routedConnection.Port;
                c.EstateManagerAPIKey = routedConnection.APIKey;

                return c;
            }
            catch
            {
                CanConnectCallback(Validate());
                throw;
            }
        }

        /// <summary>
        /// Automatic connect for a known serial. It marks the dialog busy and sets autoConnect so
        /// that selection changes do not reset the panel meanwhile. With no endpoint selected it
        /// fails at once with callback(null). On success only the callback runs and the busy flag
        /// stays set; each failure path clears busy, shows the failure text and passes null.
        /// </summary>
        internal override void Connect(string friendlySerial, Action<Connection> callback)
        {
            IsBusyCallback(true);
            autoConnect = true;
            var selectedEndPoint = routedConnectionCombobox.SelectedItem as RoutedConnectionEndPoint;
            if (selectedEndPoint == null)
            {
                IsBusyCallback(false);
                autoConnect = false;
                SetRoutedConnectionStatus(true, Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED, true, false);
                callback(null);
                return;
            }
            EMAPIHelper helper = CreateAPIHelper();

            // FromCurrentSynchronizationContext captures the calling thread's context, so this
            // must be called on the UI thread for the continuation to touch controls.
            Task.Factory
                .StartNew(() => helper.StartToolServer(friendlySerial))
                .ContinueWith(t =>
                {
                    autoConnect = false;
                    // A fault in StartToolServer and a fault in ConnectionManager.Connect end the
                    // same way: busy is cleared, the status shows the failure and callback(null)
                    // is called.
                    if (t.Status == TaskStatus.Faulted)
                    {
                        IsBusyCallback(false);
                        SetRoutedConnectionStatus(true, Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED, true, false);
                        callback(null);
                    }
                    else
                    {
                        try
                        {
                            EMToolConnection toolConnection = t.Result;
                            Connection c = ConnectionManager.Instance.Connect(toolConnection.IPAddress, toolConnection.Port);
                            callback(c);
                        }
                        catch
                        {
                            IsBusyCallback(false);
                            SetRoutedConnectionStatus(true, Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED, true, false);
                            callback(null);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Only stops the timer and keeps the reference. Later paths that find it non-null stop it
        /// again and null it.
        /// </summary>
        internal override void ConnectionComplete()
        {
            if (updateDevicesTimer != null)
            {
                updateDevicesTimer.Stop();
            }
        }

        /// <summary>
        /// When enabled, Next comes back only if an endpoint is selected; when disabled, it is
        /// forced off.
        /// </summary>
        internal override void SetEnabledState(bool enabled)
        {
            routedConnectionCombobox.IsEnabled = enabled;
            routedConnectionConfigurationButton.IsEnabled = enabled;
            routedConnectionOptionsTree.IsEnabled = enabled;
            routedConnectionDevicesList.IsEnabled = enabled;

            if (enabled)
            {
                routedConnectionNextButton.IsEnabled = routedConnectionCombobox.SelectedItem != null;
            }
            else
            {
                routedConnectionNextButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Resets the panel as if the endpoint selection had just changed: polling stops, the
        /// device pane hides and Next returns.
        /// </summary>
        internal override void SetDisconnectedState()
        {
            RoutedConnectionSelectionChanged();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Rebuilds the endpoint list from the cache file's EstateManager entries and gives each
        /// one a Delete command bound to itself. With no cache file the list stays empty. Either
        /// way the snapshot is then retaken and the change is announced.
        /// </summary>
        void LoadConnectionsFromCache()
        {
            AvailableRoutedConnections.Clear();

            if (File.Exists(RecentConnectionCache.Filename))
            {
                var cache = RecentConnectionCache.Load();

                foreach (var estateManager in cache.Where(c => c.Type == RecentConnection.ConnectionType.EstateManager))
                {
                    var endPoint =
                        new RoutedConnectionEndPoint
                        {
                            Address = estateManager.Address,
                            Port = estateManager.Port,
                            APIKey = estateManager.APIKey,
                            Type = RecentConnection.ConnectionType.EstateManager
                        };

                    // endPoint is declared inside the loop, so each command captures and deletes
                    // its own entry.
                    endPoint.Delete = new DelegateCommand((o) => DeleteAvailableConnection(endPoint), (o) => true);

                    AvailableRoutedConnections.Add(endPoint);
                }

                if (AvailableRoutedConnections.Count > 0)
                {
                    // Selecting the first entry makes the configuration editor show it.
                    routedConnectionConfigurationEndPointList.SelectedIndex = 0;
                }
            }

            tempRoutedConnections = new List<RoutedConnectionEndPoint>(AvailableRoutedConnections);

            NotifyPropertyChanged("AvailableRoutedConnections");
        }
        /// <summary>
        /// Each call replaces any timer with a new 10-second one whose tick calls this method again
        /// with updateExisting true, so the group's devices refresh until something stops the
        /// timer. The first load clears the list and shows the devices spinner; refreshes keep the
        /// list and merge into it. A group Id of 0 fetches orphaned devices instead of a group's
        /// members.
        /// </summary>
        void LoadDevicesForSelectedGroup(EMGroup selectedGroup, bool updateExisting = false)
        {
            if (updateDevicesTimer != null)
            {
                updateDevicesTimer.Stop();
                updateDevicesTimer = null;
            }

            // With a null group the old timer is already stopped, so nothing polls.
            if (selectedGroup == null)
            {
                return;
            }

            updateDevicesTimer = new DispatcherTimer();
            updateDevicesTimer.Interval = new TimeSpan(0,0,10);
            updateDevicesTimer.Tick += (s, e) => LoadDevicesForSelectedGroup(selectedGroup, true);
            updateDevicesTimer.Start();
            // Captures this load's timer so the continuation can tell whether a newer load, or a
            // stop, has happened since.
            var loadTimer = updateDevicesTimer;

            if (!updateExisting)
            {
                routedConnectionNoDevicesText.Visibility = Visibility.Collapsed;
                routedConnectionDevicesSpinner.Visibility = Visibility.Visible;

                RoutedDevices.Clear();
            }

            EMAPIHelper helper = CreateAPIHelper();
            
            // The fetch runs on the default scheduler with LongRunning, and the result is applied
            // on the UI context.
            Task.Factory.StartNew(() => selectedGroup.Id == 0 ? helper.GetOrphanedDevices() : helper.GetDevicesInGroup(selectedGroup.Id), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ContinueWith(t =>
                {
                    // A result from a load that has since been replaced or stopped is dropped.
                    if (loadTimer != updateDevicesTimer) return;
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        // Merge by Serial: existing devices get IsConnected and DeviceState
                        // updated in place, and new ones are appended. Devices missing from a
                        // refresh are kept, since only the first load clears. Example: the list
                        // holds A (not connected) and B, and the result is A (connected) and C, so
                        // A is updated, C is added and B stays.
                        foreach (EMDevice device in t.Result)
                        {
                            var existingDevice = RoutedDevices.FirstOrDefault(d => d.Serial == device.Serial);
                            if (existingDevice != null)
                            {
                                existingDevice.IsConnected = device.IsConnected;
                                existingDevice.DeviceState = device.DeviceState;
                            }
                            else
                            {
                                RoutedDevices.Add(device);
                            }
                        }
                    }

                    // Runs even when the fetch faulted, so a failed first load ends with the
                    // spinner hidden and the no-devices text shown.
                    routedConnectionDevicesSpinner.Visibility = Visibility.Collapsed;
                    routedConnectionNoDevicesText.Visibility = RoutedDevices.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

                    NotifyPropertyChanged("RoutedDevices");

                    // After each load the selection is either a connected device or nothing. With
                    // any connected device, an empty or not-connected selection moves to the first
                    // connected one; with none connected, the selection is cleared.
                    if (RoutedDevices.Any(d=>d.IsConnected))
                    {
                        if (routedConnectionDevicesList.SelectedIndex < 0 || !(routedConnectionDevicesList.SelectedItem as EMDevice).IsConnected)
                        {
                            routedConnectionDevicesList.SelectedIndex = routedConnectionDevicesList.Items.IndexOf(RoutedDevices.First(d=>d.IsConnected));
                        }
                    }
                    else
                    {
                        routedConnectionDevicesList.SelectedIndex = -1;
                    }

                    
                }, TaskScheduler.FromCurrentSynchronizationContext());

        }
        /// <summary>
        /// Stops polling on every endpoint change. Unless an automatic connect is running, it
        /// returns to the endpoint step: status cleared, device pane hidden, Next shown and enabled
        /// only with a selection. It also copies the selected address into Address, whose setter
        /// re-reports validity.
        /// </summary>
        void RoutedConnectionSelectionChanged()
        {
            if (updateDevicesTimer != null)
            {
                updateDevicesTimer.Stop();
                updateDevicesTimer = null;
            }

            if (!autoConnect)
            {
                SetRoutedConnectionStatus(false, string.Empty, false, false);

                routedConnectionDevicesContent.Visibility = Visibility.Collapsed;
                routedConnectionNextButton.Visibility = Visibility.Visible;

                if (routedConnectionCombobox.SelectedItem == null)
                {
                    routedConnectionNextButton.IsEnabled = false;
                }
                else
                {
                    routedConnectionNextButton.IsEnabled = true;
                    Address = (routedConnectionCombobox.SelectedItem as RoutedConnectionEndPoint).Address;
                }
            }

            // The no-items hint shows whenever nothing is selected, including during an automatic
            // connect.
            routedConnectionComboBoxNoItemsText.Visibility = routedConnectionCombobox.SelectedIndex < 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fetches the address book on the thread pool while the dialog is busy and the spinner
        /// shows. A fault, a null result or null Children shows an error and clears busy. Success
        /// fills the groups tree, appends the orphaned-devices group, swaps Next for the device
        /// pane and selects the first group.
        /// </summary>
        void LoadDeviceGroups()
        {
            IsBusyCallback(true);
            SetRoutedConnectionStatus(true, "Gathering device groups...", false, true);
            EMAPIHelper helper = CreateAPIHelper();

            // Cleared before the fetch so that groups from an earlier endpoint are not shown while
            // waiting.
            RoutedDeviceGroups.Clear();
            Task
                .Factory
                .StartNew(() => helper.GetAddressBook())
                .ContinueWith(t =>
                {
                    if (t.IsFaulted || t.Result == null || t.Result.Children == null)
                    {
                        // A task fault arrives as an AggregateException. The inner exception is
                        // unwrapped when there is one, and only an UnauthorizedAccessException has
                        // its own message shown.
                        if (t.IsFaulted && (t.Exception.InnerException ?? t.Exception) is UnauthorizedAccessException)
                        {
                            SetRoutedConnectionStatus(true, (t.Exception.InnerException ?? t.Exception).Message, true, false);
                        }
                        else
                        {
                            SetRoutedConnectionStatus(true, "Unable to gather device groups", true, false);
                        }

                        IsBusyCallback(false);
                        return;
                    }

                    foreach (var child in t.Result.Children)
                    {
                        // Copies only Id, Name and Children, with a null Children list replaced by
                        // an empty one.
                        RoutedDeviceGroups.Add(new EMGroup{ Children = new List<EMGroup>(child.Children ?? new List<EMGroup>()), Id = child.Id, Name = child.Name});
                    }
                    
                    // Id 0 is the value LoadDevicesForSelectedGroup treats as orphaned devices.
                    RoutedDeviceGroups.Add(new EMGroup {Id = 0, Name = "Orphaned Devices"});

                    routedConnectionNextButton.Visibility = Visibility.Collapsed;
                    routedConnectionDevicesContent.Visibility = Visibility.Visible;
                    SetRoutedConnectionStatus(false, string.Empty, false, false);
                    IsBusyCallback(false);

                    NotifyPropertyChanged("RoutedDeviceGroups");

                    
                    // ContainerFromItem returns null for items whose container is not generated
                    // yet, and those are skipped. The first generated container is selected, which
                    // fires SelectedItemChanged and starts the device load, and every generated
                    // container is expanded.
                    if (routedConnectionOptionsTree.HasItems)
                    {
                        bool selectedFirstItem = false;
                        foreach (var item in routedConnectionOptionsTree.Items)
                        {
                            var container = (TreeViewItem)routedConnectionOptionsTree.ItemContainerGenerator.ContainerFromItem(item);
                            if (container != null)
                            {
                                if (!selectedFirstItem)
                                {
                                    container.IsSelected = true;
                                    selectedFirstItem = true;
                                }

                                container.IsExpanded = true;
                            }
                        }
                    }

                    // Validity is still false here until the device load selects a connected
                    // device.
                    CanConnectCallback(Validate());
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The message text is always set. With display false, all three status elements hide
        /// whatever the other flags say. Errors use (true, message, true, false) and progress uses
        /// (true, message, false, true).
        /// </summary>
        void SetRoutedConnectionStatus(bool display, string message, bool displayErrorIndicator, bool displaySpinner)
        {
            routedConnectionStatusText.Text = message;
            if (display)
            {
                routedConnectionErrorIndicator.Visibility = displayErrorIndicator ? Visibility.Visible : Visibility.Collapsed;
                routedConnectionSpinner.Visibility = displaySpinner ? Visibility.Visible : Visibility.Collapsed;
                routedConnectionStatusText.Visibility = Visibility.Visible;
            }
            else
            {
                routedConnectionErrorIndicator.Visibility = Visibility.Collapsed;
                routedConnectionSpinner.Visibility = Visibility.Collapsed;
                routedConnectionStatusText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the helper from the combo box's selected endpoint. It needs a selection and a
        /// port string that int.Parse accepts.
        /// </summary>
        EMAPIHelper CreateAPIHelper()
        {
            RoutedConnectionEndPoint selected = routedConnectionCombobox.SelectedItem as RoutedConnectionEndPoint;
            return new EMAPIHelper(selected.Address, int.Parse(selected.Port), selected.APIKey);
        }

        /// <summary>
        /// Restores the endpoint list from the snapshot. It then reselects the earlier combo box
        /// item, since Clear dropped the selection, and returns to the endpoint step.
        /// </summary>
        void CloseConfigurationWithoutSaving()
        {
            var existing = routedConnectionCombobox.SelectedItem;
            AvailableRoutedConnections.Clear();
            foreach (var endPoint in tempRoutedConnections)
            {
                AvailableRoutedConnections.Add(endPoint);
            }

            // The reselect only works if that item is in the snapshot. Otherwise the selection
            // stays empty and SelectFirstRoutedConnection fills it.
            if (existing != null)
            {
                routedConnectionCombobox.SelectedItem = existing;
            }

            CloseRoutedConnectionConfiguration();
        }
        /// <summary>
        /// Returns to the endpoint step with the device pane hidden, so the user must press Next
        /// again to reload groups.
        /// </summary>
        void CloseRoutedConnectionConfiguration()
        {
            routedConnectionDevicesContent.Visibility = Visibility.Collapsed;

            SelectFirstRoutedConnection();
            
            routedConnectionNextButton.IsEnabled = routedConnectionCombobox.SelectedItem != null;
            routedConnectionNextButton.Visibility = Visibility.Visible;

            routedConnectionConfigurationContent.Visibility = Visibility.Collapsed;

            SetRoutedConnectionStatus(false, string.Empty, false, false);

            CanConnectCallback(Validate());
        }
        /// <summary>
        /// Acts only when there are endpoints and none is selected. An empty Address selects index
        /// 0; otherwise the address is matched case-insensitively, so an Address of "SERVER1"
        /// selects an endpoint stored as "server1". With no match, both the selection and Address
        /// are cleared.
        /// </summary>
        void SelectFirstRoutedConnection()
        {
            if (AvailableRoutedConnections.Count > 0 && routedConnectionCombobox.SelectedItem == null)
            {
                if (string.IsNullOrEmpty(Address))
                {
                    routedConnectionCombobox.SelectedIndex = 0;
                }
                else
                {
                    var existingEndPoint = AvailableRoutedConnections.FirstOrDefault(ep => ep.Address.ToLower() == Address.ToLower());
                    if (existingEndPoint == null)
                    {
                        routedConnectionCombobox.SelectedIndex = -1;
                        Address = string.Empty;
                    }
                    else
                    {
                        routedConnectionCombobox.SelectedValue = existingEndPoint;
                    }
                }
            }

            routedConnectionComboBoxNoItemsText.Visibility = routedConnectionCombobox.SelectedIndex < 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Removes the endpoint if present, recomputes Save over the rest, toggles the editor
        /// fields and selects the first remaining entry. The removal reaches the cache only on
        /// Save; Close restores it from the snapshot.
        /// </summary>
        void DeleteAvailableConnection(object routedConnectionEndPoint)
        {
            var connection = routedConnectionEndPoint as RoutedConnectionEndPoint;
            if (AvailableRoutedConnections.Contains(connection))
            {
                AvailableRoutedConnections.Remove(connection);
            }

            UpdateConfigurationSaveButtonStatus();
            UpdateConfigurationVisualState();
            if (AvailableRoutedConnections.Count > 0)
            {
                routedConnectionConfigurationEndPointList.SelectedIndex = 0;
                routedConnectionConfigurationAddressTextBox.Focus();
                routedConnectionConfigurationAddressTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Hides the editor fields when the list is empty, so they never edit a missing entry.
        /// </summary>
        void UpdateConfigurationVisualState()
        {
            if (AvailableRoutedConnections.Count > 0)
            {
                routedConnectionConfigurationHasItemsContainer.Visibility = Visibility.Visible;
            }
            else
            {
                routedConnectionConfigurationHasItemsContainer.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Marks the Text binding invalid so that WPF shows its error template, with message as the
        /// error content. It relies on the text box's Text having a binding; the rule passed in
        /// only labels the error.
        /// </summary>
        void SetErrorStateOnTextBox(TextBox textBox, ValidationRule validationRule, string message)
        {
            ValidationError validationError = new ValidationError(validationRule, textBox.GetBindingExpression(TextBox.TextProperty));
            validationError.ErrorContent = message;
            Validation.MarkInvalid(textBox.GetBindingExpression(TextBox.TextProperty), validationError);
        }
        /// <summary>
        /// Removes a mark made by SetErrorStateOnTextBox from the same binding.
        /// </summary>
        void ClearErrorStateOnTextBox(TextBox textBox)
        {
            Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
        }

        bool ValidateAddress(string inputString, out string failMessage)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                failMessage = "Address must not be empty";
                return false;
            }

            bool hostIsValidIP = false;
            bool hostIsValidDns = false;

            if (inputString.Count(c => c == '.') == 3)
            {
                var hostNameType = Uri.CheckHostName(inputString);
                hostIsValidIP = hostNameType == UriHostNameType.IPv4 || hostNameType == UriHostNameType.IPv6;
            }

            hostIsValidDns = Uri.CheckHostName(inputString) == UriHostNameType.Dns;

            if (!(hostIsValidIP || hostIsValidDns))
            {
                failMessage = "Address must a valid IP or hostname";
                return false;
            }

            failMessage = string.Empty;
            return true;
        }
        /// <summary>
        /// Accepts whole numbers from 1 to 65535. "0" fails as not positive, "65536" fails the
        /// upper limit, and text that int.TryParse rejects, including values too large for int,
        /// fails as not a number.
        /// </summary>
        bool ValidatePort(string inputString, out string failMessage)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                failMessage = "Port must not be empty";
                return false;
            }

            int port;
            if (!int.TryParse(inputString, out port))
            {
                failMessage = "Port must be a number";
                return false;
            }

            if (port <= 0)
            {
                failMessage = "Port must a positive number";
                return false;
            }

            if (port > 65535)
            {
                failMessage = "Port must be below 65535";
                return false;
            }

            failMessage = string.Empty;
            return true;
        }
        /// <summary>
        /// Checks in order: not empty, exactly 36 characters, no space character. A 36-character
        /// key with one inner space passes the length check and fails the last one.
        /// </summary>
        bool ValidateApiKey(string inputString, out string failMessage)
        {
            if (String.IsNullOrEmpty(inputString))
            {
                failMessage = "API Key must not be empty";
                return false;
            }

            if (inputString.Length != 36)
            {
                failMessage = "API key must be 36 characters long";
                return false;
            }

            if (inputString.Contains(' '))
            {
                failMessage = "API Key must not contains spaces";
                return false;
            }

            failMessage = string.Empty;
            return true;
        }
        /// <summary>
        /// Each call attaches a new ToolTip and replaces the old one.
        /// </summary>
        void SetToolTip(FrameworkElement element, string tooltipMessage)
        {
            ToolTip tooltip = new ToolTip();
            tooltip.Content = tooltipMessage;
            ToolTipService.SetToolTip(element, tooltip);
            ToolTipService.SetIsEnabled(element, true);
        }
        /// <summary>
        /// Only disables the tooltip, which stays attached until SetToolTip replaces it.
        /// </summary>
        void ClearToolTip(FrameworkElement element)
        {
            ToolTipService.SetIsEnabled(element, false);
        }
        /// <summary>
        /// Save is enabled only when every endpoint passes all three checks; an empty list leaves
        /// it enabled. The || stops at an endpoint's first failure, and |= keeps any failure from
        /// earlier endpoints.
        /// </summary>
        void UpdateConfigurationSaveButtonStatus()
        {
            bool connectionsInvalid = false;
            string failMessage;
            foreach (var connection in AvailableRoutedConnections)
            {
                connectionsInvalid |= !ValidateAddress(connection.Address, out failMessage) || !ValidatePort(connection.Port, out failMessage) || !ValidateApiKey(connection.APIKey, out failMessage);
            }
            routedConnectionConfigurationSaveButton.IsEnabled = !connectionsInvalid;
        }
        #endregion

        #region Events
        /// <summary>
        /// Reruns the three field validators so the error marks and Save state match the newly
        /// selected endpoint. The handlers ignore their arguments, so null is passed.
        /// </summary>
        void RoutedConnectionConfigurationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (routedConnectionConfigurationEndPointList.SelectedItem != null)
            {
                routedConnectionConfigurationAddressTextBox.Focus();
                routedConnectionConfigurationAddressTextBox.SelectAll();

                RoutedConnectionConfigurationAddress_TextChanged(null, null);
                RoutedConnectionConfigurationPort_TextChanged(null, null);
                RoutedConnectionConfigurationApiKey_TextChanged(null, null);
            }
        }

        /// <summary>
        /// A null value, such as a cleared tree, is ignored. The device selection is cleared so
        /// Validate fails until the new load picks a device.
        /// </summary>
        void RoutedConnectionOptions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null) return;
            routedConnectionDevicesList.SelectedIndex = -1;

            LoadDevicesForSelectedGroup(e.NewValue as EMGroup);
        }

        /// <summary>
        /// Any device selection change re-reports validity to the dialog.
        /// </summary>
        void RoutedConnectionDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CanConnectCallback(Validate());
        }

        void RoutedConnectionCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RoutedConnectionSelectionChanged();
        }

        /// <summary>
        /// Next starts the group fetch for the selected endpoint.
        /// </summary>
        void RoutedConnectionNextButton_Click(object sender, RoutedEventArgs e)
        {
            LoadDeviceGroups();
        }

        void RoutedConnectionConfigurationClose_Click(object sender, RoutedEventArgs e)
        {
            CloseConfigurationWithoutSaving();
        }
        /// <summary>
        /// Replaces every EstateManager entry in the cache with the current endpoints and keeps
        /// entries of other types. It then makes the snapshot match the current list, so a later
        /// Close keeps these endpoints.
        /// </summary>
        void RoutedConnectionConfigurationSave_Click(object sender, RoutedEventArgs e)
        {
            var cache = RecentConnectionCache.Load();
            cache.RemoveAll(rc => rc.Type == RecentConnection.ConnectionType.EstateManager);
            cache.AddRange(AvailableRoutedConnections.Cast<RecentConnection>());
            cache.Save();
            
            tempRoutedConnections.Clear();
            foreach (var connection in AvailableRoutedConnections)
            {
                tempRoutedConnections.Add(connection);
            }

            CloseRoutedConnectionConfiguration();
        }
        
        /// <summary>
        /// Stops polling so no refresh runs while editing. The pane's own Close button appears only
        /// when the dialog's close button is hidden.
        /// </summary>
        void RoutedConnectionConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            if (updateDevicesTimer != null)
            {
                updateDevicesTimer.Stop();
                updateDevicesTimer = null;
            }

            if (Dialog.CloseButtonVisibility == Visibility.Visible)
            {
                routedConnectionConfigurationCloseButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                routedConnectionConfigurationCloseButton.Visibility = Visibility.Visible;
            }

            // Showing the configuration pane makes Validate false, which the final callback
            // reports.
            routedConnectionNextButton.IsEnabled = false;
            routedConnectionDevicesContent.Visibility = Visibility.Collapsed;
            routedConnectionConfigurationContent.Visibility = Visibility.Visible;

            if (AvailableRoutedConnections.Count > 0)
            {
                routedConnectionConfigurationEndPointList.SelectedIndex = 0;
                routedConnectionConfigurationAddressTextBox.Focus();
                routedConnectionConfigurationAddressTextBox.SelectAll();
            }

            UpdateConfigurationVisualState();
            CanConnectCallback(Validate());
        }

        /// <summary>
        /// The new entry starts invalid, so Save stays disabled until it is edited: "Enter Address"
        /// contains a space and fails the host check, and the empty port and key fail too.
        /// </summary>
        void RoutedConnectionConfigurationAdd_Click(object sender, RoutedEventArgs e)
        {
            var endPoint = 
                new RoutedConnectionEndPoint
                {
                    Address = "Enter Address",
                    Port = string.Empty,
                    APIKey = string.Empty,
                    Type = RecentConnection.ConnectionType.EstateManager
                };

            endPoint.Delete = new DelegateCommand((o) => DeleteAvailableConnection(endPoint), (o) => true);

            AvailableRoutedConnections.Add(endPoint);

            // Selecting the new entry fires the list's SelectionChanged, and the validators are
            // run again explicitly at the end.
            routedConnectionConfigurationEndPointList.SelectedItem = endPoint;
            NotifyPropertyChanged("AvailableRoutedConnections");
            
            UpdateConfigurationVisualState();

            routedConnectionConfigurationAddressTextBox.Focus();
            routedConnectionConfigurationAddressTextBox.SelectAll();

            RoutedConnectionConfigurationAddress_TextChanged(null, null);
            RoutedConnectionConfigurationPort_TextChanged(null, null);
            RoutedConnectionConfigurationApiKey_TextChanged(null, null);
        }

        /// <summary>
        /// Reads an XML file whose root element has Hostname, Port and APIKey children and adds
        /// them as a new endpoint. A missing child makes .Value throw, and that exception, like any
        /// other load error, ends in the message box and adds nothing.
        /// </summary>
        void RoutedConnectionConfigurationImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XML documents (.xml)|*.xml";
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // With DTD processing prohibited, a file containing a DOCTYPE fails to load
                    // and lands in the catch; a null XmlResolver means no external resource is
                    // fetched.
                    var settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                    System.Xml.Linq.XElement doc;
                    using (var reader = System.Xml.XmlReader.Create(dlg.FileName, settings))
                    {
                        doc = System.Xml.Linq.XElement.Load(reader);
                    }
                    var endPoint =
                        new RoutedConnectionEndPoint
                        {
                            Address = doc.Element("Hostname").Value,
                            Port = doc.Element("Port").Value,
                            APIKey = doc.Element("APIKey").Value,
                            Type = RecentConnection.ConnectionType.EstateManager
                        };

                    endPoint.Delete = new DelegateCommand((o) => DeleteAvailableConnection(endPoint), (o) => true);

                    AvailableRoutedConnections.Add(endPoint);

                    NotifyPropertyChanged("AvailableRoutedConnections");
                    UpdateConfigurationVisualState();

                    // Setting SelectedItem fires the list's SelectionChanged, which runs the
                    // validators and updates Save for the imported entry.
                    routedConnectionConfigurationEndPointList.SelectedItem = endPoint;

                    routedConnectionConfigurationAddressTextBox.Focus();
                    routedConnectionConfigurationAddressTextBox.SelectAll();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to open file\r\n\r\n" + ex.Message, "Invalid file", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                
            }
        }

        /// <summary>
        /// Marks or clears the field's error state and tooltip, then recomputes Save across all
        /// endpoints, because one field decides only part of it.
        /// </summary>
        void RoutedConnectionConfigurationAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            string failMessage;
            if (ValidateAddress(routedConnectionConfigurationAddressTextBox.Text, out failMessage))
            {
                ClearErrorStateOnTextBox(routedConnectionConfigurationAddressTextBox);
                ClearToolTip(routedConnectionConfigurationAddressTextBox);
            }
            else
            {
                SetErrorStateOnTextBox(routedConnectionConfigurationAddressTextBox, new ExceptionValidationRule(), failMessage);
                SetToolTip(routedConnectionConfigurationAddressTextBox, failMessage);
            }
            UpdateConfigurationSaveButtonStatus();
        }
        void RoutedConnectionConfigurationPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            string failMessage;
            if (ValidatePort(routedConnectionConfigurationPortTextBox.Text, out failMessage))
            {
                ClearErrorStateOnTextBox(routedConnectionConfigurationPortTextBox);
                ClearToolTip(routedConnectionConfigurationPortTextBox);
            }
            else
            {
                SetErrorStateOnTextBox(routedConnectionConfigurationPortTextBox, new ExceptionValidationRule(), failMessage);
                SetToolTip(routedConnectionConfigurationPortTextBox, failMessage);
            }
            UpdateConfigurationSaveButtonStatus();
        }

        void RoutedConnectionConfigurationApiKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trims the key in place. When trimming changes the text, the assignment raises
            // TextChanged and runs this handler again on the trimmed value; " abc " becomes "abc".
            routedConnectionConfigurationApiKeyTextBox.Text = routedConnectionConfigurationApiKeyTextBox.Text.Trim();
            string failMessage;
            if (ValidateApiKey(routedConnectionConfigurationApiKeyTextBox.Text, out failMessage))
            {
                ClearErrorStateOnTextBox(routedConnectionConfigurationApiKeyTextBox);
                ClearToolTip(routedConnectionConfigurationApiKeyTextBox);
            }
            else
            {
                SetErrorStateOnTextBox(routedConnectionConfigurationApiKeyTextBox, new ExceptionValidationRule(), failMessage);
                SetToolTip(routedConnectionConfigurationApiKeyTextBox, failMessage);
            }
            UpdateConfigurationSaveButtonStatus();
        }
        #endregion
    }
    
}
