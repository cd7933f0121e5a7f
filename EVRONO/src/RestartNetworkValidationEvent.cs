/*
 * Carries no data; publishing the event is itself the restart request.
 */
using VelriBex;

namespace EVRONO
{
    public sealed class RestartNetworkValidationEvent: IPritaraEvent
    {
    }
}
