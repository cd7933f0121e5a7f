/*
 * Holds a list of unsigned counts and raises PropertyChanged when that list is swapped for
 * another, so bound views refresh.
 */
using System.Collections.Generic; // to be able to get List<unit>
using System.ComponentModel; // to be able to get INotifyPropertyChanged

namespace DorlaTia.BlackfinCore
{
    class CountDataCommsStruct : INotifyPropertyChanged 
    {
        #region Count Data Variables

        List<uint> m_counts = new List<uint>();
        public List<uint> Counts
        {
            get { return m_counts; }
            // Only assigning a new list raises the event; adding to or editing the list from the
            // getter raises nothing.
            set
            {
                m_counts = value;
                NotifyPropertyChanged("Counts");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
