using System;
using System.Globalization;
using System.Windows.Data;
using CommsModel;
using DorlaTia.BlackfinCore;
using JaldeRix;
using Resource = EVRONO.Windows.Resource;
using EVRONO.Windows.Converters;

namespace EVRONO
{
    /// <summary>
    /// Base class for the view models that have XYHeight validations
    /// </summary>
    public abstract class XYHeightValidationViewModelBase : ViewModelDataErrorInfoBase
    {
        /// <summary>
        /// Represents the x position for counter settings.
        /// </summary>
        private string positionX = string.Empty;

        /// <summary>
        /// Represents the y position for counter settings.
        /// </summary>
        private string positionY = string.Empty;

        /// <summary>
        /// Represents the height for counter settings.
        /// </summary>
        private string height = string.Empty;

        /// <summary>
        /// Represents the lens type for counter settings.
        /// </summary>
        private LensType lens = LensType.TRK_LENS_60;

        /// <summary>
        /// Validation state of the X Position.
        /// </summary>
        private int positionXValidationState = 0;

        /// <summary>
        /// Validation state of the Y Position.
        /// </summary>
        private int positionYValidationState = 0;

        /// <summary>
        /// Validation state of the height.
        /// </summary>
        private int heightValidationState = 0;

        /// <summary>
        /// X and Y Position contents information
        /// </summary>
        private string positionXErrorString = string.Empty, positionYErrorString = string.Empty;

        /// <summary>
        /// Height Validation Error string
        /// </summary>
        private string heightErrorString = string.Empty;

        /// <summary>
        /// Initializes a new instance of the XYHeightValidationViewModelBase class
        /// </summary>
        /// <param name="x">The x position</param>
        /// <param name="y">The y position</param>
        /// <param name="height">The mounting height</param>
        /// <param name="lensIn">The type of lens</param>
        protected XYHeightValidationViewModelBase(short x, short y, short height, LensType lensIn)
        {
            // Values are kept as invariant-culture strings so they round-trip through the same
            // short.TryParse used by the validators and the Int16.Parse on save.
            this.positionX = x.ToString(CultureInfo.InvariantCulture);
            this.positionY = y.ToString(CultureInfo.InvariantCulture);
            this.height = height.ToString(CultureInfo.InvariantCulture);
            this.lens = lensIn;

            // Validation flow will be as follows.
            // Height, X pos, then Y pos.
            ValidateAllFields();
        }

        /// <summary>
        /// Gets or sets the x position, this also updates the validation
        /// </summary>
        public string PositionX
        {
            get
            {
                return this.positionX;
            }

            set
            {
                {
                    this.positionX = value;

                    // validate the input for x position
                    var xValidation = ValidateXPos(this.positionX);

                    // SetErrorState must run before ValidationUpdated so the save button's
                    // CanExecute reads the new error state, not the previous one.
                    SetErrorState("PositionX", xValidation);
                    ValidationUpdated();
                    NotifyPropertyChanged("PositionX");

                    // The state and tooltip text are set after the value notification, so bindings
                    // see the new value first and then its validation.
                    PositionXValidationState = ErrorStateFlagToValidationState(xValidation.ErrorType);
                    PositionXErrorString = xValidation.Information;
                }
            }
        }

        /// <summary>
        /// Gets or sets the position X validation state
        /// </summary>
        public int PositionXValidationState
        {
            get
            {
                return this.positionXValidationState;
            }

            protected set
            {
                this.positionXValidationState = value;
                NotifyPropertyChanged("PositionXValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the position X error string
        /// </summary> 
        public string PositionXErrorString
        {
            get
            {
                return this.positionXErrorString;
            }

            set
            {
                this.positionXErrorString = value;
                NotifyPropertyChanged("PositionXErrorString");
            }
        }

        /// <summary>
        /// Gets or sets the y position, this also updates the validation
        /// </summary>
        public string PositionY
        {
            get
            {
                return this.positionY;
            }

            set
            {
                {
                    this.positionY = value;

                    // validate the input for y position
                    var yValidation = ValidateYPos(this.positionY);

                    SetErrorState("PositionY", yValidation);
                    ValidationUpdated();
                    NotifyPropertyChanged("PositionY");

                    PositionYValidationState = ErrorStateFlagToValidationState(yValidation.ErrorType);
                    PositionYErrorString = yValidation.Information;
                }
            }
        }

        /// <summary>
        /// Gets or sets the position Y validation state
        /// </summary>
        public int PositionYValidationState
        {
            get
            {
                return this.positionYValidationState;
            }

            set
            {
                this.positionYValidationState = value;
                NotifyPropertyChanged("PositionYValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the position Y error string
        /// </summary>       
        public string PositionYErrorString
        {
            get
            {
                return this.positionYErrorString;
            }

            set
            {
                this.positionYErrorString = value;
                NotifyPropertyChanged("PositionYErrorString");
            }
        }


        /// <summary>
        /// Gets or sets the height, this also updates the validation
        /// </summary>
        public string Height
        {
            get
            {
                return this.height;
            }

            set
            {
                {
                    this.height = value;

                    // validate the input for height
                    var heightValidation = ValidateHeight(this.height, this.lens);

                    SetErrorState("Height", heightValidation);
                    ValidationUpdated();
                    NotifyPropertyChanged("Height");

                    HeightValidationState = ErrorStateFlagToValidationState(heightValidation.ErrorType);
                    HeightErrorString = heightValidation.Information;
                }
            }
        }

        /// <summary>
        /// Gets or sets the height validation state
        /// </summary>
        public int HeightValidationState
        {
            get
            {
                return this.heightValidationState;
            }

            set
            {
                this.heightValidationState = value;
                NotifyPropertyChanged("HeightValidationState");
            }
        }

        /// <summary>
        /// Gets or sets the height error string
        /// </summary>        
        public string HeightErrorString
        {
            get
            {
                return this.heightErrorString;
            }

            set
            {
                this.heightErrorString = value;
                NotifyPropertyChanged("HeightErrorString");
            }
        }

        /// <summary>
        /// Validate all fields
        /// </summary>
        public void ValidateAllFields()
        {
            // Height, X pos, then Y pos.
            var heightValidation = ValidateHeight(this.height, this.lens);
            // The order matches the setters: height, then X, then Y. The bound state and error
            // text are set before the error model is updated.
            HeightValidationState = ErrorStateFlagToValidationState(heightValidation.ErrorType);
            HeightErrorString = heightValidation.Information;

            // validate the input for x position
            var xValidation = ValidateXPos(this.positionX);
            PositionXValidationState = ErrorStateFlagToValidationState(xValidation.ErrorType);
            PositionXErrorString = xValidation.Information;

            // validate the input for y position
            var yValidation = ValidateYPos(this.positionY);
            PositionYValidationState = ErrorStateFlagToValidationState(yValidation.ErrorType);
            PositionYErrorString = yValidation.Information;

            // X Y Pos validations set here
            SetErrorState("PositionX", xValidation);
            // The error model is updated last and without calling ValidationUpdated; callers that
            // need the save button refreshed must call it themselves.
            SetErrorState("PositionY", yValidation);

            // Height validation check
            SetErrorState("Height", heightValidation);
        }

        /// <summary>
        /// Called whenever the validation state of a field has been updated
        /// </summary>
        protected abstract void ValidationUpdated();

        /// <summary>
        /// Validation logic for XPos
        /// </summary>
        /// <param name="val">value in string</param>       
        protected static ErrorInfo ValidateXPos(string val)
        {
            short posXval = 0;
            ErrorInfo tempResult = new ErrorInfo();

            // empty and null value check
            if (string.IsNullOrWhiteSpace(val) || string.IsNullOrEmpty(val))
            {
                tempResult.ErrorType = ErrorInfoType.Error;
                tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_EMPTY;
            }
            else
            {
                // in case the value entered is not a number/short or is out of range of short data type
                if (!short.TryParse(val, out posXval))
                {
                    tempResult.ErrorType = ErrorInfoType.Error;
                    tempResult.Information = GetStringForOverRangeLimit(Resource.CONFIGURATIONWIZARD_TOOLTIP_X_RANGE);
                }
                else
                {
                    // in case the value is within the range of short
                    // but outside the range of the tracker region
                    if (posXval < -10000 || posXval > 10000)
                    {
                        tempResult.ErrorType = ErrorInfoType.Error;
                        tempResult.Information = GetStringForOverRangeLimit(Resource.CONFIGURATIONWIZARD_TOOLTIP_X_RANGE);
                    }
                }
            }

            // A value in range returns the default ErrorInfo, which is Correct with empty
            // information.
            return tempResult;
        }

        /// <summary>
        /// Validation logic for YPos
        /// </summary>
        /// <param name="val">value in string</param>
        protected static ErrorInfo ValidateYPos(string val)
        {
            short posYval = 0;
            ErrorInfo tempResult = new ErrorInfo();

            // empty and null value check
            if (string.IsNullOrWhiteSpace(val) || string.IsNullOrEmpty(val))
            {
                tempResult.ErrorType = ErrorInfoType.Error;
                tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_EMPTY;
            }
            else
            {
                // in case the value entered is not a number/short or is out of range of short data type
                if (!short.TryParse(val, out posYval))
                {
                    tempResult.ErrorType = ErrorInfoType.Error;
                    tempResult.Information = GetStringForOverRangeLimit(Resource.CONFIGURATIONWIZARD_TOOLTIP_Y_RANGE);
                }
                else
                {
                    // in case the value is within the range of short
                    // but outside the range of the tracker region
                    if (posYval < -10000 || posYval > 10000)
                    {
                        tempResult.ErrorType = ErrorInfoType.Error;
                        tempResult.Information = GetStringForOverRangeLimit(Resource.CONFIGURATIONWIZARD_TOOLTIP_Y_RANGE);
                    }
                }
            }

            return tempResult;
        }

        /// <summary>
        /// Validation logic for height
        /// </summary>
        /// <param name="val">height in string</param>
        /// <param name="lensType">type of lens (degree)</param>
        protected static ErrorInfo ValidateHeight(string val, LensType lensType)
        {
            HeightValidationRanges heightValidationRanges;
            ErrorInfo tempResult = new ErrorInfo();

            // get the height ranges for the lens
            heightValidationRanges = GetHeightWarningAndErrorRanges(lensType);

            // if lens value is valid, min and max are valid values and min is lesser than max
            if ((heightValidationRanges != null) && (heightValidationRanges.HeightMaxWarningBoundary > 0) && (heightValidationRanges.HeightMaxErrorBoundary > 0) && (heightValidationRanges.HeightMaxErrorBoundary > heightValidationRanges.HeightMaxWarningBoundary))
            {
                // get user input value
                // value returned right now is in cm
                short height = 0;

                // empty and null value case
                if (string.IsNullOrWhiteSpace(val) || string.IsNullOrEmpty(val))
                {
                    tempResult.ErrorType = ErrorInfoType.Error;
                    tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_EMPTY;
                }
                else
                {
                    // in case the value entered is not a number/short or is out of range of short data type
                    if (!short.TryParse(val, out height))
                    {
                        tempResult.ErrorType = ErrorInfoType.Error;
                        tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_MOUNTINGHEIGHT;
                    }
                    else
                    {
                        // in case the value entered is greater than maximum number allowed
                        if (height > heightValidationRanges.HeightMaxErrorBoundary)
                        {
                            tempResult.ErrorType = ErrorInfoType.Error;
                            // The bound is stored in cm; ConvertcmToInches returns it unchanged
                            // when the unit is centimetres and floors it to inches otherwise, e.g.
                            // 480 cm becomes 188.
                            tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_GREATER_LIMIT + ConvertcmToInches(heightValidationRanges.HeightMaxErrorBoundary).ToString(CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // in case the value entered is between the maximum number allowed warning and error
                            // do not flag as error but provide a warning
                            if ((height >= heightValidationRanges.HeightMaxWarningBoundary) && (height <= heightValidationRanges.HeightMaxErrorBoundary))
                            {
                                tempResult.ErrorType = ErrorInfoType.Warning;
                                // Both warning branches report the error boundary, not the warning
                                // boundary, in their message.
                                tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_APP_LIMIT + ConvertcmToInches(heightValidationRanges.HeightMaxErrorBoundary).ToString(CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                // in case the value entered is lesser than minimum number allowed
                                if (height < heightValidationRanges.HeightMinErrorBoundary)
                                {
                                    tempResult.ErrorType = ErrorInfoType.Error;
                                    tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_LESS_LIMIT + ConvertcmToInches(heightValidationRanges.HeightMinErrorBoundary).ToString(CultureInfo.CurrentCulture);
                                }
                                else
                                {
                                    // in case the value entered is between the minimum number allowed warning and error
                                    // do not flag as error but provide a warning
                                    if ((height <= heightValidationRanges.HeightMinWarningBoundary) && (height >= heightValidationRanges.HeightMinErrorBoundary))
                                    {
                                        tempResult.ErrorType = ErrorInfoType.Warning;
                                        tempResult.Information = Resource.CONFIGURATIONWIZARD_TOOLTIP_VALUE_APP_LIMIT + ConvertcmToInches(heightValidationRanges.HeightMinErrorBoundary).ToString(CultureInfo.CurrentCulture);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return tempResult;
        }

        /// <summary>
        /// Gets the min and max value of warning and error range (in cm) based on the lens
        /// </summary>
        /// <param name="lens">lens value</param>        
        private static HeightValidationRanges GetHeightWarningAndErrorRanges(LensType lens)
        {
            // Every bound is in cm. Warning bounds sit inside error bounds, so each lens has min
            // error < min warning < max warning < max error.
            var heightValidationRanges = new HeightValidationRanges();

            switch (lens)
            {
                case LensType.TRK_LENS_60:
                    heightValidationRanges.HeightMinWarningBoundary = 250;
                    heightValidationRanges.HeightMaxWarningBoundary = 450;
                    heightValidationRanges.HeightMinErrorBoundary = 220;
                    heightValidationRanges.HeightMaxErrorBoundary = 480;
                    break;
                case LensType.TRK_LENS_50:
                    heightValidationRanges.HeightMinWarningBoundary = 320;
                    heightValidationRanges.HeightMaxWarningBoundary = 550;
                    heightValidationRanges.HeightMinErrorBoundary = 280;
                    heightValidationRanges.HeightMaxErrorBoundary = 590;
                    break;
                case LensType.TRK_LENS_40:
                    heightValidationRanges.HeightMinWarningBoundary = 400;
                    heightValidationRanges.HeightMaxWarningBoundary = 700;
                    heightValidationRanges.HeightMinErrorBoundary = 350;
                    heightValidationRanges.HeightMaxErrorBoundary = 750;
                    break;
                case LensType.TRK_LENS_20:
                    heightValidationRanges.HeightMinWarningBoundary = 800;
                    heightValidationRanges.HeightMaxWarningBoundary = 1450;
                    heightValidationRanges.HeightMinErrorBoundary = 700;
                    heightValidationRanges.HeightMaxErrorBoundary = 1550;
                    break;
                case LensType.TRK_LENS_90:
                    heightValidationRanges.HeightMinWarningBoundary = 250;
                    heightValidationRanges.HeightMaxWarningBoundary = 450;
                    heightValidationRanges.HeightMinErrorBoundary = 225;
                    heightValidationRanges.HeightMaxErrorBoundary = 475;
                    break;
                default:
                    // A null result tells ValidateHeight to skip height checking.
                    return null;
            }

            return heightValidationRanges;
        }

        /// <summary>
        /// get the limit query string for error indication
        /// </summary> 
        private static string GetStringForOverRangeLimit(string message)
        {
            string overRangeLimit = string.Empty;

            if (MainViewModel.CurrentUnitsOfMeasurement == UnitOfMeasurement.YARD)
            {
                // The -10000..10000 cm range shown in inches: 10000 / 2.54 floored gives 3937, so
                // the text reads "-3937 to 3937".
                overRangeLimit = message + "-" + ConvertcmToInches(10000).ToString(CultureInfo.InvariantCulture) + " to " + ConvertcmToInches(10000).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                overRangeLimit = message + " -10000 to 10000";
            }

            return overRangeLimit;
        }

        /// <summary>
        /// convert centimeters to inches if user imperial unit system
        /// convenience function
        /// </summary>
        /// <param name="value">in value parameter</param>
        /// <returns>converted value</returns>
        private static int ConvertcmToInches(int value)
        {
            IValueConverter convert = new CmToInchConverter();
            // The converter reads the global unit setting, so the returned number is in inches
            // only when inches are selected; otherwise it is the cm value unchanged.
            int valInInch = (int)convert.Convert(value, null, null, null);
            return valInInch;
        }

        /// <summary>
        /// Holds the warning and error height boundaries for a lens
        /// </summary>
        private class HeightValidationRanges
        {
            /// <summary>
            /// Gets or sets the maximum height warning boundary
            /// </summary>
            public int HeightMaxWarningBoundary { get; set; }

            /// <summary>
            /// Gets or sets the minimum height warning boundary
            /// </summary>
            public int HeightMinWarningBoundary { get; set; }

            /// <summary>
            /// Gets or sets the maximum height error boundary
            /// </summary>
            public int HeightMaxErrorBoundary { get; set; }

            /// <summary>
            /// Gets or sets the minimum height error boundary
            /// </summary>
            public int HeightMinErrorBoundary { get; set; }
        }
    }
}
