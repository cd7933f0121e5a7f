/*
 * A ConnectionType for serial ports. The constructor reads the port names once, fills a combo box
 * found in the dialog's data template, and reports through CanConnectCallback whether a port is
 * selected. Address and Port both read and write the selected port name. Connect builds a
 * SerialPort with the chosen name, the baud rate and a larger read buffer, and hands it to
 * ConnectionManager.Instance.Connect. The overload that takes a serial and a callback is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace JaldeRix
{
  public class SerialConnection : ConnectionType
  {
    #region Constructors
    /// <summary>
    /// The port list is taken once, so ports that appear later are missing until a new instance is
    /// created. The combo ends up hidden until IsChosenType is set to true.
    /// </summary>
    public SerialConnection(
      PritaraDialog dialog,
      ContentPresenter contentPresenter,
      Action<bool> isBusyCallback,
      Action<bool> canConnectCallback) : base(dialog, contentPresenter, isBusyCallback, canConnectCallback)
    {
      // Serial port options
      SerialPorts = new List<string>(SerialPort.GetPortNames());

      // Get serial port selector
      serialPortComboBox = (ComboBox)VisualTreeUtilities.GetElementFromDataTemplate(
        DialogTemplate,
        SerialPortComboBoxName,
        contentPresenter);
      // Attached before ItemsSource and SelectedIndex are set, so the automatic first selection
      // already reports whether a connection is possible.
      serialPortComboBox.SelectionChanged += (s, e) => CanConnectCallback.Invoke(Validate());
      serialPortComboBox.ItemsSource = SerialPorts;
      if (SerialPorts.Count > 0)
      {
        serialPortComboBox.SelectedIndex = 0;
      }

      // Toggle visibility
      IsChosenType = false;
      NotifyPropertyChanged("IsChosenType");
    }
    #endregion Constructors

    #region Public Properties
    public override ConnectionMode Mode { get { return ConnectionMode.SERIAL; } }

    public override bool IsChosenType
    {
      get
      {
        return isChosenType;
      }

      // Choosing this type re-validates and focuses the combo. Hidden, unlike Collapsed, keeps the
      // combo's layout space.
      set
      {
        isChosenType = value;
        if (isChosenType)
        {
          CanConnectCallback.Invoke(Validate());
          serialPortComboBox.Visibility = System.Windows.Visibility.Visible;
          serialPortComboBox.Focus();
        }
        else
        {
          serialPortComboBox.Visibility = System.Windows.Visibility.Hidden;
        }
      }
    }

    public List<string> SerialPorts { get; private set; }

    /// <summary>
    /// SelectedValue is null when nothing is selected. The setter ignores names that are not in the
    /// list, so "COM9" when absent leaves the selection alone and raises no callback.
    /// </summary>
    public string SelectedSerialPort
    {
      get
      {
        return (string)serialPortComboBox.SelectedValue;
      }

      set
      {
        if (serialPortComboBox.Items.Contains(value))
        {
          serialPortComboBox.SelectedItem = value;
          CanConnectCallback.Invoke(Validate());
        }
      }
    }

    /// <summary>
    /// Address and Port are the same value, and both setters raise the change for
    /// SelectedSerialPort rather than for their own names.
    /// </summary>
    public override string Address
    {
      get
      {
        return SelectedSerialPort;
      }

      set
      {
        SelectedSerialPort = value;
        NotifyPropertyChanged("SelectedSerialPort");
      }
    }

    public override string Port
    {
      get
      {
        return SelectedSerialPort;
      }

      set
      {
        SelectedSerialPort = value;
        NotifyPropertyChanged("SelectedSerialPort");
      }
    }

    /// <summary>
    /// The setter does no checking, and the value is used only when Connect builds the port. The
    /// default is 115200.
    /// </summary>
    public override int BaudRate
    {
      get
      {
        return baudRate;
      }

      set
      {
        baudRate = value;
      }
    }
    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// True only when a port name is selected.
    /// </summary>
    public override bool Validate()
    {
      var serialPortIsValid = !string.IsNullOrEmpty(SelectedSerialPort);

      return serialPortIsValid;
    }
    #endregion Public Methods

    #region Internal Methods
    internal override Connection Connect()
    {
      // Only the port name, BaudRate and ReadBufferSize (20480 bytes) are set. Every other setting
      // keeps the SerialPort default.
      var serialPort = new SerialPort(SelectedSerialPort);
      serialPort.BaudRate = baudRate;

      // Set a large buffer-- Camera is chatty and continually streaming data
      serialPort.ReadBufferSize = 1024 * 20;

      // Connect
      return ConnectionManager.Instance.Connect(serialPort);
    }

    /// <summary>
    /// Serial connections only support the parameterless Connect, so this always throws
    /// NotSupportedException.
    /// </summary>
    internal override void Connect(string friendlySerial, Action<Connection> callback)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Enabling or disabling touches only the port combo box.
    /// </summary>
    internal override void SetEnabledState(bool enabled)
    {
      serialPortComboBox.IsEnabled = enabled;
    }
    #endregion Internal Methods

    #region Private Fields
    private readonly ComboBox serialPortComboBox;

    private bool isChosenType;
    private int baudRate = 115200;

    /// <summary>
    /// Must match the name given to the combo box in DialogTemplate, or the lookup in the
    /// constructor fails.
    /// </summary>
    private const string SerialPortComboBoxName = "SerialPortComboBox";
    #endregion Private Fields
  }
}
