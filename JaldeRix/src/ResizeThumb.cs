/*
 * Resizes a ResizeControl on a CanvasControl while this thumb is dragged, and the thumb's own
 * alignments choose which edges move. DragStarted captures the control's parent. Each DragDelta
 * turns the mouse change into a shrink amount per axis and clamps it in DetermineDelta against the
 * parent's edge, the Min and Max sizes and a 5-pixel floor. With the aspect ratio locked, it also
 * derives the other axis from the current ratio. Draw writes the new Canvas offset and size and
 * forces layout. Points then reads the edges back into four numbers and passes them to the
 * control's ReturnPointsToApp.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JaldeRix
{
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragStarted += new DragStartedEventHandler(ResizeThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }

        private Point StartDragPoint;
        /// <summary>
        /// The Element's parent, captured at drag start. DragDelta does nothing until it is set,
        /// and all gaps and offsets are measured against it.
        /// </summary>
        private FrameworkElement ParentControl;
        /// <summary>
        /// Assigned by ResizeControl's DragGrid handler when the thumb is pressed. The drag
        /// handlers cast it to ResizeControl.
        /// </summary>
        public FrameworkElement Element { get; set; }

        private Unit unit { get; set; }

        /// <summary>
        /// Runs after the mouse-down handlers, so Element is normally already assigned here.
        /// </summary>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (Element != null)
                ParentControl = Element.Parent as FrameworkElement;

            if (Element != null)
                StartDragPoint = Element.RenderTransformOrigin;
        }


        /// <summary>
        /// Longer side over shorter, so at least 1: 200 by 100 gives 2. A zero side with a nonzero
        /// other side makes it infinite.
        /// </summary>
        private double AspectRatioUpper
        {
            get
            {
                return Math.Max(Element.ActualWidth, Element.ActualHeight) / Math.Min(Element.ActualWidth, Element.ActualHeight);
            }
        }
        /// <summary>
        /// Reciprocal of AspectRatioUpper, so at most 1: 200 by 100 gives 0.5.
        /// </summary>
        private double AspectRatioLower
        {
            get
            {
                return Math.Min(Element.ActualWidth, Element.ActualHeight) / Math.Max(Element.ActualWidth, Element.ActualHeight);
            }
        }

        enum Unit
        {
            Height,
            Width
        }

        /// <summary>
        /// Deltas here are shrink amounts: a positive value shrinks the element and a negative one
        /// grows it. Top and Left use the mouse change as is, while Bottom and Right negate it, so
        /// dragging any edge outward gives a negative value. The vertical pass runs first, and Draw
        /// lays out its result, so the horizontal pass measures gaps after that change.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Element != null && ParentControl != null)
            {
                double verticalDelta, horizontalDelta, distanceToEdge;
                // Each DetermineDelta call overwrites it, so it only holds the result of the
                // latest clamp.
                bool edgeCase = false;

                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        // The gap above the element limits how far an upward drag, a negative
                        // change, can grow it.
                        distanceToEdge = GetDistanceFromEdge(null, VerticalAlignment.Top);
                        verticalDelta = e.VerticalChange;
                        verticalDelta = DetermineDelta(verticalDelta, distanceToEdge, Unit.Height, out edgeCase);
                        // With the ratio locked, the width change is derived from the already
                        // clamped height change. If that width then hits a limit, both deltas
                        // become 0 and the step is dropped, so the proportions are kept.
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (HorizontalAlignment)
                            {
                                case HorizontalAlignment.Left:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Left, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Left, verticalDelta, distanceToEdge, VerticalAlignment.Top);
                                        break;
                                    }
                                case HorizontalAlignment.Right:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Right, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Right, verticalDelta, distanceToEdge, VerticalAlignment.Top);
                                        break;
                                    }
                                // Thumbs centred or stretched on the top edge change the width on
                                // the right side.
                                default:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Right, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Right, verticalDelta, distanceToEdge, VerticalAlignment.Top);
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // A null horizontal alignment makes Draw leave the width alone.
                            Draw(0, 0, null, verticalDelta, distanceToEdge, VerticalAlignment.Top);
                        }
                        break;
                    case VerticalAlignment.Bottom:
                        distanceToEdge = GetDistanceFromEdge(null, VerticalAlignment.Bottom);
                        // Negated, so dragging down, a positive change, grows the element at its
                        // bottom edge.
                        verticalDelta = -e.VerticalChange;
                        verticalDelta = DetermineDelta(verticalDelta, distanceToEdge, Unit.Height, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (HorizontalAlignment)
                            {
                                case HorizontalAlignment.Left:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Left, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Left, verticalDelta, distanceToEdge, VerticalAlignment.Bottom);
                                        break;
                                    }
                                case HorizontalAlignment.Right:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Right, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Right, verticalDelta, distanceToEdge, VerticalAlignment.Bottom);
                                        break;
                                    }
                                default:
                                    {
                                        double distance = GetDistanceFromEdge(HorizontalAlignment.Right, null);
                                        double widthDelta = DetermineDelta(GetAspectRatio(Unit.Height, verticalDelta), distance, Unit.Width, out edgeCase);
                                        if (edgeCase)
                                        {
                                            verticalDelta = 0;
                                            widthDelta = 0;
                                        }
                                        Draw(widthDelta, distance, HorizontalAlignment.Right, verticalDelta, distanceToEdge, VerticalAlignment.Bottom);
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            Draw(0, 0, null, verticalDelta, distanceToEdge, VerticalAlignment.Bottom);
                        }
                        break;
                }

                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        distanceToEdge = GetDistanceFromEdge(HorizontalAlignment.Left, null);
                        horizontalDelta = e.HorizontalChange;
                        horizontalDelta = DetermineDelta(horizontalDelta, distanceToEdge, Unit.Width, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            // Corner thumbs already changed the width in the vertical pass, so
                            // nothing more is drawn for them. Only side thumbs derive a height
                            // here, and Draw applies it at the bottom edge.
                            switch (VerticalAlignment)
                            {
                                case VerticalAlignment.Top:
                                case VerticalAlignment.Bottom:
                                    break;
                                default:
                                    double distance = GetDistanceFromEdge(null, VerticalAlignment.Bottom);
                                    double heightDelta = DetermineDelta(GetAspectRatio(Unit.Width, horizontalDelta), distance, Unit.Height, out edgeCase);
                                    if (edgeCase)
                                    {
                                        horizontalDelta = 0;
                                        heightDelta = 0;
                                    }
                                    Draw(horizontalDelta, distanceToEdge, HorizontalAlignment.Left, heightDelta, distance, VerticalAlignment.Bottom);
                                    break;
                            }
                        }
                        else
                        {
                            Draw(horizontalDelta, distanceToEdge, HorizontalAlignment.Left, 0, 0, null);
                        }
                        break;
                    case HorizontalAlignment.Right:
                        distanceToEdge = GetDistanceFromEdge(HorizontalAlignment.Right, null);
                        // Negated, so dragging right grows the element at its right edge.
                        horizontalDelta = -e.HorizontalChange;
                        horizontalDelta = DetermineDelta(horizontalDelta, distanceToEdge, Unit.Width, out edgeCase);
                        if ((Element as ResizeControl).LockAspectRatio)
                        {
                            switch (VerticalAlignment)
                            {
                                case VerticalAlignment.Top:
                                case VerticalAlignment.Bottom:
                                    break;
                                default:
                                    double distance = GetDistanceFromEdge(null, VerticalAlignment.Bottom);
                                    double heightDelta = DetermineDelta(GetAspectRatio(Unit.Width, horizontalDelta), distance, Unit.Height, out edgeCase);
                                    if (edgeCase)
                                    {
                                        horizontalDelta = 0;
                                        heightDelta = 0;
                                    }
                                    Draw(horizontalDelta, distanceToEdge, HorizontalAlignment.Right, heightDelta, distance, VerticalAlignment.Bottom);
                                    break;
                            }
                        }
                        else
                        {
                            Draw(horizontalDelta, distanceToEdge, HorizontalAlignment.Right, 0, 0, null);
                        }
                        break;
                }
            }

            // Marked handled even without an Element, so the routed DragDelta does not bubble on
            // to outer handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Both branches reduce to width over height for Unit.Height and to height over width for
        /// Unit.Width. On a 200 by 100 element, a height change of 10 gives a width change of 20,
        /// and a width change of 10 gives a height change of 5. Equal sides give 1.
        /// </summary>
        private double GetAspectRatio(Unit unit, double delta)
        {
            double ratio = 0;

            switch (unit)
            {
                case Unit.Height:
                    ratio = Element.ActualHeight > Element.ActualWidth ? AspectRatioLower : AspectRatioUpper;
                    break;
                case Unit.Width:
                    ratio = Element.ActualWidth > Element.ActualHeight ? AspectRatioLower : AspectRatioUpper;
                    break;
            }

            return delta * ratio;
        }

        /// <summary>
        /// Gap between the element and the parent's border on one side, taken from the element's
        /// offset inside the parent. The left and top gaps are the offsets; the right and bottom
        /// gaps are the parent size minus the element's far edge. All are absolute: parent 500
        /// wide, element at 100 and 80 wide gives a right gap of 320. A horizontal argument wins
        /// over a vertical one. Center, Stretch or two nulls return 0.
        /// </summary>
        private double GetDistanceFromEdge(HorizontalAlignment? horizontalAlignment, VerticalAlignment? verticalAlignment)
        {
            // The cast needs the transform to the parent to be a MatrixTransform.
            MatrixTransform transform = (MatrixTransform)Element.TransformToAncestor(ParentControl);

            double controlOriginLeft = transform.Matrix.OffsetX;
            double controlOriginTop = transform.Matrix.OffsetY;
            double controlOriginRight = controlOriginLeft + Element.ActualWidth;
            double controlOriginBottom = controlOriginTop + Element.ActualHeight;

            double parentMaxRight = ParentControl.ActualWidth;
            double parentMinLeft = 0;
            double parentMinTop = 0;
            double parentMaxBottom = ParentControl.ActualHeight;

            if (horizontalAlignment.HasValue)
            {
                if (horizontalAlignment == HorizontalAlignment.Right)
                {
                    return Math.Abs(parentMaxRight - controlOriginRight);
                }
                if (horizontalAlignment == HorizontalAlignment.Left)
                {
                    return Math.Abs(parentMinLeft - controlOriginLeft);
                }

                return 0;
            }
            else if (verticalAlignment.HasValue)
            {
                if (verticalAlignment == VerticalAlignment.Bottom)
                {
                    return Math.Abs(parentMaxBottom - controlOriginBottom);
                }
                if (verticalAlignment == VerticalAlignment.Top)
                {
                    return Math.Abs(parentMinTop - controlOriginTop);
                }

                return 0;
            }

            return 0;
        }

        private double DetermineDelta(double delta, double distanceToEdge, Unit unit, out bool edgeCase)
        {
            // Both limits start at 1000000000, so that in Math.Min below only a limit set by a
            // branch can win.
            double edgeDelta, maxSizeDelta = edgeDelta = 1000000000;
            bool distanceResize = false;

            edgeCase = false;
            // Growth, a negative delta, is limited by the gap to the parent edge and by the Max
            // size. Shrinking, a positive delta, is limited by the Min size and a 5-pixel floor. A
            // zero delta passes unchanged with edgeCase false.
            switch (unit)
            {
                case Unit.Height:
                    // With the default infinite MaxHeight the room left is unbounded, so the gap
                    // cut applies whenever the growth reaches the edge.
                    if (delta < 0)
                    {
                        // Growth that reaches the parent edge is cut to the gap: gap 20 and delta
                        // -30 give -20. This only applies while the gap is no more than the room
                        // left below MaxHeight.
                        if (System.Math.Abs(delta) >= Math.Abs(distanceToEdge) && Math.Abs(distanceToEdge) <= Element.MaxHeight - Element.ActualHeight)
                        {
                            edgeDelta = -Math.Abs(distanceToEdge);
                            distanceResize = true;
                            edgeCase = true;
                        }
                        else if (Element.ActualHeight + System.Math.Abs(delta) > Element.MaxHeight)
                        {
                            // Growth past MaxHeight is cut to the room left: MaxHeight 300 and
                            // height 280 give -20. A grown height exactly equal to MaxHeight
                            // does not match this branch and, within the gap, leaves the delta
                            // as is.
                            maxSizeDelta = -(Element.MaxHeight - Element.ActualHeight);
                            distanceResize = true;
                            edgeCase = true;
                        }
                        if (distanceResize)
                        {
                            delta = Math.Min(edgeDelta, maxSizeDelta);
                        }
                    }
                    else if (delta > 0)
                    {
                        // Shrinking below MinHeight stops exactly at it: height 50, MinHeight 20
                        // and delta 40 give a delta of 30, leaving a height of 20.
                        if (Element.ActualHeight - delta < Element.MinHeight)
                        {
                            delta = Math.Abs(Element.ActualHeight - Element.MinHeight);
                            edgeCase = true;
                        }
                        else if (Element.ActualHeight - delta < 5)
                        {
                            // A result under 5 pixels blocks the whole step: height 10 and delta 7
                            // would leave 3, so the delta becomes 0.
                            delta = 0;
                            edgeCase = true;
                        }
                    }
                    break;
                case Unit.Width:
                    if (delta < 0)
                    {
                        // Same rules as for height, using MaxWidth, MinWidth and the horizontal
                        // gap.
                        if (System.Math.Abs(delta) >= System.Math.Abs(distanceToEdge) && System.Math.Abs(distanceToEdge) <= Element.MaxWidth - Element.ActualWidth)
                        {
                            edgeDelta = -Math.Abs(distanceToEdge);
                            distanceResize = true;
                            edgeCase = true;
                        }
                        else if (Element.ActualWidth + System.Math.Abs(delta) > Element.MaxWidth)
                        {
                            maxSizeDelta = -(Element.MaxWidth - Element.ActualWidth);
                            distanceResize = true;
                            edgeCase = true;
                        }
                        if (distanceResize)
                        {
                            delta = Math.Min(edgeDelta, maxSizeDelta);
                            edgeCase = true;
                        }
                    }
                    else if (delta > 0)
                    {
                        if (Element.ActualWidth - delta < Element.MinWidth)
                        {
                            delta = Math.Abs(Element.ActualWidth - Element.MinWidth);
                            edgeCase = true;
                        }
                        else if (Element.ActualWidth - delta < 5)
                        {
                            delta = 0;
                            edgeCase = true;
                        }
                    }
                    break;
            }

            return delta;
        }

        /// <summary>
        /// Applies shrink deltas to one horizontal and one vertical side; a null alignment leaves
        /// that axis untouched. Left and Top move the offset by the delta and shrink the size by
        /// it: left 100, width 80 and delta -10 give left 90 and width 90, so the far edge stays at
        /// 180. Right and Bottom set the offset to the measured gap plus the delta. The opposite
        /// offset is set to NaN so that only one side positions the element.
        /// </summary>
        private void Draw(double horizontalDelta, double horizontalDistanceToEdge, HorizontalAlignment? horizontalAlignment, double verticalDelta, double vertialDistanceToEdge, VerticalAlignment? verticalAlignment)
        {
            MatrixTransform transform = (MatrixTransform)Element.TransformToAncestor(ParentControl);
            // With a centered origin, the left and top offsets are shifted by half the parent
            // size, which makes them relative to the parent's middle. The Right and Bottom
            // branches use the unshifted gap.
            double elementLeftCoordinate = (Element as ResizeControl).OriginIsCentered ? transform.Matrix.OffsetX - ParentControl.ActualWidth / 2 : transform.Matrix.OffsetX;
            double elementTopCoordinate = (Element as ResizeControl).OriginIsCentered ? transform.Matrix.OffsetY - ParentControl.ActualHeight / 2 : transform.Matrix.OffsetY;

            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                //left alignment
                CanvasControl.SetLeft(Element, elementLeftCoordinate + horizontalDelta);
                CanvasControl.SetRight(Element, double.NaN);
                Element.Width = Element.ActualWidth - horizontalDelta;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                //right alignment
                CanvasControl.SetRight(Element, horizontalDistanceToEdge + horizontalDelta);
                CanvasControl.SetLeft(Element, double.NaN);
                Element.Width = Element.ActualWidth - horizontalDelta;
            }

            if (verticalAlignment == VerticalAlignment.Bottom)
            {
                //bottom alignment
                CanvasControl.SetBottom(Element, vertialDistanceToEdge + verticalDelta);
                CanvasControl.SetTop(Element, double.NaN);
                Element.Height = Element.ActualHeight - verticalDelta;

            }
            else if (verticalAlignment == VerticalAlignment.Top)
            {
                //top alignment
                CanvasControl.SetTop(Element, elementTopCoordinate + verticalDelta);
                CanvasControl.SetBottom(Element, double.NaN);
                Element.Height = Element.ActualHeight - verticalDelta;
            }


            // Forces measure and layout on element and parent. ActualWidth and ActualHeight then
            // hold the new size when Points reads them and when the horizontal pass measures gaps.
            Element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Element.UpdateLayout();

            (Element.Parent as FrameworkElement).Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            (Element.Parent as FrameworkElement).UpdateLayout();

            Points();
        }

        /// <summary>
        /// Returns side1 when it is a number. Otherwise it returns side2 and sets useSide1 to
        /// false, or returns 0 when both are NaN.
        /// </summary>
        private static double ResolveOffset(double side1, double side2, out bool useSide1)
        {
            useSide1 = true;
            double result;
            if (Double.IsNaN(side1))
            {
                if (Double.IsNaN(side2))
                {
                    result = 0.0;
                }
                else
                {
                    result = side2;
                    useSide1 = false;
                }
            }
            else
            {
                result = side1;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds [left, right, y, y] from whichever canvas offset is set on each axis. A Right
        /// or Bottom offset becomes a left or top by subtracting offset plus size from the parent
        /// size, which is halved for a centered origin: parent 400 wide, Right 50 and width 80 give
        /// left 270. If neither offset on an axis is set, it throws.
        /// </summary>
        private void Points()
        {
            List<double> points = new List<double>();

            double left = CanvasControl.GetLeft(Element);
            double right = CanvasControl.GetRight(Element);
            if (!double.IsNaN(left))
            {
                points.Add(left);
                points.Add(left + Element.ActualWidth);
            }
            else if(!double.IsNaN(right))
            {
                double parentWidth = 0.0;
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    parentWidth = (Element.Parent as FrameworkElement).ActualWidth / 2;
                }
                else
                {
                    parentWidth = (Element.Parent as FrameworkElement).ActualWidth;
                }
                double dynamicLeft = parentWidth - (right + Element.ActualWidth);
                points.Add(dynamicLeft);
                points.Add(dynamicLeft + Element.ActualWidth);
            }
            else
            {
                throw new Exception("Points X");
            }

            double top = CanvasControl.GetTop(Element);
            double bottom = CanvasControl.GetBottom(Element);
            if (!double.IsNaN(top))
            {
                // With a centered origin the larger value goes first, and ReturnPointsToApp
                // negates it into point 0.
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    points.Add(top + Element.ActualHeight);
                    points.Add(top);
                }
                else
                {
                    points.Add(top);
                    points.Add(top + Element.ActualHeight);
                }
            }
            else if (!double.IsNaN(bottom))
            {
                double parentHeight = 0.0;
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    parentHeight = (Element.Parent as FrameworkElement).ActualHeight / 2;
                }
                else
                {
                    parentHeight = (Element.Parent as FrameworkElement).ActualHeight;
                }

                double dynamicTop = parentHeight - (bottom + Element.ActualHeight);
                if ((Element as ResizeControl).OriginIsCentered)
                {
                    points.Add(dynamicTop + Element.ActualHeight);
                    points.Add(dynamicTop);
                }
                else
                {
                    points.Add(dynamicTop);
                    points.Add(dynamicTop + Element.ActualHeight);
                }
            }
            else
            {
                throw new Exception("Points Y");
            }

            (Element as ResizeControl).ReturnPointsToApp(points);
        }
    }
}
