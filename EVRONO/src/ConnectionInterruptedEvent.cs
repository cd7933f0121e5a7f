using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// When an in use connection is detected to be interrupted by some external cause
    /// </summary>
    public sealed class ConnectionInterruptedEvent : IPritaraEvent
    {
    }
}
