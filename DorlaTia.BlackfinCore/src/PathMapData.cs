using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class contains a pathmap from the blackfin.
    /// </summary>
    class PathMapData : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the assigned pathmap type, as assigned in the algorithm
        /// </summary>
        private byte id;

        /// <summary>
        /// The id is fixed for the object's lifetime. WorldData.AddPathMapData matches maps on it,
        /// so two maps with the same id are treated as the same map.
        /// </summary>
        public PathMapData(byte id)
        {
            this.id = id;
        }

        /// <summary>
        /// Id of the pathmap
        /// </summary>
        public byte ID { get { return (this.id); } }

        private short m_x;
        private short m_y;
        private short m_w;
        private short m_h;

        /// <summary>
        /// Kept next to the map arrays. WorldData copies each Fmax only together with its array.
        /// </summary>
        private byte m_ifmax;
        private byte m_pfmax;

        /// <summary>
        /// Both arrays may be null. A null array means this object carries no data of that kind,
        /// and WorldData then keeps the stored array.
        /// </summary>
        private byte[] m_pathMap;
        private byte[] m_initNMap;

        /// <summary>
        /// Width of the pathmap in clicks
        /// </summary>
        public short Width
        {
            // Every setter raises its own property name, so bound controls refresh one value at a
            // time.
            get { return m_w; }
            set
            {
                m_w = value;
                NotifyPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Height of the pathmap in clicks
        /// </summary>
        public short Height
        {
            get { return m_h; }
            set
            {
                m_h = value;
                NotifyPropertyChanged("Height");
            }
        }

        /// <summary>
        /// X coordinate in clicks
        /// </summary>
        public short X
        {
            get { return m_x; }
            set
            {
                m_x = value;
                NotifyPropertyChanged("X");
            }
        }

        /// <summary>
        /// Y coordinate in clicks
        /// </summary>
        public short Y
        {
            get { return m_y; }
            set
            {
                m_y = value;
                NotifyPropertyChanged("Y");
            }
        }

        /// <summary>
        /// Compressed version of the pathmap
        /// </summary>
        public byte[] PathMap
        {
            // The getter returns the stored array itself, so changing its bytes in place raises no
            // notification. Assign a new array to refresh views.
            get { return m_pathMap; }
            set
            {
                m_pathMap = value;
                NotifyPropertyChanged("PathMap");
            }
        }
        /// <summary>
        /// Compressed version of the pathmap/initN
        /// </summary>
        public byte[] InitNMap
        {
            get { return m_initNMap; }
            set
            {
                m_initNMap = value;
                NotifyPropertyChanged("InitNMap");
            }
        }

        /// <summary>
        // Measure of the maximum value in the InitN domain for scaling graphs
        /// </summary>
        public byte InitNFmax
        {
            // A byte, so the maximum is limited to 0..255.
            get { return m_ifmax; }
            set
            {
                m_ifmax = value;
                NotifyPropertyChanged("InitNFmax");
            }
        }

        /// <summary>
        // Measure of the maximum value in the path domain for scaling graphs
        /// </summary>
        public byte PathFmax
        {
            get { return m_pfmax; }
            set
            {
                m_pfmax = value;
                NotifyPropertyChanged("PathFmax");
            }
        }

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
