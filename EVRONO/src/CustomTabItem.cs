using System.Windows;
using System.Windows.Controls;

namespace EVRONO
{
    /// <summary>
    /// CustomTabItem with additional properties for confirguring 
    /// </summary>
    public class CustomTabItem : TabItem
    {
        #region Dependency Properties

        /// <summary>
        /// Path data to the icon for title tab
        /// </summary>
        public static readonly DependencyProperty IconProperty =
           DependencyProperty.Register(
               "Icon",
               typeof(string),
               typeof(CustomTabItem),
               new PropertyMetadata(string.Empty));

        /// <summary>
        /// Description of the tab shown as a tooltip and in the SimpleListbox component
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
           DependencyProperty.Register(
               "Description",
               typeof(string),
               typeof(CustomTabItem),
               new PropertyMetadata(string.Empty));


        #endregion // Dependency Properties

        #region Methods 

        /// <summary>
        /// Constructor for CustomTabItem. 
        /// Setting the DefaultStyleKey is sufficent to load the  
        /// style for this control from Themes/Generic.xaml
        /// </summary>
        public CustomTabItem()
        {
            DefaultStyleKey = typeof(CustomTabItem);
        }

        /// <summary>
        /// Path data of the icon depicting the tab view
        /// </summary>
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Description of the tab view
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        #endregion // Methods


        #region TemplateParts
        /// <summary>
        /// Called when the OnApplyTemplate object has last been called.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The border can be missing from a template. The SetAs methods then do nothing.
            selectedBorder = (Border)this.Template.FindName("SelectedBorder", this);
            
            // Allow the parent tabControl to update the visuals for this tab
            CustomTabControl parentTabControl = this.Parent as CustomTabControl;
            if (parentTabControl != null) parentTabControl.UpdateTabVisuals();

            // A change in enabled state alters which tabs are first and last, so the parent
            // control must work out the corners again.
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(CustomTabItem_IsEnabledChanged);
        }
        #endregion // TemplateParts

        #region Internal Methods

        internal void SetAsTopTab()
        {
            if (selectedBorder != null)
            {
                // Only the top left corner is rounded, and it has a radius of 3.
                selectedBorder.CornerRadius = new CornerRadius(3, 0, 0, 0);
            }
        }

        internal void SetAsBottomTab()
        {
            if (selectedBorder != null)
            {
                selectedBorder.CornerRadius = new CornerRadius(0, 0, 0, 3);
                // The right edge has no border, so the tab joins the content beside it.
                selectedBorder.BorderThickness = new Thickness(1, 1, 0, 1);
            }
        }

        internal void SetAsOnlyTab()
        {
            if (selectedBorder != null)
            {
                selectedBorder.CornerRadius = new CornerRadius(3, 0, 0, 3);
                selectedBorder.BorderThickness = new Thickness(1, 1, 0, 1);
                
            }
        }

        

        #endregion // Internal Methods

        #region Private Event Handlers

        void CustomTabItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           // Allow the parent tabControl to update the visuals for this tab
            (this.Parent as CustomTabControl).UpdateTabVisuals();
        }

        #endregion // Private Event Handlers

        #region Class Data

        // Control instances used at runtime
        private Border selectedBorder;
        #endregion // Class Data
    }
}
