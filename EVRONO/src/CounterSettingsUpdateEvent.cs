using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// fired from EditCounterSettingsDialog class to update the counter settings
    /// </summary>
    internal sealed class CounterSettingsUpdateEvent : IPritaraEvent
    {
    }
}
