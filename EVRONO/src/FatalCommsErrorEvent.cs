/*
 * Carries a fatal communications error to display: a show flag, a title, a description, an error
 * code and the command to run when done.
 */
using System.Windows.Input;
using VelriBex;

namespace EVRONO
{
    internal sealed class FatalCommsErrorEvent : IPritaraEvent
    {
        internal bool Show { get; set; }
        internal string ErrorTitle { get; set; }
        internal string ErrorDescription { get; set; }
        internal string ErrorCode { get; set; }
        internal ICommand DoneHandler { get; set; }
    }
}
