using System.Collections.ObjectModel; // to get the ObservableCollection type
using System.ComponentModel; // to get INotifyPropertyChanged

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Data for simple target communication to and from the Blackfin device.  
    /// </summary>
    class SimpleTargetCommsStruct : INotifyPropertyChanged
    {

        #region Simple Target variables

        // target type, target count, individual target data - this comes from the blackfin
        public byte m_TargetType = new byte();                      // 1                1st Word
        /// <summary>
        /// Has no property wrapper, so changes to the count raise no PropertyChanged. It is not
        /// tied to the number of items in TargetList.
        /// </summary>
        public int m_TargetCount = new int();                       // 4                2nd Word

        // these bytes/shorts are used to transmit parameters to the blackfin requesting certain types of targets are quickly tracked, not discarded if too small in coordinate space
        public ushort m_TrackerData = new ushort();             // contains optional target type and optional option bytes, std, uw, option type n/a, option always track

        // constructor
        public SimpleTargetCommsStruct()
        {
        }

        // Type of the target being tracked.
        public byte TargetType
        {
            get { return m_TargetType; }

            set
            {
                m_TargetType = value;
                NotifyPropertyChanged("TargetType");
            }
        }

        // List of targets from/to the Blackfin.
        public ObservableCollection<SimpleTarget> TargetList
        {
            get { return m_SimpleTargetList; }

            // Replacing the collection raises TargetList so bindings switch to the new instance.
            // Adds and removes on the current collection are reported by ObservableCollection
            // itself.
            set
            {
                m_SimpleTargetList = value;
                NotifyPropertyChanged("TargetList");
            }
        }
        #endregion
#region ObservableCollection

        /// <summary>
        /// Starts as an empty collection, so the getter never returns null unless a caller assigns
        /// null.
        /// </summary>
        public ObservableCollection<SimpleTarget> m_SimpleTargetList = new ObservableCollection<SimpleTarget>();
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised on the thread that runs the setter. Bound WPF views depend on this to refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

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
