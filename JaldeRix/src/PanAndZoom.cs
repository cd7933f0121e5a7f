/*
 * Lets the user zoom the control's first visual child with the mouse wheel, pan it by dragging
 * with the left button, and restore it with a right click. OnApplyTemplate passes that child to
 * Initialize, which gives it a TransformGroup holding a ScaleTransform followed by a
 * TranslateTransform and attaches the mouse handlers to this control. Every handler looks those
 * transforms up by type on each event, so they depend on Initialize having set that group. The
 * start, origin and isMouseCaptured fields carry one drag from button-down through mouse-move to
 * button-up.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace JaldeRix
{
    /// <summary>
    /// A content control with ability to pan and zoom its content
    /// </summary>
    public class PanAndZoom : ContentControl
    {
        private UIElement child = null;
        private Point origin;
        private Point start;
        private bool isMouseCaptured = false;

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template root is not a UIElement, the cast yields null and Initialize leaves
            // the control without zoom or pan.
            UIElement element = VisualTreeHelper.GetChild(this, 0) as UIElement;
            Initialize(element);
        }

        /// <summary>
        /// Initializes with the specified UIElement.
        /// </summary>
        /// <param name="element">The element.</param>
        public void Initialize(UIElement element)
        {
            child = element;
            if (child != null)
            {
                // Scale comes before translate, so a child point p renders at p * scale +
                // translate; the wheel handler's arithmetic relies on this order.
                TransformGroup group = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                group.Children.Add(st);
                TranslateTransform tt = new TranslateTransform();
                group.Children.Add(tt);
                child.RenderTransform = group;
                // Scaling about the child's top-left corner keeps that formula free of any extra
                // origin offset.
                child.RenderTransformOrigin = new Point(0.0, 0.0);
                this.MouseWheel += new MouseWheelEventHandler(child_MouseWheel);
                this.MouseLeftButtonDown += new MouseButtonEventHandler(child_MouseLeftButtonDown);
                this.MouseLeftButtonUp += new MouseButtonEventHandler(child_MouseLeftButtonUp);
                this.MouseMove += new MouseEventHandler(child_MouseMove);
                this.MouseRightButtonDown += new MouseButtonEventHandler(child_PreviewMouseRightButtonDown);
            }
        }

        /// <summary>
        /// Resets this instance (Scale and translate values)
        /// </summary>
        public void Reset()
        {
            if (child != null)
            {
                // reset zoom
                var st = GetScaleTransform(child);
                st.ScaleX = 1.0;
                st.ScaleY = 1.0;

                // reset pan
                var tt = GetTranslateTransform(child);
                tt.X = 0.0;
                tt.Y = 0.0;
            }
        }

        #region Child Events
        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            // This assumes RenderTransform is still the group built by Initialize; if it has been
            // replaced, the cast or First throws.
            TranslateTransform ttrans = (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
            return ttrans;
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            ScaleTransform strans = (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
            return strans;
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (child != null)
            {
                var st = GetScaleTransform(child);
                var tt = GetTranslateTransform(child);

                // Each wheel event changes the scale by a fixed 0.2, whatever the size of Delta.
                double zoom = e.Delta > 0 ? .2 : -.2;
                // Zooming out stops once either axis falls below 0.4. Starting from 1.0 the steps
                // are 0.8, 0.6, 0.4 and 0.2, so the smallest scale reached is about 0.2.
                if (e.Delta <= 0 && (st.ScaleX < .4 || st.ScaleY < .4))
                    return;

                Point relative = e.GetPosition(child);
                double abosuluteX;
                double abosuluteY;

                // This is the cursor's rendered position before zooming. With relative (100,50),
                // scale 1 and offset 0, the new scale is 1.2 and the offset becomes (-20,-10), so
                // the point under the cursor stays in place.
                abosuluteX = relative.X * st.ScaleX + tt.X;
                abosuluteY = relative.Y * st.ScaleY + tt.Y;

                st.ScaleX += zoom;
                st.ScaleY += zoom;

                tt.X = abosuluteX - relative.X * st.ScaleX;
                tt.Y = abosuluteY - relative.Y * st.ScaleY;
            }
        }

        private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (child != null)
            {
                var tt = GetTranslateTransform(child);
                // Start is measured against this control rather than the child, because the child
                // moves while it is being dragged.
                start = e.GetPosition(this);
                origin = new Point(tt.X, tt.Y);
                this.Cursor = Cursors.Hand;
                // Capturing the mouse keeps move and up events arriving when the cursor leaves the
                // child during a drag.
                child.CaptureMouse();
                isMouseCaptured = true;
            }
        }

        private void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (child != null)
            {
                child.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                isMouseCaptured = false;
            }
        }

        private void child_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Restores scale 1 and offset (0,0).
            this.Reset();
        }

        private void child_MouseMove(object sender, MouseEventArgs e)
        {
            if (child != null)
            {
                if (isMouseCaptured == true)
                {
                    var tt = GetTranslateTransform(child);
                    // V is the reverse of the movement since the press. Pressing at (10,10) with
                    // offset (5,5) and moving to (30,15) gives v = (-20,-5) and a new offset of
                    // (25,10).
                    Vector v = start - e.GetPosition(this);
                    tt.X = origin.X - v.X;
                    tt.Y = origin.Y - v.Y;
                }
            }
        }
        #endregion


    }
}
