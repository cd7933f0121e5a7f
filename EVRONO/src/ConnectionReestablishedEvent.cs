using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// When a connection, as interrupted by the ConnectionInterruptedEvent, is reestablished
    /// </summary>
    public sealed class ConnectionReestablishedEvent : IPritaraEvent
    {
    }
}
