using System;

namespace EVRONO
{
    /// <summary>
    /// WarningItemModel provides the data model for a single item in the WarningWindow's Listview.
    /// </summary>
    public class WarningItemModel
    {
        /// <summary>
        /// Value: DateTime, Source.
        /// </summary>
        public DateTime DateTimeRecorded { get; set;}
        /// <summary>
        /// Value: Pritara.PeopleCounters.WarningType
        /// </summary>
        public string Warning { get; set; }
    }
}
