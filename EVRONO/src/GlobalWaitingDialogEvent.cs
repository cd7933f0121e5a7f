/*
 * Carries a show flag and the message for a waiting dialog.
 */
using VelriBex;

namespace EVRONO
{
    public class GlobalWaitingDialogEvent : IPritaraEvent
    {
        internal bool Show { get; set; }
        internal string Message { get; set; }
    }
}
