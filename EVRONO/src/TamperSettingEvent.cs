/*
 * Carries two flags: whether the tamper setting is enabled, and whether it is available.
 */
using VelriBex;

namespace EVRONO
{
    public sealed class TamperSettingEvent : IPritaraEvent
    {
        public bool Enable { get; set; }
        public bool Available { get; set; }
    }
}
