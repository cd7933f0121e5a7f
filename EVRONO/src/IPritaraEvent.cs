namespace VelriBex
{
    /// <summary>
    /// Marks a class as an event payload that PritaraEventManager can carry. The payload's type is
    /// the event's identity: handlers subscribe to a type and receive every payload fired with it.
    /// </summary>
    public interface IPritaraEvent
    {
    }
}
