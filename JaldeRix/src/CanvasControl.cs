using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JaldeRix
{
    /// <summary>
    /// A Canvas whose origin can be its middle, and whose children marked Draggable can be moved
    /// with the left mouse button; a child that may not leave the canvas is kept inside it.
    /// </summary>
    public class CanvasControl : Canvas
    {
        public static readonly DependencyProperty OriginIsCenteredProperty =
            DependencyProperty.Register("OriginIsCentered", typeof(bool), typeof(CanvasControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty DraggableProperty =
            DependencyProperty.RegisterAttached("Draggable", typeof(bool), typeof(CanvasControl), new PropertyMetadata(false));

        public static readonly DependencyProperty CanDragOutOfBoundsProperty =
            DependencyProperty.RegisterAttached("CanDragOutOfBounds", typeof(bool), typeof(CanvasControl), new PropertyMetadata(false));

        /// <summary>
        /// The origin in canvas pixels: the middle when OriginIsCentered, else (0, 0). Left and
        /// Top of the children are measured from it.
        /// </summary>
        protected Point m_middle;

        private UIElement dragElement;
        private Point dragStartPoint;
        private double dragStartLeft;
        private double dragStartTop;

        /// <summary>
        /// When true, Left and Top of the children are measured from the middle of the canvas.
        /// </summary>
        public bool OriginIsCentered
        {
            get { return (bool)GetValue(OriginIsCenteredProperty); }
            set { SetValue(OriginIsCenteredProperty, value); }
        }

        public static bool GetDraggable(DependencyObject element)
        {
            return (bool)element.GetValue(DraggableProperty);
        }

        public static void SetDraggable(DependencyObject element, bool value)
        {
            element.SetValue(DraggableProperty, value);
        }

        public static bool GetCanDragOutOfBounds(DependencyObject element)
        {
            return (bool)element.GetValue(CanDragOutOfBoundsProperty);
        }

        public static void SetCanDragOutOfBounds(DependencyObject element, bool value)
        {
            element.SetValue(CanDragOutOfBoundsProperty, value);
        }

        /// <summary>
        /// Places each child like Canvas does, with Left and Top taken from the origin; Right and
        /// Bottom stay measured from the far edges.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            m_middle = this.OriginIsCentered ? new Point(arrangeSize.Width / 2, arrangeSize.Height / 2) : new Point(0, 0);

            foreach (UIElement child in this.InternalChildren)
            {
                if (child == null)
                {
                    continue;
                }

                double x = m_middle.X;
                double y = m_middle.Y;

                double left = GetLeft(child);
                if (!double.IsNaN(left))
                {
                    x += left;
                }
                else if (!double.IsNaN(GetRight(child)))
                {
                    x = arrangeSize.Width - child.DesiredSize.Width - GetRight(child);
                }

                double top = GetTop(child);
                if (!double.IsNaN(top))
                {
                    y += top;
                }
                else if (!double.IsNaN(GetBottom(child)))
                {
                    y = arrangeSize.Height - child.DesiredSize.Height - GetBottom(child);
                }

                child.Arrange(new Rect(new Point(x, y), child.DesiredSize));
            }

            return arrangeSize;
        }

        /// <summary>
        /// Starts dragging the child under the mouse when it is marked Draggable.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            UIElement child = this.FindChild(e.OriginalSource as DependencyObject);
            if (child == null || !GetDraggable(child))
            {
                return;
            }

            this.dragElement = child;
            this.dragStartPoint = e.GetPosition(this);
            this.dragStartLeft = double.IsNaN(GetLeft(child)) ? 0 : GetLeft(child);
            this.dragStartTop = double.IsNaN(GetTop(child)) ? 0 : GetTop(child);
            this.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Moves the dragged child with the mouse; unless it may leave the canvas, it is kept
        /// within the canvas bounds.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (this.dragElement == null)
            {
                return;
            }

            Point position = e.GetPosition(this);
            double left = this.dragStartLeft + (position.X - this.dragStartPoint.X);
            double top = this.dragStartTop + (position.Y - this.dragStartPoint.Y);

            if (!GetCanDragOutOfBounds(this.dragElement))
            {
                // Example: a 400 wide canvas with a centred origin and a 100 wide child keeps Left
                // within -200 to 100.
                left = System.Math.Max(-m_middle.X, System.Math.Min(left, this.ActualWidth - this.dragElement.RenderSize.Width - m_middle.X));
                top = System.Math.Max(-m_middle.Y, System.Math.Min(top, this.ActualHeight - this.dragElement.RenderSize.Height - m_middle.Y));
            }

            SetLeft(this.dragElement, left);
            SetTop(this.dragElement, top);
        }

        /// <summary>
        /// Ends the drag. When this canvas shows a FOVControl's sensors, the new box of the
        /// dragged sensor (left, right, top, bottom) is handed back to it.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            UIElement element = this.dragElement;
            if (element == null)
            {
                return;
            }

            this.dragElement = null;
            this.ReleaseMouseCapture();

            FOVControl fovControl = this.Parent as FOVControl;
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (fovControl != null && frameworkElement != null && frameworkElement.DataContext is IFOV)
            {
                double left = GetLeft(element);
                double top = GetTop(element);
                fovControl.ReturnPointsToApp((IFOV)frameworkElement.DataContext, new List<double> { left, left + element.RenderSize.Width, top, top + element.RenderSize.Height });
            }

            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            this.dragElement = null;
        }

        /// <summary>
        /// The direct child of this canvas that holds the element, or null.
        /// </summary>
        private UIElement FindChild(DependencyObject element)
        {
            while (element is Visual)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent == this)
                {
                    return element as UIElement;
                }

                element = parent;
            }

            return null;
        }
    }
}
