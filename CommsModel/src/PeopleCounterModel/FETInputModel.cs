using System;
using System.Text;

namespace PeopleCounterModel
{
    /// <summary>
    /// Class conviencence for manipulation of FET Input enabled settings.
    /// </summary>
    class FETInputModel
    {
        //Constructor
        public FETInputModel()
        {
            // Always two filter values, and callers can index 0 and 1 without a length check.
            this.Filter = new UInt16[2];
        }

        #region Properties
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();
            b.Append("Input ");

            // Only identifiers 11292 and 11293 map to input numbers. Any other value is shown as
            // INVALID rather than throwing.
            if (this.Identifier == (ushort)FlashSettingsID.INPUTFET0)
                b.Append("1");
            else if (this.Identifier == (ushort)FlashSettingsID.INPUTFET1)
                b.Append("2");
            else
                b.Append("INVALID");

            return b.ToString();
        }

        /// <summary>
        /// Gets or sets a flag indicating if this input is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Indicates what voltage change (low to high or high to low) to score a count on.
        /// </summary>
        public bool Polarity { get; set; }
        
        /// <summary>
        /// Gets or sets the debounce period for this input, in memory mode.
        /// </summary>
        public UInt16 DebouncePeriod { get; set; }

        /// <summary>
        /// Gets or sets the filter for the clearing direction.
        /// </summary>
        public UInt16[] Filter { get; set; }

        /// <summary>
        /// Gets or sets the identifier for this FET input.
        /// </summary>
        public UInt16 Identifier { get; set; }
        #endregion
    }
}
