/*
 * A Thumb on one edge or corner of the CanvasResizeControl it finds through DataContext, which
 * resizes that control while dragged. Its own VerticalAlignment and HorizontalAlignment choose the
 * edge: Top and Left move the control's canvas position as well as its size, while Bottom and
 * Right change only the size when there is no rotation. DragStarted captures the target, its
 * transform origin and its rotation. Each DragDelta then clamps the change to the canvas and the
 * minimum size, can lock the aspect ratio, applies the change, and calls ReturnPointsToApp.
 * OnApplyTemplate must find an ancestor Canvas, whose size bounds the drag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JaldeRix
{
    public class CanvasResizeThumb : Thumb
    {
        /// <summary>
        /// Set on DragStarted and cleared on DragCompleted. While null, DragDelta does nothing,
        /// which also covers a DataContext that is not a CanvasResizeControl.
        /// </summary>
        private CanvasResizeControl resizeControl;
        /// <summary>
        /// The target's RenderTransformOrigin, as fractions of its size. It weights how far the
        /// position shifts when a rotated control is resized.
        /// </summary>
        private Point transformOrigin;
        /// <summary>
        /// The rotation in radians. It is zero unless RenderTransform is exactly a RotateTransform,
        /// so a rotation held inside a TransformGroup counts as none.
        /// </summary>
        private double angle;
        private Canvas parentCanvas;


        public CanvasResizeThumb()
            : base()
        {
            DragStarted += new DragStartedEventHandler(ResizeThumbDragStarted);
            DragDelta += new DragDeltaEventHandler(ResizeThumbDragDelta);
            DragCompleted += new DragCompletedEventHandler(ResizeThumbDragCompleted);
        }

        /// <summary>
        /// Climbs the tree, taking the logical Parent before the TemplatedParent, until it reaches
        /// a Canvas. It throws when both are null before a Canvas is found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            FrameworkElement foundCanvas = this;

            // Get parent container
            do
            {
                if (foundCanvas.Parent == null && foundCanvas.TemplatedParent == null)
                {
                    throw new Exception("Control must be inside a Canvas");
                }

                foundCanvas = (foundCanvas.Parent ?? foundCanvas.TemplatedParent) as FrameworkElement;
            } while (!(foundCanvas is Canvas));

            this.parentCanvas = foundCanvas as Canvas;
        }

        private void ResizeThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            this.resizeControl = this.DataContext as CanvasResizeControl;

            if (this.resizeControl == null)
            {
                return;
            }

            this.transformOrigin = this.resizeControl.RenderTransformOrigin;

            RotateTransform rotateTransform = this.resizeControl.RenderTransform as RotateTransform;
            if (rotateTransform != null)
            {
                // Converts degrees to radians, so 90 becomes π/2.
                this.angle = rotateTransform.Angle * Math.PI / 180.0d;
            }
            else
            {
                this.angle = 0.0d;
            }
        }

        private void ResizeThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.resizeControl != null)
            {
                this.resizeControl = null;
            }
        }

        /// <summary>
        /// Each delta here is the amount to take off the size, so positive shrinks and negative
        /// grows. Dragging the Bottom thumb down by 10 gives -10, and the height grows by 10.
        /// Dragging the Top thumb down by 10 gives +10, so the height shrinks by 10 and the top
        /// moves down by 10.
        /// </summary>
        private void ResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.resizeControl == null)
            {
                return;
            }

            var control = this.resizeControl;

            var minLeft = double.MaxValue;
            var minTop = double.MaxValue;
            // The most a dimension may shrink is its actual size minus its minimum. For example,
            // width 100 with MinWidth 20 can shrink by at most 80.
            var minDeltaHorizontal = double.MaxValue;
            var minDeltaVertical = double.MaxValue;

            // Ensure that item can't be dragged outside the limits of parent canvas...
            minLeft = Math.Min(Canvas.GetLeft(control), minLeft);
            minTop = Math.Min(Canvas.GetTop(control), minTop);

            // ... and can't be shrunk below the minimum sizes
            minDeltaVertical = Math.Min(minDeltaVertical, control.ActualHeight - control.MinHeight);
            minDeltaHorizontal = Math.Min(minDeltaHorizontal, control.ActualWidth - control.MinWidth);

            double? dragDeltaVertical = null, dragDeltaHorizontal = null;

            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // Bottom and Right are not clamped to the canvas here. A step that overflows
                    // is dropped by the checks below instead.
                    dragDeltaVertical = Math.Min(-e.VerticalChange, minDeltaVertical);
                    break;
                case VerticalAlignment.Top:
                    // Max(-minTop, change) keeps the top edge from passing the top of the canvas.
                    // With top 15 and an upward drag of 40, -40 is clamped to -15. The Left case
                    // clamps the same way against Canvas.Left.
                    dragDeltaVertical = Math.Min(Math.Max(-minTop, e.VerticalChange), minDeltaVertical);
                    break;
            }

            switch (HorizontalAlignment)
            {
                case System.Windows.HorizontalAlignment.Left:
                    dragDeltaHorizontal = Math.Min(Math.Max(-minLeft, e.HorizontalChange), minDeltaHorizontal);
                    break;
                case System.Windows.HorizontalAlignment.Right:
                    dragDeltaHorizontal = Math.Min(-e.HorizontalChange, minDeltaHorizontal);
                    break;
            }
            // Ratio is height over width. The larger signed delta wins and the vertical one is
            // scaled from it. Example: 100 wide, 50 tall (0.5), deltas 10 and 4 become 10 and 5.
            // When the ratio is locked, both deltas are set afterwards if either was, so both dimensions change.
            if (control.LockAspectRatio == true)
            {
                this.CheckAspectRatio(ref dragDeltaHorizontal, ref dragDeltaVertical, control.ActualHeight / control.ActualWidth);
            }

            // An overflow drops the whole step on both axes rather than clamping it. For example,
            // top 100, height 50, canvas height 160 and delta -20 give 170 > 160, so nothing
            // changes.
            if (dragDeltaVertical.HasValue && Canvas.GetTop(control) + control.ActualHeight - dragDeltaVertical.Value > parentCanvas.ActualHeight)
            {
                return;
            }

            if (dragDeltaHorizontal.HasValue && Canvas.GetLeft(control) + control.ActualWidth - dragDeltaHorizontal.Value > parentCanvas.ActualWidth)
            {
                return;
            }

            if (dragDeltaVertical.HasValue)
            {
                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        // At angle 0 the sine term is 0 and 1 - cos is 0, so Bottom leaves the
                        // position unchanged and Top moves the top by exactly the delta. Otherwise
                        // the position shifts to follow the rotated edge.
                        Canvas.SetTop(control, Canvas.GetTop(control) + (this.transformOrigin.Y * dragDeltaVertical.Value * (1 - Math.Cos(-this.angle))));
                        Canvas.SetLeft(control, Canvas.GetLeft(control) - dragDeltaVertical.Value * this.transformOrigin.Y * Math.Sin(-this.angle));
                        break;
                    case VerticalAlignment.Top:
                        Canvas.SetTop(control, Canvas.GetTop(control) + dragDeltaVertical.Value * Math.Cos(-this.angle) + (this.transformOrigin.Y * dragDeltaVertical.Value * (1 - Math.Cos(-this.angle))));
                        Canvas.SetLeft(control, Canvas.GetLeft(control) + dragDeltaVertical.Value * Math.Sin(-this.angle) - (this.transformOrigin.Y * dragDeltaVertical.Value * Math.Sin(-this.angle)));
                        break;
                }

                // The new size comes from ActualHeight, which reflects the last layout pass, not
                // from any Height set earlier in this step.
                control.Height = control.ActualHeight - dragDeltaVertical.Value;
            }
            
            if (dragDeltaHorizontal.HasValue)
            {
                switch (HorizontalAlignment)
                {
                    case System.Windows.HorizontalAlignment.Left:
                        // At angle 0 this reduces to moving Left by the delta and leaving Top
                        // unchanged. Right at angle 0 moves neither.
                        Canvas.SetTop(control, Canvas.GetTop(control) + (dragDeltaHorizontal.Value * Math.Sin(this.angle)) - (transformOrigin.X * dragDeltaHorizontal.Value * Math.Sin(this.angle)));
                        Canvas.SetLeft(control, Canvas.GetLeft(control) + (dragDeltaHorizontal.Value * Math.Cos(this.angle)) + (transformOrigin.X * dragDeltaHorizontal.Value * (1 - Math.Cos(this.angle))));
                        break;
                    case System.Windows.HorizontalAlignment.Right:
                        Canvas.SetTop(control, Canvas.GetTop(control) - (transformOrigin.X * dragDeltaHorizontal.Value * Math.Sin(this.angle)));
                        Canvas.SetLeft(control, Canvas.GetLeft(control) + (dragDeltaHorizontal.Value * transformOrigin.X * (1 - Math.Cos(this.angle))));
                        break;
                }

                control.Width = control.ActualWidth - dragDeltaHorizontal.Value;
            }
          
            // Writes the changed corners back to the app's list after each applied step. Steps
            // rejected above return before this call.
            this.resizeControl.ReturnPointsToApp();
            
            // Marks the event handled so ancestor handlers that skip handled events don't also
            // react to this drag.
            e.Handled = true;
        }

        /// <summary>
        /// When only one delta has a value it is used for both axes. When neither has one, both
        /// stay null. Because Max compares signed values, a shrink beats a grow: -10 and 4 give 4
        /// horizontal and 2 vertical at ratio 0.5.
        /// </summary>
        private void CheckAspectRatio(ref double? dragDeltaHorizontal, ref double? dragDeltaVertical, double aspectRatio)
        {
            double? maximum = null;

            if (dragDeltaVertical.HasValue && dragDeltaHorizontal.HasValue)
            {
                maximum = Math.Max(dragDeltaVertical.Value, dragDeltaHorizontal.Value);
            }
            else if (dragDeltaVertical.HasValue)
            {
                maximum = dragDeltaVertical;
            }
            else if (dragDeltaHorizontal.HasValue)
            {
                maximum = dragDeltaHorizontal;
            }

            if (maximum.HasValue)
            {
                dragDeltaVertical = maximum.Value * aspectRatio;
                dragDeltaHorizontal = maximum;
            }
        }
    }
}
