using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// Event for warnings updates
    /// </summary>
    internal sealed class WarningsChangedEvent : IPritaraEvent
    {
        // Warnings Model
        internal WarningsModel Warnings { get; set; }
    }
}
