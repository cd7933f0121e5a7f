/*
 * Carries a show flag and the Type of the dialog, so the handler picks the dialog by type.
 */
using System;
using VelriBex;

namespace EVRONO
{
    internal sealed class ShowDialogEvent : IPritaraEvent
    {
        public bool Show { get; set; }
        public Type DialogType { get; set; }
    }
}
