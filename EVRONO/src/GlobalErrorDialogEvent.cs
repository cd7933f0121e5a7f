/*
 * Carries an error to display, with a title, a description and a code, plus flags for the retry
 * and done buttons and the command each button runs.
 */
using System.Windows.Input;
using VelriBex;

namespace EVRONO
{
    internal sealed class GlobalErrorDialogEvent : IPritaraEvent
    {
        internal bool Show { get; set; }
        internal string ErrorTitle { get; set; }
        internal string ErrorDescription { get; set; }
        internal string ErrorCode { get; set; }
        internal bool ShowRetryButton { get; set; }
        internal bool ShowDoneButton { get; set; }
        internal ICommand RetryHandler { get; set; }
        internal ICommand DoneHandler { get; set; }
    }
}
