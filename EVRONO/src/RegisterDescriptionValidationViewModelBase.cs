namespace EVRONO
{
    using System;
    using global::EVRONO.Windows;
    using UniversalModel;

    /// <summary>
    /// Validation class for Register description contents
    /// </summary>
    public abstract class RegisterDescriptionValidationViewModelBase : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// Storage for AlgorithmLayer
        /// </summary>
        private PeopleCounterAlgorithmLayer algorithmLayer;

        /// <summary>
        /// Storage for the DescriptionValidationState
        /// </summary>
        private int descriptionValidationState;

        /// <summary>
        /// Initializes a new instance of the RegisterDescriptionValidationViewModelBase class.
        /// </summary>
        /// <param name="description">Original Description</param>
        /// <param name="algIn">Algorithm layer</param>
        internal RegisterDescriptionValidationViewModelBase(string description, PeopleCounterAlgorithmLayer algIn)
        {
            // The layer must be assigned before validating, because the duplicate check reads the
            // device model through it.
            this.AlgorithmLayer = algIn;
            this.description = description;
            // Keeping the starting name lets a register keep its own name, in any letter case,
            // without being reported as a duplicate of itself.
            this.originalDescription = description;
            this.SetErrorState("Description", ValidateDescription(this.description, this.originalDescription, this.algorithmLayer));            
        }

        /// <summary>
        /// Storage for the Description 
        /// </summary>
        private string description = string.Empty;

        /// <summary>
        /// Gets or sets the Description property.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;

                // The new value is validated before listeners are notified, so anything reacting
                // to the change already sees the updated error state.
                ErrorInfo errorInfo = ValidateDescription(this.description, this.originalDescription, this.algorithmLayer);
                SetErrorState("Description", errorInfo);
                // Lets the derived class refresh command availability after the error state
                // changes.
                ValidationUpdated();
                NotifyPropertyChanged("Description");
                // The numeric state and the tooltip text are set last, from the same ErrorInfo
                // that was just stored.
                DescriptionValidationState = ErrorStateFlagToValidationState(errorInfo.ErrorType);
                DescriptionErrorString = errorInfo.Information;
            }
        }

        /// <summary>
        /// Storage for the DescriptionValidation Content 
        /// </summary>
        private string originalDescription = string.Empty;

        /// <summary>
        /// Storage for the DescrptionError 
        /// </summary>
        private string descriptionErrorString = string.Empty;

        /// <summary>
        /// Gets or sets the DescriptionValidationState property.
        /// </summary>
        /// <value>
        /// The DescriptionValidationState.
        /// </value>
        public int DescriptionValidationState
        {
            get
            {
                return this.descriptionValidationState;
            }

            protected set
            {
                this.descriptionValidationState = value;
                NotifyPropertyChanged("DescriptionValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the DescrptionErrorString property.
        /// </summary>
        /// <value>
        /// The DescrptionErrorString.
        /// </value>
        public string DescriptionErrorString
        {
            get
            {
                return this.descriptionErrorString;
            }

            set
            {
                this.descriptionErrorString = value;
                NotifyPropertyChanged("DescriptionErrorString");
            }
        }

        /// <summary>
        /// Gets or sets the AlgorithmLayer property.
        /// </summary>
        /// <value>
        /// AlgorithmLayer.
        /// </value>
        internal PeopleCounterAlgorithmLayer AlgorithmLayer
        {
            get
            {
                return this.algorithmLayer;
            }

            set
            {
                this.algorithmLayer = value;
            }
        }

        /// <summary>
        /// Notifies the parent it needs to update the can create flags of an alternative or sequential register
        /// </summary>
        protected abstract void ValidationUpdated();

        /// <summary>
        /// Validates the Description Value 
        /// </summary>
        /// <param name="val">Description Value</param>
        /// <param name="origVal">OriginalDescription Value</param>
        /// <param name="algIn">Algorithm Layer</param>
        /// <param name="allowDuplicates">Flag to allow duplicates</param>
        /// <returns>Error Information</returns>
        internal static ErrorInfo ValidateDescription(string val, string origVal, PeopleCounterAlgorithmLayer algIn, bool allowDuplicates = false)
        {
            ErrorInfo errorInfo = new ErrorInfo();
            // The IsNullOrEmpty test adds nothing, because IsNullOrWhiteSpace already covers null
            // and empty strings.
            if (string.IsNullOrWhiteSpace(val) || string.IsNullOrEmpty(val))
            {
                errorInfo.ErrorType = ErrorInfoType.Error;
                errorInfo.Information = Resource.REGISTERVALIDATION_TOOLTIP_VALUE_EMPTY;
            }
            else if (val.Length > 23)
            {
                errorInfo.ErrorType = ErrorInfoType.Error;
                errorInfo.Information = Resource.REGISTERVALIDATION_TOOLTIP_VALUE_TOO_LONG;
            }
            else
            {
                // A value equal to a non-empty original name, ignoring case, skips the duplicate
                // test; with an empty original, as when adding a new register, the test always
                // runs.
                if (!string.IsNullOrEmpty(origVal) && string.Equals(val, origVal, StringComparison.OrdinalIgnoreCase))
                {
                    // don't bother testing for duplicates        
                }
                else
                {
                    // The check runs only when algIn is not null; any result from
                    // IsCounterNameValid other than VALID is reported as a duplicate.
                    if (!allowDuplicates && algIn is PeopleCounterAlgorithmLayer && algIn.DeviceModel.IsCounterNameValid(val, false) != PeopleCounterAlgorithmLayerDeviceModel.VALID_COUNTER_NAME.VALID)
                    {
                        errorInfo.ErrorType = ErrorInfoType.Error;
                        errorInfo.Information = Resource.REGISTERVALIDATION_TOOLTIP_VALUE_DUPLICATE;
                    }
                }
            }

            // When every check passes, the returned ErrorInfo keeps the values it was constructed
            // with.
            return errorInfo;
        }
    }
}
