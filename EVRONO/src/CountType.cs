namespace EVRONO
{
    /// <summary>
    /// The counts shown in the counts panel: the user's counts (since the last user reset) or the
    /// unit's system counts.
    /// </summary>
    public enum CountEnum
    {
        USER,
        SYSTEM
    }

    /// <summary>
    /// A display item pairing a count type with its label.
    /// </summary>
    public class CountType
    {
        public string Identity { get; set; }
        public CountEnum Type { get; set; }
    }
}
