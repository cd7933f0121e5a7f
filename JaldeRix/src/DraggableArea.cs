using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls.Primitives;

namespace JaldeRix
{
    /// <summary>
    /// A draggable area to show FIX fine ROI
    /// </summary>
    public class DraggableArea : Control
    {
        static DraggableArea()
        {
            // Points the default style key at this type, so the control takes its template from a
            // theme style keyed on DraggableArea rather than the plain Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DraggableArea), new FrameworkPropertyMetadata(typeof(DraggableArea)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
