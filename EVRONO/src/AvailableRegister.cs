using VelriBex;
namespace EVRONO
{
    /// <summary>
    /// ViewModel interface for available register choices
    /// </summary>
    public class AvailableRegister : ViewModelBase
    {
        /// <summary>
        /// Storage for enabled property
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Storage for name
        /// </summary>
        private string name;

        /// <summary>
        /// Initializes a new instance of the AvailableRegister class  
        /// </summary>
        /// <param name="parent">Parent of object</param>
        public AvailableRegister(CANIOViewModel parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is a category header
        /// </summary>
        public bool CategoryTitle { get; set; }

        /// <summary>
        /// Gets or sets the description of the register
        /// </summary>
        /// <value>Displayed name</value>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;

                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the input channel ID
        /// </summary>
        /// <value>Input channel</value>
        public int InputChannelID { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the register is enabled for connecting
        /// </summary>
        /// <value>Enabled flag value</value>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
                this.NotifyPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Gets or sets the parent CANIOViewModel
        /// </summary>
        /// <value>Parent</value>
        public CANIOViewModel Parent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not a single selection or multiple selection is valid
        /// </summary>
        /// <value>Flag to allow multiple selections</value>
        public bool AllowMultipleSelections { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this register represents the 'None' option
        /// </summary>
        public bool IsNone { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this register represents the heartbeat option
        /// </summary>
        public bool IsHeartBeat { get; set; }

        /// <summary>
        /// Returns the string value of the register
        /// </summary>
        /// <returns>String for control type</returns>
        public override string ToString()
        {
            string value = string.Empty;
            // Category headers are shown without the " - " prefix, so items under a header appear
            // indented beneath it.
            if (this.CategoryTitle)
            {
                value += string.Empty;
            }
            else
            {
                value += " - ";
            }

            value += this.Name;

            if (!this.Enabled)
            {
                value += " (Disabled)";
            }

            // The text shows the category prefix, the name and the disabled marker only.
            return value;
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>Cloned instance.</returns>
        public AvailableRegister Clone()
        {
            // The clone keeps the same Parent object rather than a copy of it.
            AvailableRegister ar = new AvailableRegister(this.Parent);
            ar.AllowMultipleSelections = this.AllowMultipleSelections;
            ar.CategoryTitle = this.CategoryTitle;
            ar.Enabled = this.Enabled;
            ar.Name = this.Name;
            ar.IsHeartBeat = this.IsHeartBeat;
            ar.IsNone = this.IsNone;
            ar.InputChannelID = this.InputChannelID;
            return ar;
        }

        /// <summary>
        /// Is this a logical copy of AvailableRegister
        /// </summary>
        /// <param name="other">Register to compare with</param>
        /// <returns>True or False</returns>
        public bool IsLogicallySameAs(AvailableRegister other)
        {
            if (other == null)
            {
                return false;
            }

            // Only the multiple-selection flag and the name, ignoring case, are compared; Enabled,
            // InputChannelID, IsNone and IsHeartBeat are not part of the match.
            return this.AllowMultipleSelections == other.AllowMultipleSelections && string.Compare(this.Name, other.Name, System.StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
