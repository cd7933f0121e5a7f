namespace DetectorModel
{
    /// <summary>
    /// The system of units the user enters and reads lengths in.
    /// </summary>
    public enum MeasurementUnit
    {
        Metric,
        Imperial
    }
}
