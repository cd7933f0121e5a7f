namespace EVRONO
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using VelriBex;

    /// <summary>
    /// Base viewmodels DataErrorInfo
    /// </summary>
    public abstract class ViewModelDataErrorInfoBase : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Error informaiton
        /// </summary>
        private readonly Dictionary<string, ErrorInfo> errorInfo;

        /// <summary>
        /// Initializes a new instance of the ViewModelDataErrorInfoBase class
        /// </summary>
        protected ViewModelDataErrorInfoBase()
        {
            // Entries are keyed by property name, so each property holds at most one ErrorInfo at
            // a time.
            this.errorInfo = new Dictionary<string, ErrorInfo>();
        }

        /// <summary>
        /// Gets a message that describes any validation errors for this view model as a whole
        /// </summary>
        /// <value>Error string</value>
        public string Error
        {
            get
            {
                // The view model as a whole never reports an error through IDataErrorInfo;
                // per-property errors come only from the indexer.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the message that describes any validation errors for the specified property or field
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <value>Error string</value>
        public string this[string columnName]
        {
            get
            {
                // Only entries of type Error are returned to the binding; a Warning yields an
                // empty string, so WPF shows no validation error for warnings.
                if (this.errorInfo.ContainsKey(columnName) && this.errorInfo[columnName].ErrorType == ErrorInfoType.Error)
                {
                    return this.errorInfo[columnName].Information;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Re-initialises the error model
        /// </summary>
        public void InitErrorModel()
        {
            // Clears every stored state, so GetViewModelErrorState returns Correct until
            // SetErrorState is called again.
            this.errorInfo.Clear();
        }

        /// <summary>
        /// Sets the error states for a specific field
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="error">Error information</param>
        public void SetErrorState(string propertyName, ErrorInfo error)
        {
            // An existing entry is updated field by field rather than replaced, so the caller's
            // ErrorInfo object is not stored for a key already present.
            if (this.errorInfo.ContainsKey(propertyName))
            {
                this.errorInfo[propertyName].ErrorType = error.ErrorType;
                this.errorInfo[propertyName].Information = error.Information;
            }
            else
            {
                // The first call for a property stores the caller's ErrorInfo object itself, so
                // later changes the caller makes to that object show through here.
                this.errorInfo.Add(propertyName, error);
            }
        }

        /// <summary>
        /// Gets the view model error state
        /// </summary>
        /// <returns>Error information type</returns>
        public ErrorInfoType GetViewModelErrorState()
        {
            int numErrors = 0;
            int numWarnings = 0;

            foreach (KeyValuePair<string, ErrorInfo> error in this.errorInfo)
            {
                if (error.Value.ErrorType == ErrorInfoType.Error)
                {
                    numErrors++;
                }
                else if (error.Value.ErrorType == ErrorInfoType.Warning)
                {
                    numWarnings++;
                }
            }

            // Errors outrank warnings: one error and three warnings gives Error; no errors and one
            // warning gives Warning; an empty dictionary gives Correct.
            return numErrors > 0 ? ErrorInfoType.Error : (numWarnings > 0 ? ErrorInfoType.Warning : ErrorInfoType.Correct);
        }

        /// <summary>
        /// Gets the first error.
        /// </summary>
        /// <returns>Error information for first value where error type is an error, otherwise null</returns>
        public ErrorInfo GetFirstError()
        {
            // Dictionary enumeration order is not guaranteed, so "first" means any one error and
            // not necessarily the earliest one set.
            foreach (KeyValuePair<string, ErrorInfo> error in this.errorInfo)
            {
                if (error.Value.ErrorType == ErrorInfoType.Error)
                {
                    return error.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first warning.
        /// </summary>
        /// <returns>Error information for first value where error type is a warning, otherwise null</returns>
        public ErrorInfo GetFirstWarning()
        {
            foreach (KeyValuePair<string, ErrorInfo> error in this.errorInfo)
            {
                if (error.Value.ErrorType == ErrorInfoType.Warning)
                {
                    return error.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the sate flag to the validation flag
        /// </summary>
        /// <param name="eit">Error information type</param>
        /// <returns>Error state as int</returns>
        protected static int ErrorStateFlagToValidationState(ErrorInfoType eit)
        {
            // The numbers 0, 1 and 2 are the values exposed through DescriptionValidationState;
            // any other enum value maps to 0, the same as Correct.
            switch (eit)
            {
                case ErrorInfoType.Correct:
                    return 0;
                case ErrorInfoType.Warning:
                    return 1;
                case ErrorInfoType.Error:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
