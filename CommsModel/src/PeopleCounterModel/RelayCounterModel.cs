using System;
using UniversalModel;

namespace PeopleCounterModel
{
    /// <summary>
    /// People counter model holding the relay counter configuration settings as know by the detector.
    /// </summary>
    class RelayCounterModel
    {
        /// <summary>
        /// Holds a flag indicating if this counter should control a relay.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Holds the index of this relay counter.
        /// </summary>
        public UInt16 Index { get; set; }

        /// <summary>
        /// Holds the pulse width value for this counter.
        /// </summary>
        public UInt16 PulseWidth { get; set; }

        /// <summary>
        /// Holds the PeopleCounter relay that is associated with this relay counter.
        /// </summary>
        public AvailableRelay OnRelay { get; set; }
        
        /// <summary>
        /// Holds the name of the counter.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// These are mutable static fields, so a change affects ValidatePulseWidth for every
        /// instance.
        /// </summary>
        public static UInt16 PulseWidthMin = 10;
        public static UInt16 PulseWidthMax = 500;

        /// <summary>
        /// Synchronize our values from the data contained within the associated counter
        /// </summary>
        internal void SyncFromCounterModel()
        {
            // With no associated counter, sync does nothing and the current values are kept.
            if(m_counterModel != null)
            {
                this.Enabled = m_counterModel.RelayOutputEnabled;
                this.Name = m_counterModel.CounterName;
                this.Index = m_counterModel.CounterIndex;
            }
        }

        /// <summary>
        /// Applies all changes to the database.
        /// </summary>
        internal void ApplySettings()
        {
            if(m_counterModel != null)
            {
                // Only the enabled flag is written back. Name and index are read-only copies from
                // the counter.
                m_counterModel.RelayOutputEnabled = this.Enabled;
            }
        }

        private readonly IndividualCounterModel m_counterModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="counter"></param>
        internal RelayCounterModel(IndividualCounterModel counter)
        {
            m_counterModel = counter;
        }

        /// <summary>
        /// Customize to string method for presentation in combo box.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Index is zero-based, so index 0 is shown as "Register 1".
            return "Register " + (this.Index + 1).ToString();
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="valIn"></param>
        /// <returns></returns>
        public static bool ValidatePulseWidth(UInt16 valIn)
        {
            // Both bounds are inclusive. With the defaults, 10 and 500 pass while 9 and 501 fail.
            if (valIn >= RelayCounterModel.PulseWidthMin && valIn <= RelayCounterModel.PulseWidthMax)
            {
                return true;
            }

            return false;
        }
    }
}
