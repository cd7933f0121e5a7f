/*
 * Carries only a show flag for the save counter-settings dialog.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class GlobalSaveCounterSettingsDialogEvent : IPritaraEvent
    {
        internal bool Show { get; set; }
    }
}
