/*
 * Carries only a show flag for the counter-settings collecting dialog.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class GlobalCollectingCounterSettingsDialogEvent : IPritaraEvent
    {
        internal bool Show { get; set; }
    }
}
