/*
 * Drives the IP-address page of a connection dialog: it pulls the address grid, the address combo
 * box and the port box out of the dialog's data template, holds the typed address and port, and
 * reports through CanConnectCallback whether they form a connectable endpoint. The editable text
 * inside the combo box serves as the address field, and the combo box list holds up to five
 * recently used IP connections read from the shared cache file. Every edit to the address or port,
 * and every set of the Address, Port or IsChosenType properties, runs Validate again. Connect
 * turns the text into an IP address or a host name for ConnectionManager, and ConnectionComplete
 * records the endpoint in the cache and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeRix
{
    public class IPConnection : ConnectionType
    {
        private const string AddressGridName = "IPAddressContent";
        private const string AddressComboBoxName = "IPAddressComboBox";
        private const string AddressTextBoxName = "IPAddressTextBox";
        /// <summary>
        /// Name of the editable text box inside the combo box's control template; it can be found
        /// only once ApplyTemplate has built that template.
        /// </summary>
        private const string AddressTextBoxInComboBoxName = "PART_EditableTextBox";
        private const string PortTextBoxName = "IPPortTextBox";
        private const string WatermarkTextBoxStyleName = "i2_WatermarkTextBox";
        private readonly Grid addressGrid;
        private readonly ComboBox addressComboBox;
        private readonly TextBox portTextBox;
        /// <summary>
        /// Starts as the standalone address text box from the data template, then is replaced by
        /// the combo box's editable text box, which is the one Address reads and writes.
        /// </summary>
        private TextBox addressTextBox;
        private RecentConnection selectedAddress;
        private bool isChosenType;
        /// <summary>
        /// One handler shared by the address and port boxes, so each keystroke in either box
        /// re-validates and passes the result to CanConnectCallback.
        /// </summary>
        private TextChangedEventHandler textChangedHandler;


        public IPConnection(PritaraDialog dialog, ContentPresenter contentPresenter, Action<bool> isBusyCallback, Action<bool> canConnectCallback)
            : base(dialog, contentPresenter, isBusyCallback, canConnectCallback)
        {
            this.textChangedHandler = (s, e) => this.CanConnectCallback(this.Validate());

            this.addressGrid = (Grid)VisualTreeUtilities.GetElementFromDataTemplate(this.DialogTemplate, AddressGridName, contentPresenter);
            this.addressTextBox = (TextBox)VisualTreeUtilities.GetElementFromDataTemplate(this.DialogTemplate, AddressTextBoxName, contentPresenter);
            this.addressComboBox = (ComboBox)VisualTreeUtilities.GetElementFromDataTemplate(this.DialogTemplate, AddressComboBoxName, contentPresenter);

            IEnumerable<RecentConnection> availableRecentConnections = GetRecentConnections(5);
            // A null result (no cache file, or a cache that failed to load) is treated the same as
            // an empty list; both branches set up the combo box identically and differ only in
            // whether RecentConnections starts empty or holds the loaded entries.
            if (availableRecentConnections == null || availableRecentConnections.Count() == 0)
            {
                this.addressTextBox.Visibility = Visibility.Collapsed;
                // ApplyTemplate builds the combo box's visual parts now, so that Template.FindName
                // further down can find the editable text box.
                this.addressComboBox.ApplyTemplate();
                this.addressComboBox.SetBinding(ComboBox.ItemsSourceProperty, new Binding("RecentConnections") { Source = this });
                this.addressComboBox.SetBinding(ComboBox.SelectedValueProperty, new Binding("SelectedAddress") { Source = this });
                this.RecentConnections = new System.Collections.ObjectModel.ObservableCollection<RecentConnection>();
                NotifyPropertyChanged("RecentConnections");
                // From here on, addressTextBox is the combo box's own editable field, so Address
                // reflects whatever is typed or shown in the combo box.
                this.addressTextBox = (TextBox)this.addressComboBox.Template.FindName(AddressTextBoxInComboBoxName, this.addressComboBox);
                this.addressTextBox.Style = Application.Current.FindResource(WatermarkTextBoxStyleName) as Style;
                this.addressTextBox.Tag = Resource.CONNECTIONCONTROL_ADDRESS_WATERMARK;
            }
            else
            {
                this.addressTextBox.Visibility = Visibility.Collapsed;
                this.addressComboBox.ApplyTemplate();
                this.addressComboBox.SetBinding(ComboBox.ItemsSourceProperty, new Binding("RecentConnections") { Source = this });
                this.addressComboBox.SetBinding(ComboBox.SelectedValueProperty, new Binding("SelectedAddress") { Source = this });
                this.RecentConnections = new System.Collections.ObjectModel.ObservableCollection<RecentConnection>(availableRecentConnections);
                NotifyPropertyChanged("RecentConnections");
                this.addressTextBox = (TextBox)this.addressComboBox.Template.FindName(AddressTextBoxInComboBoxName, this.addressComboBox);
                this.addressTextBox.Style = Application.Current.FindResource(WatermarkTextBoxStyleName) as Style;
                this.addressTextBox.Tag = Resource.CONNECTIONCONTROL_ADDRESS_WATERMARK;
            }

            // These settings apply to whichever text box was picked above, which is the combo
            // box's editable field in both branches.
            this.addressTextBox.Visibility = Visibility.Visible;
            this.addressTextBox.TextChanged += this.textChangedHandler;
            this.addressTextBox.MaxLength = 45;
            this.addressTextBox.IsReadOnly = false;
            this.addressTextBox.IsEnabled = true;

            this.portTextBox = (TextBox)VisualTreeUtilities.GetElementFromDataTemplate(this.DialogTemplate, PortTextBoxName, contentPresenter);
            this.portTextBox.TextChanged += this.textChangedHandler;
            this.portTextBox.MaxLength = 5;
            // Setting Port runs UpdatePortWatermark and Validate, so both text boxes must already
            // be assigned; with the address still empty, CanConnectCallback receives false.
            this.Port = "4505";
            this.UpdateAddressWatermark();

            // Collapses the address grid until the dialog picks this connection type.
            this.IsChosenType = false;
            NotifyPropertyChanged("IsChosenType");
        }

        public System.Collections.ObjectModel.ObservableCollection<RecentConnection> RecentConnections { get; set; }

        public RecentConnection SelectedAddress
        {
            get
            {
                return this.selectedAddress;
            }
            set
            {
                selectedAddress = value;
                // Picking a recent entry copies its port into the port box; clearing the selection
                // resets the port to 4505.
                this.Port = (selectedAddress == null) ? "4505" : selectedAddress.Port;
                NotifyPropertyChanged("SelectedAddress");
            }
        }

        public override ConnectionMode Mode
        {
            get { return ConnectionMode.IP; }
        }

        public override bool IsChosenType
        {
            get { return this.isChosenType; }
            set
            {
                this.isChosenType = value;

                // Validation runs before the grid is shown, so the connect state already matches
                // the current text when the page appears.
                if (this.isChosenType)
                {
                    CanConnectCallback(Validate());
                    this.addressGrid.Visibility = Visibility.Visible;
                    this.addressTextBox.Focus();
                }
                else
                {
                    this.addressGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        public override string Address
        {
            get
            {
                return this.addressTextBox.Text;
            }
            set
            {
                // Writing Text also raises TextChanged, so Validate runs through the shared
                // handler as well as in the explicit call below.
                this.addressTextBox.Text = value;
                this.UpdateAddressWatermark();
                CanConnectCallback(Validate());
            }
        }

        public override string Port
        {
            get
            {
                return this.portTextBox.Text;
            }
            set
            {
                this.portTextBox.Text = value;
                this.UpdatePortWatermark();
                CanConnectCallback(Validate());
            }
        }

        public override int BaudRate
        {
            // IP connections reject both reading and writing a baud rate.
            get { throw new InvalidOperationException("Baud rate not supported on this connection type"); }
            set { throw new InvalidOperationException("Baud rate not supported on this connection type"); }
        }

        /// <summary>
        /// Requires a non-empty address that is either a valid IP address or a valid host name,
        /// plus a port that converts to an integer from 1 to 65535. For example, port "4505"
        /// passes; "0" and "65536" fail the range test; "abc" throws FormatException, which leaves
        /// converted null, so validation fails.
        /// </summary>
        public override bool Validate()
        {
            if (string.IsNullOrEmpty(this.Address))
            {
                return false;
            }

            if (!ConnectionStringValidation.IsValidIPAddress(this.Address) && !ConnectionStringValidation.IsValidHostName(this.Address))
            {
                return false;
            }

            int? converted = null;
            try
            {
                // Convert.ToInt32 turns a null string into 0, which the range check below then
                // rejects.
                converted = Convert.ToInt32(this.Port);
            }
            catch (FormatException)
            {
                // Do nothing
            }

            if (converted == null || converted <= 0 || converted > ushort.MaxValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Text that parses as an IP address is connected directly, and a host name that passed
        /// Validate is connected by name. Other text reaches the else branch and throws the
        /// connection-failed message.
        /// </summary>
        internal override Connection Connect()
        {
            System.Net.IPAddress address;
            if (System.Net.IPAddress.TryParse(this.Address, out address))
            {
                return ConnectionManager.Instance.Connect(address, Convert.ToInt32(this.Port), null);
            }
            else if (ConnectionStringValidation.IsValidHostName(this.Address))
            {
                return ConnectionManager.Instance.Connect(this.Address, Convert.ToInt32(this.Port), null);
            }
            else
            {
                // Reports the current validity before throwing, so the dialog's connect state is
                // refreshed for the text that failed.
                CanConnectCallback(Validate());
                throw new Exception(Resource.CONNECTIONCONTROL_STATUS_CONNECTIONFAILED);
            }
        }

        internal override void Connect(string friendlySerial, Action<Connection> callback)
        {
            // IP connections are made only through the parameterless Connect.
            throw new NotSupportedException();
        }

        /// <summary>
        /// After the base completion, records the address and port in the recent-connection file
        /// and refreshes the combo box list. Any failure while loading, saving or refreshing is
        /// swallowed, so it cannot affect the connection already made.
        /// </summary>
        internal override void ConnectionComplete()
        {
            base.ConnectionComplete();

            try
            {
                RecentConnectionCache cache = null;
                if (File.Exists(RecentConnectionCache.Filename))
                {
                    cache = RecentConnectionCache.Load();
                }
                else
                {
                    cache = new RecentConnectionCache();
                }

                // Entries match on IP type, on the address ignoring case, and on the exact port
                // text: address "Host" and "host" on port "4505" reuse one entry, while the same
                // host on another port gets its own entry.
                var recentConnection = cache.FirstOrDefault(c => c.Type == RecentConnection.ConnectionType.IP && c.Address.ToLowerInvariant() == this.Address.ToLowerInvariant() && c.Port == this.Port);
                if (recentConnection == null)
                {
                    cache.Add(new RecentConnection { Type = RecentConnection.ConnectionType.IP, Address = this.Address, Port = this.Port, APIKey = string.Empty, LastAccessed = DateTime.UtcNow });
                }
                else
                {
                    // Refreshing LastAccessed moves an existing entry to the top of the
                    // newest-first ordering.
                    recentConnection.LastAccessed = DateTime.UtcNow;
                }

                cache.Save();

                IEnumerable<RecentConnection> availableRecentConnections = GetRecentConnections(5);
                if (availableRecentConnections != null && availableRecentConnections.Count() > 0)
                {
                    // The list is refilled in place, so it stays the same collection object the
                    // combo box is bound to.
                    this.RecentConnections.Clear();
                    foreach (var item in availableRecentConnections)
                    {
                        this.RecentConnections.Add(item);
                    }

                    // Entries come newest first, so index 0 is normally the connection just saved;
                    // selecting it also copies its port into the port box.
                    this.SelectedAddress = this.RecentConnections[0];
                }

                NotifyPropertyChanged("RecentConnections");
            }
            catch
            {
            }
        }

        internal override void SetEnabledState(bool enabled)
        {
            this.addressComboBox.IsEnabled = enabled;
            this.addressTextBox.IsEnabled = enabled;
            this.portTextBox.IsEnabled = enabled;
        }

        /// <summary>
        /// Loads the cache file and returns up to numberOfConnections IP entries, newest first, or
        /// null when the file is missing or cannot be loaded. The filtering, sorting and Take steps
        /// run over the loaded list each time the result is enumerated.
        /// </summary>
        private IEnumerable<RecentConnection> GetRecentConnections(int numberOfConnections)
        {
            if (File.Exists(RecentConnectionCache.Filename))
            {
                try
                {
                    return RecentConnectionCache.Load()
                .Where(c => c.Type == RecentConnection.ConnectionType.IP)
                .OrderByDescending(c => c.LastAccessed)
                .Take(numberOfConnections);
                }
                catch
                {
                }
            }

            return null;
        }

        private void UpdateAddressWatermark()
        {
            // Tag holds the address watermark text only while the address is empty; any typed text
            // clears it to an empty string.
            this.addressTextBox.Tag = this.Address != null && this.Address.Length > 0 ? string.Empty : Resource.CONNECTIONCONTROL_ADDRESS_WATERMARK;
        }

        private void UpdatePortWatermark()
        {
            // Same rule as the address box: the port watermark is shown in Tag only while the port
            // text is empty.
            this.portTextBox.Tag = this.Port != null && this.Port.Length > 0 ? string.Empty : Resource.CONNECTIONCONTROL_PORT_WATERMARK;
        }

        /// <summary>
        /// On focus, collapses the combo box and moves focus to addressTextBox.
        /// </summary>
        private void TempAddressTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.addressComboBox.Visibility = Visibility.Collapsed;
            this.addressTextBox.Focus();
        }
    }
}
