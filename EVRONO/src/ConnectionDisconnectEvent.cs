using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// Has no payload; asks the application to stop comms and disconnect from the units.
    /// </summary>
    internal sealed class ConnectionDisconnectEvent : IPritaraEvent
    {
    }
}
