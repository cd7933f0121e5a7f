namespace PeopleCounterModel
{
    /// <summary>
    /// value representing a count mode managed by this library
    /// </summary>
    public enum CountMode { IMMEDIATE, IMMEDIATE_ANTI_DITHER, DEFERRED, DEFERRED_COUNT_U_TURNS, DEFERRED_ONLY_COUNT_U_TURNS, NOT_SET }
}
