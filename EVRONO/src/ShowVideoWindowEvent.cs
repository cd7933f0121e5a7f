/*
 * Carries only a flag saying whether the video window should be shown.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class ShowVideoWindowEvent : IPritaraEvent
    {
        public bool Show { get; set; }
    }
}
