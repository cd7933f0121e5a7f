using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVRONO
{
    /// <summary>
    /// Custom TabControl with additional properties for tablbed navigation
    /// This control renders as a tab list with vertical tabs
    /// </summary>
    public class CustomTabControl : TabControl
    {
        /// <summary>
        /// Constructor for CustomTabControl. 
        /// Setting the DefaultStyleKey is sufficent to load the  
        /// style for this control from Themes/Generic.xaml
        /// </summary>
        public CustomTabControl()
        {
            DefaultStyleKey = typeof(CustomTabControl);
        }

        #region TemplateParts
        /// <summary>
        /// Called when the OnApplyTemplate object has last been called.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion // TemplateParts

        #region Internal Methods

        /// <summary>
        /// Update the corners of the first and last tab to look correct
        /// </summary>
        internal void UpdateTabVisuals()
        {
            // Only enabled tabs count, so a disabled first or last tab does not get the rounded
            // corners.
            var tabs = this.Items.OfType<CustomTabItem>().Where(i => i.IsEnabled == true);

            if (tabs != null && tabs.Count() > 0)
            {
                // With one enabled tab, it is rounded at both top and bottom.
                if (tabs.Count() == 1)
                {
                    tabs.First().SetAsOnlyTab();
                }
                else
                {
                    tabs.First().SetAsTopTab();
                    tabs.Last().SetAsBottomTab();
                }
            }
        }

        #endregion // Internal Methods

        #region Overrides

        /// <summary>
        /// Update to correct rounded corners on first and last tab
        /// </summary>
        /// <param name="e">The collection change arguments</param>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Corners are worked out again after every add or remove, so the first and last tabs
            // stay correct.
            UpdateTabVisuals();
        }
        #endregion // Overrides
    }
}
