namespace EVRONO
{
    /// <summary>
    /// The level of a field's validation result.
    /// </summary>
    public enum ErrorInfoType
    {
        Correct,
        Warning,
        Error,
        None = Correct
    }
}
