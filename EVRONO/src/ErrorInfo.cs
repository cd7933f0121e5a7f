namespace EVRONO
{
    /// <summary>
    /// Result of validating a single field: the error level and the
    /// information to display (empty when the value is correct)
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// Initializes a new instance of the ErrorInfo class
        /// </summary>
        public ErrorInfo()
        {
            // The default is a valid result, so validators only set fields when they find a
            // problem.
            this.ErrorType = ErrorInfoType.Correct;
            this.Information = string.Empty;
        }

        /// <summary>
        /// Gets or sets the error type
        /// </summary>
        public ErrorInfoType ErrorType { get; set; }

        /// <summary>
        /// Gets or sets the error information
        /// </summary>
        public string Information { get; set; }
    }
}
