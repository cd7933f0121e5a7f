using System.Collections.Generic;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Numbered event log. Each entry is keyed by its serial number, so trimming old entries leaves
    /// the numbers of the rest unchanged.
    /// </summary>
    class LogData : INotifyPropertyChanged
    {
        #region Log variables

        /// <summary>
        /// This contains the entries in the log.  We use a dictionary because that allows us to
        /// return a list of entries for graphing, and it allows us to give each entry a unique
        /// serial number which makes it easier for us to track the deletion of older log entries
        /// going out of scope.
        /// </summary>
        Dictionary<uint, LogEntry> m_entries = new Dictionary<uint, LogEntry>();

        /// <summary>
        /// This is the number the next entry into the log will have.
        /// </summary>
        public uint NextEntry { get; set; }

        /// <summary>
        /// This is the earliest stored log entry.
        /// </summary>
        public uint FirstEntry { get; set; }

        /// <summary>
        /// This is the earliest stored log entry that is available over FTP if supported by the device.
        /// </summary>
        public uint OldestEntry { get; set; }

        /// <summary>
        /// This is the list of entries in the log.
        /// </summary>
        public Dictionary<uint, LogEntry> Entries
        {
            get { return m_entries; }
            // Replacing the dictionary raises no notification. Call EntryUpdated afterwards so the
            // user interface picks up the change.
            set
            {
                m_entries = value;
            }
        }
        #endregion

        #region Logic
        /// <summary>
        /// This is called when the list of log entries has been updated. It notifies any threads that change
        /// information visible to the GUI thread to give the GUI thread an opportuniy to pick up the changes.
        /// </summary>
        public void EntryUpdated()
        {
            // The name "Entries" makes bindings re-read the Entries property, so one call covers
            // any number of added or removed entries.
            NotifyPropertyChanged("Entries");
        }

        /// <summary>
        /// Drops the Data of every entry and then the dictionary itself. After this, Entries
        /// returns null, and a second call does nothing because of the null check.
        /// </summary>
        public void Cleanup()
        {
            if (m_entries != null)
            {
                foreach (KeyValuePair<uint, LogEntry> param in m_entries)
                {
                    if (param.Value != null)
                    {
                        if (param.Value.Data != null)
                        {
                            param.Value.Data = null;
                        }
                    }
                }
                m_entries.Clear();
                // Any use of Entries or EntryUpdated consumers after Cleanup must handle a null
                // dictionary.
                m_entries = null;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called to send notifications when a GUI visible property in this class this changed.
        /// </summary>
        /// <param name="info">Name of the member variable that changed.</param>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }
}
