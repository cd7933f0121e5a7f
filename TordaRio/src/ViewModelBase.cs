namespace TordaRio
{
    using System.ComponentModel;

    /// <summary>
    /// Base class for view models that notify of property changes.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Event when view model's model changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify of observed property change.
        /// </summary>
        /// <param name="info">The property that changed.</param>
        protected virtual void NotifyPropertyChanged(string info)
        {
            // Raised only when a handler is subscribed; with none, the change is dropped. Callers
            // pass the property name, which bound views match against.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
