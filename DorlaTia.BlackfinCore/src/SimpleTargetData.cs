/*
 * Stores the values of one target: an id, a mode, a status byte, four float coordinates and an
 * updated flag. Each setter except TargetUpdated stores its value and then raises PropertyChanged
 * with that property's own name, so listeners can refresh one field at a time. The event fires on
 * every assignment, even when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DorlaTia.BlackfinCore
{
    public class SimpleTargetData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private UInt16 m_ID;
        private UInt16 m_Mode;
        private byte m_Status;
        private float m_Dx;
        private float m_Dy;
        private float m_x;
        private float m_y;
        /// <summary>
        /// Read and written with no change notification, so PropertyChanged listeners never see
        /// this flag change.
        /// </summary>
        private bool m_updated;

        public bool TargetUpdated
        {
            get { return m_updated; }
            set { m_updated = value; }
        }

        private void NotifyPropertyChanged(String info)
        {
            // The null check skips raising when nothing is subscribed, so a setter then only
            // stores its value.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public UInt16 TargetId
        {
            get { return m_ID; }
            set 
            { 
                // SimpleTarget's Equals and GetHashCode read this id, so changing it changes which
                // targets compare equal.
                m_ID = value;
                NotifyPropertyChanged("TargetId");
            }
        }

        public UInt16 TargetMode
        {
            get { return m_Mode; }
            set 
            { 
                m_Mode = value;
                NotifyPropertyChanged("TargetMode");
            }
        }

        public byte TargetStatus
        {
            get { return m_Status; }
            set 
            { 
                m_Status = value;
                NotifyPropertyChanged("TargetStatus");
            }
        }

        public float TargetDx
        {
            get { return m_Dx; }
            set 
            { 
                m_Dx = value;
                NotifyPropertyChanged("TargetDx");
            }
        }

        public float TargetDy
        {
            get { return m_Dy; }
            set 
            { 
                m_Dy = value;
                NotifyPropertyChanged("TargetDy");
            }
        }

        public float TargetX
        {
            get { return m_x; }
            set 
            { 
                m_x = value;
                NotifyPropertyChanged("TargetX");
            }
        }

        public float TargetY
        {
            get { return m_y; }
            set 
            { 
                m_y = value;
                NotifyPropertyChanged("TargetY");
            }
        }
    }
}
