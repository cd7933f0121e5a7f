using System.Collections.Generic;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class contains information about the world map based path planning.
    /// </summary>
    class WorldData : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared world map. Path maps are merged in by id, and each change is announced to the
        /// user interface.
        /// </summary>
        private short m_x;
        private short m_y;
        private short m_maxCoverage;
        private short m_typicalCoverage;
        private bool m_master;

        private List<uint> m_slaves = new List<uint>();
        /// <summary>
        /// Holds at most one map per ID as long as maps are added only through AddPathMapData.
        /// </summary>
        private List<PathMapData> m_maps = new List<PathMapData>();

        /// <summary>
        /// This function is used to add a pathmap into the worldmap, so it is available via the 
        /// user interface, and to other pathmaps.  If the pathmap already exists, this is equivalent 
        /// to updating it.
        /// </summary>
        /// <param name="p">PathMap to add or update.</param>
        public void AddPathMapData(PathMapData p)
        {
            // Only the first map with a matching ID is updated, and the loop breaks right after
            // it, so changing m_maps during the loop cannot happen.
            bool add = true;
            // Here we search the array of pathmaps for a pathmap with this id, and if it exists, we update it.
            foreach (PathMapData m in m_maps)
            {
                // Existing objects are updated in place rather than replaced. Views bound to a
                // PathMapData instance therefore keep receiving its change notifications.
                if (m.ID == p.ID)
                {
                    // If we are adding/updating with the value of a pathmap that does not contain info about
                    // the PathMap or the InitN function, we want to keep the existing data.
                    if (p.InitNMap != null)
                    {
                        // The Fmax is copied only with its array, so a scale value never describes
                        // an array it did not come with.
                        m.InitNMap = p.InitNMap;
                        m.InitNFmax = p.InitNFmax;
                    }
                    // Here we update the pathmap similarly.
                    if (p.PathMap != null)
                    {
                        m.PathMap = p.PathMap;
                        m.PathFmax = p.PathFmax;
                    }
                    // The only mandatory data is height, width and position.
                    m.Height = p.Height;
                    m.Width = p.Width;
                    m.X = p.X;
                    m.Y = p.Y;
                    add = false;
                    break;
                }
            }
            if (add)
            {
                // The caller's object is stored by reference. Later updates for this ID change
                // this same instance.
                m_maps.Add(p); // Add the PathMap to the WorldMap.
            }
            // Raised for both adding and updating, because the user interface redraws from the
            // whole list.
            NotifyPropertyChanged("PathMaps");
        }

        /// <summary>
        /// This is the list of pathmaps that contrbute to the world.
        /// </summary>
        public List<PathMapData> PathMaps
        {
            // Returns the live list. Adding to it directly skips the ID merge and raises no
            // notification.
            get { return m_maps; }
        }

        public bool Master
        {
            get { return m_master; }
            set
            {
                m_master = value;
                NotifyPropertyChanged("Master");
            }
        }

        /// <summary>
        /// X coordinate in clicks of the last robot's position.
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
        /// Y coordinate in clicks of the last robot's position.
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
        /// Quantifies the amount of the worldmap that has been sensed.
        /// </summary>
        public short MaxCoverage
        {
            get { return m_maxCoverage; }
            set
            {
                m_maxCoverage = value;
                NotifyPropertyChanged("MaxCoverage");
            }
        }

        /// <summary>
        /// This is a normalization of the sensed coverage of the worldmap, to give us a reasonable
        /// estimate as to how much of the worldmap is empty.
        /// </summary>
        public short TypicalCoverage
        {
            get { return m_typicalCoverage; }
            set
            {
                m_typicalCoverage = value;
                NotifyPropertyChanged("TypicalCoverage");
            }
        }

        /// <summary>
        /// These are the address of the devices that construct the world map.
        /// </summary>
        public List<uint> Slaves
        {
            // The setter raises Slaves. Editing the returned list in place does not.
            get { return m_slaves; }
            set
            {
                m_slaves = value;
                NotifyPropertyChanged("Slaves");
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
