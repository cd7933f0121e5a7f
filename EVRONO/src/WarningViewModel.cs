using System.Collections.Generic;
using VelriBex;


namespace EVRONO
{
    /// <summary>
    /// View model holding a list of warnings.
    /// </summary>
    public class WarningViewModel : ViewModelBase
    {
        /// <summary>
        /// The warnings to show
        /// </summary>
        public List<WarningItemModel> Warnings
        {
            // This is a plain auto property, so replacing the list raises no change notice.
            get;
            set;
        }

        /// <summary>
        /// Constructor for WarningViewModel
        /// </summary>
        public WarningViewModel()
        {
        }
    }

}
