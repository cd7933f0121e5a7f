using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using JaldeRix.Commands;
using JaldeRix.Converters;

namespace JaldeRix
{
    /// <summary>
    /// The dialog that allows the user to connect to OpenEyes
    /// </summary>
    public class ConnectionControl : PritaraDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// These are registered in the static constructor. The two Supports properties have change
        /// callbacks that add or remove the matching connection type at runtime.
        /// </summary>
        public static readonly DependencyProperty AddressIsEditableProperty;
        public static readonly DependencyProperty ConnectionControlSupportsSerialProperty;
        public static readonly DependencyProperty ConnectionControlSupportsRoutedConnectionProperty;

        private const string ConnectionTypeComboBoxName = "ConnectionTypeComboBox";
        private const string ConnectionErrorIndicatorName = "ConnectionErrorIndicator";
        private const string ConnectionSpinnerName = "ConnectionSpinner";
        private const string ConnectionStatusName = "ConnectionStatus";
        private const string ConnectionTypeContentName = "ConnectionTypeContent";
        private const string ConnectionTypeContentOverflowName = "ConnectionTypeContentOverflow";
        private const string ConnectButtonName = "ConnectButton";
        private const string DisconnectButtonName = "DisconnectButton";

        private ComboBox connectionTypeComboBox;
        private TextBlock connectionStatusTextBlock;
        private TextBlock connectionErrorIndicator;
        private Grid connectionTypeContent;
        private Grid connectionTypeContentOverflow;
        private ContentControl isBusyContentControl;
        private Button connectButton;
        private Button disconnectButton;
        private Connection connection;
        private bool isConnected;
        private string connectionStatus;
        private bool connectionStatusIsError;
        private ConnectionType type;
        private ConnectionType ipConnection;
        private ConnectionType serialConnection;
        private ConnectionType routedConnection;
        private bool isBusy;
        private bool canConnect;

        static ConnectionControl()
        {
            AddressIsEditableProperty = DependencyProperty.Register("AddressIsEditable", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true));
            // Both Supports properties default to true, so the serial and routed types are listed
            // unless they are switched off.
            ConnectionControlSupportsSerialProperty = DependencyProperty.Register("ConnectionControlSupportsSerial", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(ConnectionControlSupportsSerialChanged)));
            ConnectionControlSupportsRoutedConnectionProperty = DependencyProperty.Register("ConnectionControlSupportsRoutedConnection", typeof(bool), typeof(ConnectionControl), new PropertyMetadata(true, new PropertyChangedCallback(ConnectionControlSupportsRoutedConnectionChanged)));
            Control.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionControl), new FrameworkPropertyMetadata(typeof(ConnectionControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionControl"/> class.
        /// </summary>
        public ConnectionControl()
        {
            // Uses the runtime type, so a derived class looks up a style keyed on itself rather
            // than on ConnectionControl.
            DefaultStyleKey = this.GetType();

            // DialogClosed is still null here, so the null check in the Connection setter is what
            // lets this assignment run. IsConnected is already false, so its setter does nothing.
            Connection = null;
            IsConnected = false;

            SupportedConnectionTypes = new ObservableCollection<ConnectionType>();

            // Closing is refused while an attempt is in progress. Execute dereferences
            // SelectedConnectionType, which is only set once the dialog items are set up.
            DialogClosed = new DelegateCommand(
                (object o) => { SelectedConnectionType.CloseDialog(); },
                (object o) => { return (!IsConnecting); }
            );
        }

        #region Properties

        /// <summary>
        /// Fired when a connection has been made.
        /// </summary>
        /// <param name="cm"></param>
        public delegate void ConnectionCompleteDelegete(CommsManagerWrapper cm);
        public event ConnectionCompleteDelegete ConnectionCompleteDelegeteEvent;

        /// <summary>
        /// Fired when a connection has failed.
        /// </summary>
        /// <param name="reason">The reason why the connection failed</param>
        public delegate void ConnectionFailureDelegete(String reason);
        public event ConnectionFailureDelegete ConnectionFailureDelegeteEvent;
        
        /// <summary>
        /// Fired when a successful connection is terminated.
        /// This will also be fired when the client disconnects manually
        /// (i.e DisconnectButton)
        /// </summary>
        /// <param name="userInitiated">Flag identifying whether the user caused the disconnection</param>
        public delegate void DisconnectionCompleteDelegete(bool userInitiated);
        public event DisconnectionCompleteDelegete DisconnectionCompleteDelegeteEvent;

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Types and Modes
        //List of all available connection types
        public ObservableCollection<ConnectionType> SupportedConnectionTypes { get; set; }
        #endregion

        /// <summary>
        /// <para>
        /// Is thsi connection control currently connected? If connection
        /// succeeds IsConnected becomes true.
        /// </para>
        /// </summary>
        public bool IsConnected 
        {
            get { return isConnected; } 
            private set 
            { 
                // Notifications are raised and the type's enabled state refreshed only when the
                // value actually changes.
                if (isConnected != value) 
                { 
                    isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                    NotifyPropertyChanged("IsConnecting");
                    NotifyPropertyChanged("CanConnect");
                    NotifyPropertyChanged("IsBusy");
                    // Dereferences SelectedConnectionType, so this needs a type to be selected.
                    // The constructor's false assignment never gets here because the value does
                    // not change.
                    SetConnectionTypeContentStates();

                    if (DialogClosed != null)
                    {
                        DialogClosed.CanExecute(null);
                    }
                } 
            }
        }

        /// <summary>
        /// Is this connection control currently busy connecting. If so you
        /// should avoid page change.
        /// </summary>
        public bool IsConnecting { get { return (Connection != null && !IsConnected); } }

        /// <summary>
        /// A string that indicates the current state of the connection to display.
        /// </summary>
        public String ConnectionStatus { get { return connectionStatus; } private set { connectionStatus = value; NotifyPropertyChanged(ConnectionStatusName); } }

        /// <summary>
        /// Is ConnectionStatus an error
        /// </summary>
        public bool ConnectionStatusIsError { get { return connectionStatusIsError; } private set { connectionStatusIsError = value; NotifyPropertyChanged("ConnectionStatusIsError"); } }
        
        /// <summary>
        /// Is the connection control either busy or actually connected
        /// </summary>
        public bool IsBusyOrConnected { get { return (IsConnected || IsBusy); } }

        /// <summary>
        /// Get or sets the value indicating which connection type is currently being used by this connection control
        /// </summary>
        public ConnectionType SelectedConnectionType { 
            get { return type; }
            
            set 
            { 
                // Any change of type clears the status text and error flag, even when the same
                // type is assigned again. This setter raises no PropertyChanged itself.
                SetConnectionStatus(string.Empty, false);
                type = value; 
            } 
        }

        /// <summary>
        /// Is the connection control busy connecting, if so you should avoid
        /// choaning the SelectedConnectionType as this will mean that feedback
        /// on the Status of the connect will be lost.
        /// </summary>
        public bool IsBusy
        {
            set
            {
                // Unlike IsConnected, this setter has no equality check. Every assignment notifies
                // and refreshes the type's enabled state.
                isBusy = value;
                NotifyPropertyChanged("IsBusy");
                NotifyPropertyChanged("IsBusyOrConnected");
                SetConnectionTypeContentStates();
            }
            get { return isBusy; }
        }

        /// <summary>
        /// Can this connection control attempt to connect
        /// 
        /// Note: this is different from CanExecute of connection because
        /// a connection control can allow a user to enter values before
        /// it is valid to connect
        /// <para>
        /// Raises <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </para>
        /// </summary>
        public bool CanConnect
        {
            private set { canConnect = value; NotifyPropertyChanged("CanConnect"); }
            get { return canConnect; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [address is editable].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [address is editable]; otherwise, <c>false</c>.
        /// </value>
        public bool AddressIsEditable
        {
            get { return (bool)GetValue(AddressIsEditableProperty); }
            set { SetValue(AddressIsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [connection control supports serial].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [connection control supports serial]; otherwise, <c>false</c>.
        /// </value>
        public bool ConnectionControlSupportsSerial
        {
            get { return (bool)GetValue(ConnectionControlSupportsSerialProperty); }
            set { SetValue(ConnectionControlSupportsSerialProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [connection control supports routed connections].
        /// </summary>
        public bool ConnectionControlSupportsRoutedConnection
        {
            get { return (bool)GetValue(ConnectionControlSupportsRoutedConnectionProperty); }
            set { SetValue(ConnectionControlSupportsRoutedConnectionProperty, value); }
        }

        /// <summary>
        /// Called once IP information is available.
        /// </summary>
        public Action ConnectionControlInitAndReady { get; set; }

        /// <summary>
        /// Gets the  <see cref="Connection"/> associated with this <see cref="ConnectionControl"/>. This is
        /// set whenever a connection attempt is in progress, it is set to null
        /// once a connection is successful.
        /// 
        /// Note; once a connection to a server has been made this object no long
        /// true contains the related <see cref="Connection"/> object
        /// 
        /// This object is made available so that anyone waiting on a connection
        /// attempt knows to wait.
        /// <para>
        /// Raises <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </para>
        /// </summary>
        internal Connection Connection { get { return connection; } private set { connection = value; NotifyPropertyChanged("IsConnecting"); NotifyPropertyChanged("CanConnect"); NotifyPropertyChanged("IsBusy"); if (DialogClosed != null) { DialogClosed.CanExecute(null); } } }
        protected Dispatcher LocalDispatcher { get; set; }
        #endregion

        #region publicFunctions
        /// <summary>
        /// Sets the connection mode.
        /// 
        /// Note: This function is not needed often but is here for anyone who
        /// wants to control the Connection control state directly.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetConnectionMode(ConnectionMode mode)
        {
            // Does nothing if no listed type has that mode, for example SERIAL after
            // ConnectionControlSupportsSerial was set to false.
            ConnectionType type = SupportedConnectionTypes.FirstOrDefault(c => c.Mode == mode);
            if (type != null)
            {
                SelectedConnectionType = type;
                // The SelectedConnectionType setter raises no change notification, so the two-way
                // bound combo box is told here.
                NotifyPropertyChanged("SelectedConnectionType");
            }
        }

        /// <summary>
        /// <para>
        /// Disconnects this connection control. If a successful connection
        /// has been made then this would close down the Comms Manager
        /// which closes the connection to openeyes
        /// </para>
        /// </summary>
        public void Disconnect(bool userInitiated = false)
        {
            // Runs even with no connection. State is still reset and DisconnectionComplete is
            // still raised.
            if (Connection != null)
            {
                // Events are unhooked before the manager is asked to disconnect, so any
                // DisconnectionComplete from this connection does not call back into Disconnect.
                UnhookConnectionEvents();
                ConnectionManager.Instance.Disconnect(Connection);

                // Clearing Connection makes IsConnecting false, which lets DialogClosed execute
                // again.
                Connection = null;
            }

            IsConnected = false;
            IsBusy = false;
            CanConnect = true;
            SetConnectionStatus(string.Empty, false);

            // Dereferences SelectedConnectionType, so Disconnect needs the dialog items to be set
            // up.
            SelectedConnectionType.SetDisconnectedState();

            // Updated any listeners
            if (DisconnectionCompleteDelegeteEvent != null)
                DisconnectionCompleteDelegeteEvent(userInitiated);
        }

        /// <summary>
        /// Let go of the current connection, remove it from this connection control.
        /// This will mean the connection is available to the program but This will leave
        /// the connection in the ConnectionManager as well as the original user might still
        /// want to use that connection.
        /// </summary>
        public void DetachConnection()
        {
            // Only a finished connection can be detached. With no connection, or with an attempt
            // still running, this throws.
            if (Connection == null || !IsConnected)
            {
                throw new InvalidOperationException();
            }

            // The connection is unhooked but not passed to ConnectionManager.Disconnect, so the
            // link itself stays open. No DisconnectionComplete is raised.
            UnhookConnectionEvents();

            Connection = null;

            IsConnected = false;

            SetConnectionStatus(string.Empty, false);
        }        

        public void CloseDialog()
        {
            // Skipped while a connection attempt is in progress, as decided by DialogClosed's
            // can-execute test.
            if (DialogClosed != null && DialogClosed.CanExecute(this))
            {
                DialogClosed.Execute(this);
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region Internal
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Captures the dispatcher of the thread applying the template. Connection callbacks
            // are queued back onto it before they touch bound state.
            LocalDispatcher = Dispatcher.CurrentDispatcher;

            KeyDown += new KeyEventHandler(UI_KeyDown);
            // Setup waits for the presenter's Loaded event, because the named elements exist only
            // once its data template has been built.
            ContentPresenter presenter = VisualTreeUtilities.FindVisualChild<ContentPresenter>(this);
            presenter.Loaded += new RoutedEventHandler(MainConnectionControl_Loaded);
        }

        /// <summary>
        /// Connect this connection control to openeyes
        /// </summary>
        internal void Connect()
        {
            // Checked in this order: an existing connection or attempt, then the selected type's
            // validation, then CanConnect. Each failure throws InvalidOperationException.
            if (Connection != null)
            {
                throw new InvalidOperationException("Already connected!");
            }

            if (SelectedConnectionType.Validate() == false)
            {
                throw new InvalidOperationException("Invalid address for Connect");
            }

            if (!CanConnect)
            {
                throw new InvalidOperationException("Cannot currently use Connect");
            }

            // The status, CanConnect and IsBusy are updated before the type's Connect runs, so
            // bound controls show the attempt while it is made.
            SetConnectionStatus(Resource.CONNECTIONCONTROL_STATUS_CONNECTING, false);
            CanConnect = false;
            IsBusy = true;

            try
            {
                // Assigning Connection makes IsConnecting true. The completion callback later
                // compares its argument against this field.
                Connection = SelectedConnectionType.Connect();

                if (Connection != null)
                {
                    Connection.ConnectionComplete += new Connection.ConnectionCompleteEvent(Connection_ConnectionCompleteCallback);
                    Connection.DisconnectionComplete += new Connection.DisconnectionCompleteEvent(Connection_DisconnectionCompleteCallback);
                    Connection.ConnectionError += new Connection.ConnectionErrorEvent(Connection_ConnectionErrorCallback);
                    Connection.ConnectionFailure += new Connection.ConnectionFailureEvent(Connection_ConnectionFailureCallback);
                }
                else
                {
                    IsBusy = false;
                    CanConnect = true;
                    SetConnectionStatus(string.Empty, false);

                    // Updated any listeners
                    if (ConnectionFailureDelegeteEvent != null)
                        ConnectionFailureDelegeteEvent("Connection is null");
                }
            }
            catch (Exception e)
            {
                // If the exception has an empty message, the status is cleared without an error
                // flag, and listeners get the text "Connection is null".
                IsBusy = false;
                CanConnect = true;
                SetConnectionStatus(e.Message, !string.IsNullOrEmpty(e.Message));

                // Updated any listeners
                if (ConnectionFailureDelegeteEvent != null)
                    ConnectionFailureDelegeteEvent(String.IsNullOrEmpty(e.Message) ? "Connection is null" : e.Message);
            }
        }

        /// <summary>
        /// Connect to OpenEyes.
        /// </summary>
        /// <param name="serial">Serial of the device we wish to connect to</param>
        /// <exception cref="InvalidOperationException">Already connected!</exception>
        /// <remarks>
        /// We can call this function once we have Initialised the class and should use this instead of nornally calling <seealso cref="Connect"/>.
        /// This function may take a while to return as it waits unitl it has located and identified the unlocked port before doing anything.
        /// This cannot be run from the UI thread
        /// </remarks>
        internal void Connect(string serial)
        {
            // This overload skips Validate and the CanConnect check. The result comes back through
            // ConnectCallback rather than a return value.
            if (Connection != null)
            {
                throw new InvalidOperationException("Already connected!");
            }

            SetConnectionStatus(Resource.CONNECTIONCONTROL_STATUS_CONNECTING, false);
            CanConnect = false;
            IsBusy = true;            

            SelectedConnectionType.Connect(serial, ConnectCallback);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Do states change to react to specified property
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ConnectionControlSupportsSerialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connectionControl = d as ConnectionControl;

            if (connectionControl != null)
            {
                // Get the serial connection (if it's there)
                var serialConnection = connectionControl.SupportedConnectionTypes.FirstOrDefault(t => t.Mode == ConnectionMode.SERIAL);

                // Before the dialog items are set up, the collection is empty and the stored type
                // is null, so nothing happens here. SetupDialogItems reads the property itself.
                if(connectionControl.ConnectionControlSupportsSerial)
                {
                    // If the serial connection doesn't exist, put it back in
                    if(serialConnection == null && connectionControl.serialConnection != null)
                        connectionControl.SupportedConnectionTypes.Add(connectionControl.serialConnection);
                }
                else
                {
                    // If the serial connection does exist, remove it
                    if(serialConnection != null)
                    {
                        if (serialConnection.IsChosenType)
                        {
                            // If the type being removed was chosen, IP is chosen instead. First
                            // relies on the IP type, which SetupDialogItems always adds and no
                            // callback removes.
                            connectionControl.SupportedConnectionTypes.First(t => t.Mode == ConnectionMode.IP).IsChosenType = true;
                        }
                        connectionControl.SupportedConnectionTypes.Remove(serialConnection);
                    }
                }
            }
        }

        /// <summary>
        /// Do states change to react to specified property
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ConnectionControlSupportsRoutedConnectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connectionControl = d as ConnectionControl;

            if (connectionControl != null)
            {
                // Get the routed connection (if it's there)
                var routedConnection = connectionControl.SupportedConnectionTypes.FirstOrDefault(t => t.Mode == ConnectionMode.ROUTED);

                if (connectionControl.ConnectionControlSupportsRoutedConnection)
                {
                    // If the routed connection doesn't exist, put it back in
                    if (routedConnection == null && connectionControl.routedConnection != null)
                        connectionControl.SupportedConnectionTypes.Add(connectionControl.routedConnection);
                }
                else
                {
                    // If the routed connection does exist, remove it
                    if (routedConnection != null)
                    {
                        if (routedConnection.IsChosenType)
                        {
                            // Same fallback as for serial: the IP type takes over as chosen before
                            // the routed type is removed.
                            connectionControl.SupportedConnectionTypes.First(t => t.Mode == ConnectionMode.IP).IsChosenType = true;
                        }
                        connectionControl.SupportedConnectionTypes.Remove(routedConnection);
                    }
                }
            }
        }

        /// <summary>
        /// Callback on async function, see <seealso cref="Connect(String)"/>
        /// </summary>
        /// <param name="connection"></param>
        private void ConnectCallback(Connection connection)
        {
            // Receives the result of Connect(string). Null means no connection was made.
            Connection = connection;

            if (Connection != null)
            {
                Connection.ConnectionComplete += new Connection.ConnectionCompleteEvent(Connection_ConnectionCompleteCallback);
                Connection.DisconnectionComplete += new Connection.DisconnectionCompleteEvent(Connection_DisconnectionCompleteCallback);
                Connection.ConnectionError += new Connection.ConnectionErrorEvent(Connection_ConnectionErrorCallback);
                Connection.ConnectionFailure += new Connection.ConnectionFailureEvent(Connection_ConnectionFailureCallback);
            }
            else
            {
                // A null result clears the status rather than flagging an error, and listeners
                // receive "Connection is null".
                IsBusy = false;
                SetConnectionStatus(string.Empty, false);

                // Updated any listeners
                if (ConnectionFailureDelegeteEvent != null)
                    ConnectionFailureDelegeteEvent("Connection is null");
            }
        }

        /// <summary>
        /// Sets the state of the cationtype content.
        /// </summary>
        private void SetConnectionTypeContentStates()
        {   
            // The type's inputs are enabled only while the control is neither busy nor connected.
            SelectedConnectionType.SetEnabledState(IsBusyOrConnected == false);
        }

        /// <summary>
        /// Unsubscribe from the connection events
        /// </summary>
        private void UnhookConnectionEvents()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            Connection.ConnectionComplete -= new Connection.ConnectionCompleteEvent(Connection_ConnectionCompleteCallback);
            Connection.DisconnectionComplete -= new Connection.DisconnectionCompleteEvent(Connection_DisconnectionCompleteCallback);
            Connection.ConnectionError -= new Connection.ConnectionErrorEvent(Connection_ConnectionErrorCallback);
            Connection.ConnectionFailure -= new Connection.ConnectionFailureEvent(Connection_ConnectionFailureCallback);
        }

        #region Connections functions
        private void ConnectionFailed(String reason)
        {
            // Tolerates a null Connection, as after Disconnect. The status is always flagged as an
            // error here.
            if (Connection != null)
            {
                UnhookConnectionEvents();
            }

            IsBusy = false;
            CanConnect = true;
            Connection = null;
            IsConnected = false;
            SetConnectionStatus(reason, true);

            // Updated any listeners
            if (ConnectionFailureDelegeteEvent != null)
                ConnectionFailureDelegeteEvent(reason);
        }
        #endregion

        #region Connection interface callbacks
        private void Connection_ConnectionCompleteCallback(Connection c)
        {
            // The completion may be raised off the UI thread, so the work is queued on the
            // captured dispatcher and runs later.
            LocalDispatcher.BeginInvoke(new Action(() =>
            {
                // Checked inside the queued action, so a completion for a connection that was
                // cleared or replaced in the meantime is dropped.
                if (c != Connection)
                {
                    return;
                }

                // IsConnected is set before CloseDialog, so IsConnecting is already false and
                // DialogClosed's can-execute allows the close.
                IsConnected = true;
                IsBusy = false;

                SetConnectionStatus(Resource.CONNECTIONCONTROL_STATUS_CONNECTED, false);

                SelectedConnectionType.ConnectionComplete();

                // Updated any listeners
                if (ConnectionCompleteDelegeteEvent != null)
                    ConnectionCompleteDelegeteEvent(new CommsManagerWrapper(c.CommsManager));

                CloseDialog();

            }));
        }

        private void Connection_DisconnectionCompleteCallback(Connection c)
        {
            // Like the other callbacks, this one is queued on the captured dispatcher before
            // Disconnect runs.
            LocalDispatcher.BeginInvoke(new Action(() =>
            {
                if (c != Connection)
                {
                    return;
                }

                Disconnect(false);
            }));
        }

        private void Connection_ConnectionFailureCallback(Connection c, string text)
        {
            // Queued on the captured dispatcher before any state or bound property changes.
            LocalDispatcher.BeginInvoke(new Action(() =>
            {
                ConnectionFailed(Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED);
            }));
        }

        /// <summary>
        /// This is called when a comms error happens.
        /// </summary>
        private void Connection_ConnectionErrorCallback(Connection c, string error, bool fatal)
        {
            LocalDispatcher.BeginInvoke(new Action(() =>
            {
                // A non-fatal error leaves the connection and all state untouched.
                if (fatal == false)
                {
                    // Safe to continue
                    return;
                }

                // Disconnect clears Connection and raises DisconnectionComplete first.
                // ConnectionFailed then skips unhooking, sets the error status and raises
                // ConnectionFailure, so listeners see both events.
                Disconnect(false);
                ConnectionFailed(Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED);
            }));
        }
        #endregion
        #endregion

        #region Private

        /// <summary>
        /// Setup the dialog items, we are using the data template for adding structure to dialog, as we are using
        /// visual tree traversal to obtain elements from the data template we wait until the datatemplate has laoded
        /// before we do the inital clalcualtions. We can then set up the UI elements using VisualTreeUtilities.GetElementFromDataTemplate().
        /// </summary>
        /// <param name="contentPresenter">The content presenter that has loaded.</param>
        private void SetupDialogItems(ContentPresenter contentPresenter)
        {
            //Get the datatemplate that has loaded and will be used to set the visual stucture of the dialog
            DataTemplate dataTemplate = contentPresenter.ContentTemplate;

            // Create the Connection Types
            ipConnection = new IPConnection(this, contentPresenter, IsBusyChanged, CanConnectChanged);
            // All three types are created even when unsupported, so the Supports callbacks can add
            // them back later.
            serialConnection = new SerialConnection(this, contentPresenter, IsBusyChanged, CanConnectChanged);
            routedConnection = new RoutedConnection(this, contentPresenter, IsBusyChanged, CanConnectChanged);

            // Add Connection Types to the available ConnectionTypes collection           
            // Add IP connection
            SupportedConnectionTypes.Clear();
            // IP is always added first and always present. The index 0 selection below and the IP
            // fallback in the Supports callbacks both rely on this.
            SupportedConnectionTypes.Add(ipConnection);

            // Add Serial connection if desired by client
            if (ConnectionControlSupportsSerial)
            {
                SupportedConnectionTypes.Add(serialConnection);
            }

            // Add Routed connection
            if (ConnectionControlSupportsRoutedConnection)
            {
                SupportedConnectionTypes.Add(routedConnection);
            }

            // Get ConnectionTypeComboBox from DataTemplate and configure it
            connectionTypeComboBox = (ComboBox)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionTypeComboBoxName, contentPresenter);

            // The live collection is used, so adds and removes made by the Supports callbacks show
            // up in the combo box.
            connectionTypeComboBox.ItemsSource = SupportedConnectionTypes;

            // Bind Dependency properties
            connectionTypeComboBox.SetBinding(
                ComboBox.SelectedItemProperty,
                CreateBinding("SelectedConnectionType", BindingMode.TwoWay));

            connectionTypeComboBox.SetBinding(
                ComboBox.IsEnabledProperty,
                CreateBinding("IsBusyOrConnected", BindingMode.OneWay, new InverseBoolConverter())
            );

            // Selects the IP type. SetConnectionMode(IP) below selects it again and raises the
            // notification.
            SelectedConnectionType = SupportedConnectionTypes[0];
            NotifyPropertyChanged("SelectedConnectionType");

            connectionErrorIndicator = (TextBlock)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionErrorIndicatorName, contentPresenter);
            connectionErrorIndicator.SetBinding(
                TextBlock.VisibilityProperty,
                CreateBinding("ConnectionStatusIsError", BindingMode.OneWay, new BoolToVisibilityConverter()));

            isBusyContentControl = (ContentControl)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionSpinnerName, contentPresenter);
            isBusyContentControl.SetBinding(
                ContentControl.VisibilityProperty,
                CreateBinding("IsBusy", BindingMode.OneWay, new BoolToVisibilityConverter()));

            connectionStatusTextBlock = (TextBlock)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionStatusName, contentPresenter);
            // Binds by the ConnectionStatusName constant, which the ConnectionStatus setter also
            // uses for its notification. The element name and the property name must stay equal.
            connectionStatusTextBlock.SetBinding(
                TextBlock.TextProperty,
                CreateBinding(ConnectionStatusName, BindingMode.OneWay));

            connectionTypeContent = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionTypeContentName, contentPresenter);
            connectionTypeContentOverflow = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectionTypeContentOverflowName, contentPresenter);

            connectButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, ConnectButtonName, contentPresenter);
            connectButton.SetBinding(
                Button.IsEnabledProperty,
                CreateBinding("CanConnect", BindingMode.OneWay));
            // AttemptConnect re-checks CanConnect, but Connect still throws if the selected type
            // fails validation.
            connectButton.Click += (object s, RoutedEventArgs e) => AttemptConnect();

            disconnectButton = (Button)VisualTreeUtilities.GetElementFromDataTemplate(dataTemplate, DisconnectButtonName, contentPresenter);
            disconnectButton.SetBinding(
                Button.VisibilityProperty,
                CreateBinding("IsConnected", BindingMode.OneWay, new BoolToVisibilityConverter()));
            disconnectButton.Click += (object s, RoutedEventArgs e) => AttemptDisconnect();

            // Make sure the combo box drop-down doesn't remain open when an item is selected.
            connectionTypeComboBox.SelectionChanged += new SelectionChangedEventHandler(
                (object sender, SelectionChangedEventArgs args) =>
                {
                    (sender as ComboBox).IsDropDownOpen = false;
                }
            );

            // Ends every setup with the IP type selected, whatever was chosen before.
            SetConnectionMode(ConnectionMode.IP);

            if (ConnectionControlInitAndReady != null)
            {
                // Runs last, after every element is bound and a type is selected.
                ConnectionControlInitAndReady();
            }
        }

        /// <summary>
        /// Sets the connection status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        private void SetConnectionStatus(String status, bool isError)
        {
            ConnectionStatus = status;
            ConnectionStatusIsError = isError;
        }

        /// <summary>
        /// Called by child connection controls whenever they want us to change
        /// the value of IsBusy
        /// </summary>
        /// <param name="isBusy"></param>
        private void IsBusyChanged(bool isBusy)
        {
            IsBusy = isBusy;
        }

        /// <summary>
        /// Called by child connection controls whenever they want us to change
        /// the value of CanConnect
        /// </summary>
        /// <param name="canConnect"></param>
        private void CanConnectChanged(bool canConnect)
        {
            // Child types cannot enable Connect while a connection or attempt exists.
            if (IsConnected || IsConnecting)
            {
                CanConnect = false;
            }
            else
            {
                CanConnect = canConnect;
            }
        }

        /// <summary>
        /// Triggered when main connection control container has loaded, sets up the dialog items
        /// based on the data template contents. Removes loaded event when finished to coerse
        /// formatting to occur only once.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MainConnectionControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Could be multiple Main Connection controls, subscribe to the one that's just loaded
            ContentPresenter contentPresenter = sender as ContentPresenter;
            // The handler is removed first, so setup runs only once per presenter even though
            // Loaded can fire again when it re-enters the tree.
            contentPresenter.Loaded -= new RoutedEventHandler(MainConnectionControl_Loaded);
            SetupDialogItems(contentPresenter);
        }

        /// <summary>
        /// If is enabled connects connection control.
        /// </summary>
        private void AttemptConnect()
        {
            if (CanConnect)
            {
                Connect();
            }
        }

        /// <summary>
        /// If IS connected disconnects connection control.
        /// </summary>
        private void AttemptDisconnect()
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Attemp Connect or Disconnect when user presses return
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void UI_KeyDown(object sender, KeyEventArgs e)
        {
            // Return connects when that is allowed, otherwise disconnects when connected. The
            // early return stops one key press from doing both.
            if (e.Key == Key.Return)
            {
                if (CanConnect)
                {
                    AttemptConnect();
                    return;
                }

                if (IsConnected)
                {
                    AttemptDisconnect();
                }
            }
        }

        /// <summary>
        /// Helper method to create bindings
        /// </summary>
        /// <param name="property">Name of Connection control property to bind to</param>
        /// <param name="mode">Binding mode (defaults to OneTime)</param>
        /// <param name="converter">Optional binding converter</param>
        /// <returns>Configured binding</returns>
        private Binding CreateBinding(string property, BindingMode? mode = null, IValueConverter converter = null)
        {
            Binding myBinding = new Binding(property);
            // The elements live inside the data template, so they reach this control by walking up
            // the visual tree rather than through DataContext.
            myBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
            myBinding.RelativeSource.AncestorType = typeof(ConnectionControl);

            // With no mode given, the binding keeps BindingMode.Default, which uses the target
            // property's own default mode.
            if (mode != null)
                myBinding.Mode = (BindingMode)mode;

            if (converter != null)
                myBinding.Converter = converter;

            return myBinding;
        }
        #endregion

    }
}
