/*
 * Holds one replaceable SimpleTargetData record and identifies the holder by that record's
 * TargetId, so two holders with the same id compare equal even when they wrap different records.
 * Replacing the record raises PropertyChanged for Data, while changes inside the record are
 * reported only by the record's own event.
 */
using System;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    public class SimpleTarget : INotifyPropertyChanged
    {
        private SimpleTargetData m_data = new SimpleTargetData();

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void Cleanup()
        {
            // Drops every subscriber at once, so later Data assignments notify no one until
            // handlers are attached again.
            PropertyChanged = null;
        }

        public SimpleTargetData Data
        {
            get { return m_data; }
            set { m_data = value;
                NotifyPropertyChanged("Data");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is SimpleTarget)
                return this.Data.TargetId == (obj as SimpleTarget).Data.TargetId;

            // A null or non-SimpleTarget argument falls back to object equality, which gives false
            // for null.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The id is a UInt16, so it fits an int unchanged and serves as the hash itself; for
            // example, id 7 gives hash 7.
            return this.Data.TargetId;
        }
    }
}
