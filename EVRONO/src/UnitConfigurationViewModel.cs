using System;
using System.Globalization;
using System.Windows;
using CommsModel;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
    /// <summary>
    /// One unit (master or counting node) in the configuration wizard: its position and mounting
    /// height with their validation, and whether its LEDs are flashing to identify it.
    /// </summary>
    public class UnitConfigurationViewModel : XYHeightValidationViewModelBase
    {
        /// <summary>
        /// The unit this view model edits.
        /// </summary>
        private readonly CommsObjectState model;

        /// <summary>
        /// Called whenever the validation state of a field may have changed.
        /// </summary>
        private readonly Action onValidationChanged;

        /// <summary>
        /// Whether the unit's LEDs are shown as flashing.
        /// </summary>
        private Visibility flashlights = Visibility.Collapsed;

        /// <summary>
        /// Initializes a new instance of the UnitConfigurationViewModel class with the unit's
        /// current position and height.
        /// </summary>
        /// <param name="model">The unit</param>
        /// <param name="onValidationChanged">Called whenever a field's validation state may have changed</param>
        internal UnitConfigurationViewModel(CommsObjectState model, Action onValidationChanged) :
            base(model.X, model.Y, model.Height, model.Lens)
        {
            this.model = model;
            this.onValidationChanged = onValidationChanged;
        }

        /// <summary>
        /// Gets the unit's name as shown in the list: its role and CAN ID.
        /// </summary>
        public string Name
        {
            get
            {
                return (this.model.WorldInfo.Master ? Resource.MASTER : Resource.NODE) + " (#" + this.model.CanID.ToString(CultureInfo.InvariantCulture) + ")";
            }
        }

        /// <summary>
        /// Gets or sets whether the unit's LEDs are shown as flashing.
        /// </summary>
        public Visibility Flashlights
        {
            get
            {
                return this.flashlights;
            }

            set
            {
                this.flashlights = value;
                this.NotifyPropertyChanged("Flashlights");
            }
        }

        /// <summary>
        /// Gets the unit this view model edits.
        /// </summary>
        internal CommsObjectState Model
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        /// Called when the user picks other units of measurement. The values are held in cm, so
        /// only the validation texts, which quote limits in the current units, are rebuilt, and the
        /// bindings read the values again to show them in the new units.
        /// </summary>
        public void UnitsOfMeasurementChanged()
        {
            this.ValidateAllFields();
            this.NotifyPropertyChanged("PositionX");
            this.NotifyPropertyChanged("PositionY");
            this.NotifyPropertyChanged("Height");
        }

        /// <summary>
        /// Passes the change of validation state on to the wizard.
        /// </summary>
        protected override void ValidationUpdated()
        {
            this.onValidationChanged();
        }
    }
}
