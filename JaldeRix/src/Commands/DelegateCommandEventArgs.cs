/*
 * Carries the cached can-execute result that DelegateCommand sends with CanExecuteChanged.
 */
using System;

namespace JaldeRix.Commands
{
    public class DelegateCommandEventArgs : EventArgs
    {
        public bool CanExecute { get; set; }
    }
}
