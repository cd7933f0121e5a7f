/*
 * A Thumb that drags its DataContext CanvasResizeControl around the nearest ancestor Canvas. Each
 * DragDelta adds the change to Canvas.Left and Canvas.Top, keeps the control inside the canvas,
 * and calls ReturnPointsToApp so the stored corners follow.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;

namespace JaldeRix
{
public class MoveThumb : Thumb
{
    public MoveThumb()
    {
        DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
    }

    private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        CanvasResizeControl resizeControl = DataContext as CanvasResizeControl;

        if (resizeControl != null)
        {
            // Finds the canvas again on every delta, starting from the control itself rather than
            // from the thumb. It throws if no Canvas is above the control.
            FrameworkElement foundCanvas = resizeControl;

            // Get parent container
            do
            {
                if (foundCanvas.Parent == null && foundCanvas.TemplatedParent == null)
                {
                    throw new Exception("Control must be inside a Canvas");
                }

                foundCanvas = (foundCanvas.Parent ?? foundCanvas.TemplatedParent) as FrameworkElement;
            } while (!(foundCanvas is Canvas));

            var parentCanvas = foundCanvas as Canvas;
            var resizeControlLeft = Canvas.GetLeft(resizeControl);
            var resizeControlTop = Canvas.GetTop(resizeControl);

            var newLeft = resizeControlLeft + e.HorizontalChange;
            var newTop = resizeControlTop + e.VerticalChange;

            // The clamp to 0 runs before the far-edge clamp. If the control is wider than the
            // canvas, the far-edge clamp wins: a canvas 100 wide with a control 150 wide gives
            // -50.
            if (newLeft < 0)
            {
                newLeft = Math.Max(0, newLeft);
            }

            if (newTop < 0)
            {
                newTop = Math.Max(0, newTop);
            }

            // Uses Width and Height rather than the actual sizes. If they are unset (NaN), the
            // comparisons are false and no far-edge clamp applies.
            if (newLeft + resizeControl.Width > parentCanvas.ActualWidth)
            {
                newLeft = Math.Min(parentCanvas.ActualWidth - resizeControl.Width, newLeft);
            }

            if (newTop + resizeControl.Height > parentCanvas.ActualHeight)
            {
                newTop = Math.Min(parentCanvas.ActualHeight - resizeControl.Height, newTop);
            }

            Canvas.SetLeft(resizeControl, newLeft);
            Canvas.SetTop(resizeControl, newTop);

            resizeControl.ReturnPointsToApp();
        }
    }
}
}
