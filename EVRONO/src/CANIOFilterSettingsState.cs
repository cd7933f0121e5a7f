namespace EVRONO
{
    /// <summary>
    /// State of a channel's pulse-width gate limits: none set, at least one set, or one in error.
    /// </summary>
    public enum CANIOFilterSettingsState
    {
        NotSet,
        Set,
        Error
    }
}
