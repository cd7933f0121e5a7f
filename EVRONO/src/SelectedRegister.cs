using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace EVRONO
{
    /// <summary>
    /// One register row of an I/O channel: the register chosen from the channel's own copy of the
    /// available registers, and the width of the pulse the output gives for it.
    /// </summary>
    public class SelectedRegister : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// Pulse width a new row starts with, in ms.
        /// </summary>
        private const string DefaultPulseWidth = "45";

        /// <summary>
        /// The channel the row belongs to.
        /// </summary>
        private readonly CANIOViewModel parent;

        private AvailableRegister register;
        private string pulseWidth = DefaultPulseWidth;
        private string pulseWidthErrorString = string.Empty;

        /// <summary>
        /// Initializes a new instance of the SelectedRegister class. The row gets its own copy of
        /// the channel's available registers, so each row can disable the choices taken elsewhere,
        /// and starts on the first of them ("None").
        /// </summary>
        /// <param name="parent">The channel the row belongs to</param>
        public SelectedRegister(CANIOViewModel parent)
        {
            this.parent = parent;
            this.AvailableRegisters = new ObservableCollection<AvailableRegister>(parent.AvailableRegisterPool.Select(r => r.Clone()));
            this.register = this.AvailableRegisters.FirstOrDefault();
        }

        /// <summary>
        /// Raised when another register is chosen.
        /// </summary>
        public event EventHandler<EventArgs> SelectedRegisterChanged;

        /// <summary>
        /// Gets the registers this row can choose from.
        /// </summary>
        public ObservableCollection<AvailableRegister> AvailableRegisters { get; private set; }

        /// <summary>
        /// Gets or sets the chosen register.
        /// </summary>
        public AvailableRegister Register
        {
            get
            {
                return this.register;
            }

            set
            {
                this.register = value;
                this.ValidatePulseWidth();
                this.NotifyPropertyChanged("Register");
                if (this.SelectedRegisterChanged != null)
                {
                    this.SelectedRegisterChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the pulse width in ms, as typed.
        /// </summary>
        public string PulseWidth
        {
            get
            {
                return this.pulseWidth;
            }

            set
            {
                this.pulseWidth = value;
                this.ValidatePulseWidth();
                this.NotifyPropertyChanged("PulseWidth");
            }
        }

        /// <summary>
        /// Gets the text that explains the pulse width's validation state.
        /// </summary>
        public string PulseWidthErrorString
        {
            get
            {
                return this.pulseWidthErrorString;
            }

            private set
            {
                this.pulseWidthErrorString = value;
                this.NotifyPropertyChanged("PulseWidthErrorString");
            }
        }

        /// <summary>
        /// Checks the pulse width when a register is chosen: a whole number from 1 to 65535 ms. A
        /// row on "None" has no pulse, so it is never in error.
        /// </summary>
        private void ValidatePulseWidth()
        {
            ErrorInfo info = new ErrorInfo();
            int value;
            if (this.register != null && !this.register.IsNone && !this.register.CategoryTitle)
            {
                if (!int.TryParse(this.pulseWidth, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    info.ErrorType = ErrorInfoType.Error;
                    info.Information = "Value must be a number";
                }
                else if (value < 1 || value > ushort.MaxValue)
                {
                    info.ErrorType = ErrorInfoType.Error;
                    info.Information = "Value must be a number between 1 and 65535";
                }
            }

            this.SetErrorState("PulseWidth", info);
            this.PulseWidthErrorString = info.Information;
            this.parent.ValidationUpdated();
        }
    }
}
