/*
 * Holds one countline's status, vertex count, line number and vertex points for data binding. The
 * Status, NumVertices and PointList setters raise no events, so a caller changes them and then
 * calls DataUpdated once to refresh bound views in one pass.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    // /----------------------------------------------/
    // FlashCountline : Represents a countline with its status, vertices and line number.
    // /----------------------------------------------/
    public class FlashCountline : INotifyPropertyChanged
    {
        private byte status;
        private byte nVertices;

        public byte Status {
            get { return status; }
            set { status = value; }
        }

        public byte NumVertices {
            get { return nVertices; }
            // Nothing keeps this equal to PointList.Count; the two are set independently.
            set { nVertices = value; }
        }

        /// <summary>
        /// Public field, so it is never included in change notifications.
        /// </summary>
        public ushort lineNumber;

        // This represents the X and Y componenets of the vertices.
        ObservableCollection<BlackfinPoint> m_pointList = new ObservableCollection<BlackfinPoint>();
        public ObservableCollection<BlackfinPoint> PointList 
        {
            get {
                return m_pointList;
            } 
            set {
                // Replacing the collection sends no notice until DataUpdated runs.
                m_pointList = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info) {

            if( PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void DataUpdated() {

            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("NumVertices");
            NotifyPropertyChanged("PointList");
        }
    }
}
