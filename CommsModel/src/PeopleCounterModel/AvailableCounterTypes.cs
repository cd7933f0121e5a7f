namespace PeopleCounterModel
{
    /// <summary>
    /// represents the available counter types the Detector supports
    /// </summary>
    public enum AvailableCounterTypes { BASIC_LINE, BASIC_EXTERNAL, SEQUENTIAL, ALTERNATIVE, SUMMATION, CUSTOM, DISABLED, CORRUPT, TAMPER }
}
