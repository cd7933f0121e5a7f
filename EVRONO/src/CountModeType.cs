namespace EVRONO
{
    /// <summary>
    /// The count modes offered by the tuning settings.
    /// </summary>
    public enum CountModeEnum
    {
        DEFERRED,
        IMMEDIATE
    }

    /// <summary>
    /// A display item pairing a count mode with its label.
    /// </summary>
    public class CountModeType
    {
        public string Identity { get; set; }
        public CountModeEnum Mode { get; set; }
    }
}
