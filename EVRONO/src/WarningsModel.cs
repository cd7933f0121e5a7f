namespace EVRONO {
    using System.Collections.Generic;

    // Model class that represents current warnings to the UI.
    public class WarningsModel {
        /// <summary>
        /// Both lists start empty so the UI can bind to them without null checks.
        /// </summary>
        public WarningsModel() {
            this.PositionWarnings = new List<WarningItemModel>();
            this.UnitWarnings = new List<WarningItemModel>();
        }

        public List<WarningItemModel> PositionWarnings { get; set; }

        public List<WarningItemModel> UnitWarnings { get; set; }
    }
}
