/*
 * Serves as the abstract base for one connection choice, shown as an item in a combo box.
 * Subclasses supply the mode, address, port, baud rate, validation and connect logic. The
 * constructor keeps the dialog, its content template and two callbacks for subclasses. It labels
 * the item with the mode name and binds the item's selection two-way to the subclass's
 * IsChosenType.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.ComponentModel;

namespace JaldeRix
{
    public abstract class ConnectionType : ComboBoxItem, INotifyPropertyChanged
    {
        public ConnectionType(PritaraDialog dialog, ContentPresenter contentPresenter, Action<bool> isBusyCallback, Action<bool> canConnectCallback)
        {
            Dialog = dialog;
            DialogTemplate = contentPresenter.ContentTemplate;

            IsBusyCallback = isBusyCallback;
            CanConnectCallback = canConnectCallback;

            // ConnectionTypeName reads the abstract Mode during base construction, so a subclass's
            // Mode must work before that subclass's own constructor body runs.
            Content = this.ConnectionTypeName;

            // With RelativeSource Self, the item binds to its own IsChosenType. PropertyChanged
            // writes a selection back at once. Subclasses must raise
            // NotifyPropertyChanged("IsChosenType") for their changes to reach IsSelected.
            var binding = new Binding("IsChosenType") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            SetBinding(ComboBoxItem.IsSelectedProperty, binding);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        protected readonly PritaraDialog Dialog;
        protected readonly DataTemplate DialogTemplate;
        protected readonly Action<bool> IsBusyCallback;
        protected readonly Action<bool> CanConnectCallback;

        #endregion

        #region Instance

        public abstract ConnectionMode Mode { get; }
        public string ConnectionTypeName
        { 
            get { return Mode.ToString(); } 
        } 

        public abstract bool IsChosenType { get; set; }
        public abstract string Address { get; set; }

        public abstract string Port { get; set; }

        public abstract int BaudRate { get; set; }
        

        #endregion

        #region Logic

        public void NotifyPropertyChanged(string property)
        {
            // Without this check, raising the event with no subscribers would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public abstract bool Validate();

        #endregion

        #region Interface

        internal abstract Connection Connect();

        internal abstract void Connect(string friendlySerial, Action<Connection> callback);

        internal abstract void SetEnabledState(bool enabled);

        internal virtual void SetDisconnectedState()
        { }

        internal virtual void ConnectionComplete()
        { }
        
        /// <summary>
        /// Hides the dialog by clearing its Display flag. Subclasses may override this to add
        /// steps.
        /// </summary>
        public virtual void CloseDialog()
        {
            Dialog.Display = false;
        }

        #endregion

        public override string ToString()
        {
            return this.ConnectionTypeName;
        }
    }
}
