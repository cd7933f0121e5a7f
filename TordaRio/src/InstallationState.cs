namespace TordaRio
{
    /// <summary>
    /// Screens and phases the installation moves through.
    /// </summary>
    public enum InstallationState
    {
        LicenceAgreement,
        SetupOptions,
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed
    }
}
