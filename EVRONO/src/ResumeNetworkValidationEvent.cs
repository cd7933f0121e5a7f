/*
 * Carries no data; publishing the event is itself the resume request.
 */
using VelriBex;

namespace EVRONO
{
    public sealed class ResumeNetworkValidationEvent : IPritaraEvent
    {
    }
}
