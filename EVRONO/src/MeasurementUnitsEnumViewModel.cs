namespace EVRONO
{
    using System.Xml.Serialization;
    using DetectorModel;
    using VelriBex;

    /// <summary>
    /// Class to manage data entered about the unit by the user.
    /// </summary>
    public class MeasurementUnitsEnumViewModel : ViewModelBase
    {
        /// <summary>
        /// The unit enum
        /// </summary>
        private MeasurementUnit unitEnum = MeasurementUnit.Metric;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementUnitsEnumViewModel"/> class.
        /// </summary>
        public MeasurementUnitsEnumViewModel()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the unit enum.
        /// </summary>
        /// <value>The unit enum.</value>
        public MeasurementUnit UnitEnum
        {
            get
            {
                return this.unitEnum;
            }

            set
            {
                // Skipping equal values keeps bindings from hearing a change notification when the
                // user picks the unit already set, such as Metric again on a fresh instance.
                if (this.unitEnum != value)
                {
                    this.unitEnum = value;
                    // The name string must match the property name exactly, or bound controls
                    // never refresh.
                    this.NotifyPropertyChanged("UnitEnum");
                }
            }
        }
    }
}
