using System;
using System.Windows.Input;

namespace JaldeRix.Commands
{
    public class DelegateCommand : ICommand
    {
        Func<object, bool> canExecute;
        Action<object> executeAction;
        /// <summary>
        /// Starts as false, so the first call that evaluates to true raises CanExecuteChanged.
        /// </summary>
        bool canExecuteCache;
        bool raisingCanExecuteChanged;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// Evaluating the predicate also raises CanExecuteChanged when the result differs from the
        /// cache. Calls made while that event is being raised do not raise it again, so this does
        /// not recurse.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            var tempCanExecute = canExecute(parameter);

            if (!this.raisingCanExecuteChanged && this.canExecuteCache != tempCanExecute)
            {
                this.canExecuteCache = tempCanExecute;
                this.raisingCanExecuteChanged = true;
                try
                {
                    RaiseCanExecuteChanged();
                }
                finally
                {
                    this.raisingCanExecuteChanged = false;
                }
            }

            return tempCanExecute;
        }

        public void Execute(object parameter)
        {
            executeAction(parameter);
        }

        #endregion

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Subscribers receiving plain EventArgs can cast to DelegateCommandEventArgs to
                // read the cached state.
                CanExecuteChanged(this, new DelegateCommandEventArgs() { CanExecute = this.canExecuteCache });
            }
        }
    }
}
