/*
 * Carries no data, so the event type alone is the message to subscribers.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class HideAllDialogsEvent : IPritaraEvent
    {
    }
}
