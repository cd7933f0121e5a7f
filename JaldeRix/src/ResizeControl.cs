/*
 * Keeps a content control sized and placed to match a two-corner rectangle held by the app.
 * Assigning AreaPoints stores the list in RawPoints, sets Width and Height from the two corners,
 * and positions the control when its parent is a CanvasControl. A ResizeThumb in the template
 * later writes the dragged edges back through ReturnPointsToApp, which overwrites those same two
 * entries. OnApplyTemplate wires the hover handlers and hands each pressed thumb a reference to
 * this control. ShowResize is set once or follows the pointer, depending on ResizeOnMouseOver.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix
{
    public class ResizeControl : ContentControl
    {
        private const string _DragGrid = "DragGrid";

        public bool OriginIsCentered
        {
            get { return (bool)GetValue(OriginIsCenteredProperty); }
            set { SetValue(OriginIsCenteredProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When set, AreaPoints Y values have the opposite sign of the canvas
        /// Top, so the corner with the larger Y gives the top edge.
        /// </summary>
        public static readonly DependencyProperty OriginIsCenteredProperty =
            DependencyProperty.Register("OriginIsCentered", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(true));

        
        /// <summary>
        /// Same list object that was assigned to AreaPoints, or a copy of it when that is not a
        /// List. ReturnPointsToApp replaces its entries in place, so the holder of a List sees the
        /// new corners.
        /// </summary>
        List<Point> RawPoints = null;
        /// <summary>
        /// Only assigning a new list triggers AreaPointsChanged; entries 0 and 1 are read as
        /// opposite corners.
        /// </summary>
        public IList<Point> AreaPoints
        {
            get { return (IList<Point>)GetValue(AreaPointsProperty); }
            set { SetValue(AreaPointsProperty, value); }
        }

        /// <summary>
        /// Any other IList implementation than a List&lt;Point&gt; is copied into a new List.
        /// </summary>
        private static void AreaPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = e.NewValue as IList<Point>;
            (d as ResizeControl).UpdateAreaPoints(list == null ? null : (list as List<Point> ?? new List<Point>(list)));
        }

        public static readonly DependencyProperty AreaPointsProperty =
            DependencyProperty.Register("AreaPoints", typeof(IList<Point>), typeof(ResizeControl), new PropertyMetadata(AreaPointsChanged));

        /// <summary>
        /// When false, the resize chrome is shown as soon as the template is applied. When true,
        /// ShowResize follows the pointer entering and leaving.
        /// </summary>
        public bool ResizeOnMouseOver
        {
            get { return (bool)GetValue(ResizeOnMouseOverProperty); }
            set { SetValue(ResizeOnMouseOverProperty, value); }
        }

        public static readonly DependencyProperty ResizeOnMouseOverProperty =
            DependencyProperty.Register("ResizeOnMouseOver", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Read by ResizeThumb on every drag step. When true, a change on one axis also changes the
        /// other by the current width-to-height ratio.
        /// </summary>
        public bool LockAspectRatio
        {
            get { return (bool)GetValue(LockAspectRatioProperty); }
            set { SetValue(LockAspectRatioProperty, value); }
        }

        public static readonly DependencyProperty LockAspectRatioProperty =
            DependencyProperty.Register("LockAspectRatio", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Written by OnApplyTemplate and the hover handlers, so a value assigned before the
        /// template is applied is replaced.
        /// </summary>
        public bool ShowResize
        {
            get { return (bool)GetValue(ShowResizeProperty); }
            set { SetValue(ShowResizeProperty, value); }
        }

        public static readonly DependencyProperty ShowResizeProperty =
            DependencyProperty.Register("ShowResize", typeof(bool), typeof(ResizeControl), new UIPropertyMetadata(false));

        static ResizeControl()
        {
            // Makes the control look up a default style keyed on ResizeControl; OnApplyTemplate
            // expects its template to hold a Grid named DragGrid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeControl), new FrameworkPropertyMetadata(typeof(ResizeControl)));
        }
        
        /// <summary>
        /// Size comes from absolute corner differences, so corner order does not change it: (10,20)
        /// and (60,50) give Width 50 and Height 30. A null or one-point list only replaces
        /// RawPoints.
        /// </summary>
        private void UpdateAreaPoints(List<Point> points)
        {
            RawPoints = points;
            if(points != null && points.Count >= 2)
            {
                Height = Math.Abs(RawPoints[1].Y - RawPoints[0].Y);
                Width = Math.Abs(RawPoints[1].X - RawPoints[0].X);

                if (Parent is CanvasControl)
                {
                    if (OriginIsCentered)
                    {
                        CanvasControl.SetLeft(this, RawPoints[0].X);
                        // Centered origin: Top is the negated Y of point 1, so point 1 at Y 50
                        // puts the top edge at -50.
                        CanvasControl.SetTop(this, RawPoints[1].Y * -1);
                    }
                    else
                    {
                        // Without a centered origin, point 0 is taken as the top-left corner.
                        CanvasControl.SetLeft(this, RawPoints[0].X);
                        CanvasControl.SetTop(this, RawPoints[0].Y);
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The hover handlers act only in ResizeOnMouseOver mode. The DragGrid handler below
            // lets the thumbs find this control.
            MouseEnter += new MouseEventHandler(ResizeControl_MouseEnter);
            MouseLeave += new MouseEventHandler(ResizeControl_MouseLeave);

            (Template.FindName(_DragGrid, this) as Grid).PreviewMouseLeftButtonDown +=
                 new MouseButtonEventHandler(DragGrid_PreviewMouseLeftButtonDown);

            // Without hover mode the chrome stays visible; with it, the chrome starts hidden until
            // MouseEnter.
            if (!ResizeOnMouseOver)
            {
                ShowResize = true;
            }
            else
            {
                ShowResize = false;
            }
        }

        private void ResizeControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver)
            {
                ShowResize = true;
            }
        }

        private void ResizeControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver && ShowResize)
            {
                ShowResize = false;
            }
        }

        /// <summary>
        /// The preview event tunnels through the grid before the thumb's own button-down starts its
        /// drag, so the thumb already has Element when DragStarted fires.
        /// </summary>
        private void DragGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ResizeThumb)
            {
                (e.Source as ResizeThumb).Element = this;
            }
        }

        /// <summary>
        /// Takes [left, right, firstY, secondY] as built by ResizeThumb.Points. Only a two-point
        /// RawPoints is updated, and no property change is raised. With a centered origin both Y
        /// values are negated: [10, 60, -10, -40] gives (10,10) and (60,40), and UpdateAreaPoints
        /// would turn that back into Top -40.
        /// </summary>
        public void ReturnPointsToApp(List<double> points)
        {
            if (RawPoints != null && RawPoints.Count == 2)
            {
                if (OriginIsCentered)
                {
                    RawPoints[0] = new Point() { X = points[0], Y = points[2] * -1 };
                    RawPoints[1] = new Point() { X = points[1], Y = points[3] * -1 };
                }
                else
                {
                    RawPoints[0] = new Point() { X = points[0], Y = points[2] };
                    RawPoints[1] = new Point() { X = points[1], Y = points[3] };
                }
            }
        }
    }
}
