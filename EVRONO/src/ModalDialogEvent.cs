/*
 * Carries a show flag and whether the modal overlay is transparent.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class ModalDialogEvent : IPritaraEvent
    {
        public bool Show { get; set; }
        public bool Transparent { get; set; }
    }
}
