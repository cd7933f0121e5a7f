/*
 * Shows a rectangle on a canvas whose corners come from a two-point list: index 0 is the top-left
 * corner and index 1 is the opposite corner. When AreaPoints changes, the callback passes the list
 * to UpdateAreaPoints, which sets the size and, inside a CanvasControl, the position.
 * CanvasResizeThumb and MoveThumb change the size or position, then call ReturnPointsToApp to
 * write the current corners back into that same list. ShowResize is either on all the time or only
 * while the mouse is over the control, depending on ResizeOnMouseOver.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeRix
{
    public class CanvasResizeControl : ContentControl
    {

        /// <summary>
        /// The size uses the absolute difference of the two points, but the position always comes
        /// from point 0.
        /// </summary>
        public static readonly DependencyProperty AreaPointsProperty = DependencyProperty.Register("AreaPoints", typeof(IList<Point>), typeof(CanvasResizeControl), new PropertyMetadata(new PropertyChangedCallback(AreaPointsChanged)));
        /// <summary>
        /// When false, the default, OnApplyTemplate turns ShowResize on for good. When true,
        /// ShowResize follows the mouse entering and leaving.
        /// </summary>
        public static readonly DependencyProperty ResizeOnMouseOverProperty = DependencyProperty.Register("ResizeOnMouseOver", typeof(bool), typeof(CanvasResizeControl), new UIPropertyMetadata(false));
        static CanvasResizeControl()
        {
            // override the DefaultStyleKey property to associate this Control 
            // with a Theme based Style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CanvasResizeControl), new FrameworkPropertyMetadata(typeof(CanvasResizeControl)));
        }
        /// <summary>
        /// This is the list passed in as AreaPoints, or a copy of it when that is not a List.
        /// ReturnPointsToApp overwrites its entries in place, so a caller's List sees new corners
        /// without a property change.
        /// </summary>
        private List<Point> RawPoints;
        public static readonly DependencyProperty LockAspectRatioProperty = DependencyProperty.Register("LockAspectRatio", typeof(bool), typeof(CanvasResizeControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ShowResizeProperty = DependencyProperty.Register("ShowResize", typeof(bool), typeof(CanvasResizeControl), new UIPropertyMetadata(false));
        public IList<Point> AreaPoints 
        {
            get { return (IList<Point>)GetValue(AreaPointsProperty); }
            set { SetValue(AreaPointsProperty, value); }
        }

        public static void AreaPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value reaches UpdateAreaPoints as null, which clears RawPoints. Any other
            // IList that is not a List is copied, so later write-backs never reach the caller's
            // object.
            var list = e.NewValue as IList<Point>;
            (d as CanvasResizeControl).UpdateAreaPoints(list == null ? null : (list as List<Point> ?? new List<Point>(list)));
        }

        public bool ResizeOnMouseOver
        {
            get { return (bool)GetValue(ResizeOnMouseOverProperty); }
            set { SetValue(ResizeOnMouseOverProperty, value); }
        }
        public bool LockAspectRatio
        {
            get { return (bool)GetValue(LockAspectRatioProperty); }
            set { SetValue(LockAspectRatioProperty, value); }
        }

        public bool ShowResize
        {
            get { return (bool)GetValue(ShowResizeProperty); }
            set { SetValue(ShowResizeProperty, value); }
        }

        /// <summary>
        /// For example, points (10,20) and (110,70) give Width 100, Height 50, left 10 and top 20.
        /// With null or fewer than two points, only the list is stored and the size and position
        /// are left alone.
        /// </summary>
        public void UpdateAreaPoints(List<Point> points)
        {
            this.RawPoints = points;
            if (points != null && points.Count >= 2)
            {
                this.Height = Math.Abs(RawPoints[1].Y - RawPoints[0].Y);
                this.Width = Math.Abs(RawPoints[1].X - RawPoints[0].X);
                if (Parent is CanvasControl)
                {
                    Canvas.SetLeft(this, RawPoints[0].X);
                    Canvas.SetTop(this, RawPoints[0].Y);

                }
            }
        }
        /// <summary>
        /// Sets the starting handle visibility once the template exists. In hover mode the handles
        /// stay hidden until MouseEnter.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.MouseEnter += new System.Windows.Input.MouseEventHandler(ResizeControl_MouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(ResizeControl_MouseLeave);
            if (!this.ResizeOnMouseOver)
                this.ShowResize = true;
            else
                this.ShowResize = false;

        }

        private void ResizeControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver)
                ShowResize = true;

        }

        /// <summary>
        /// Hides the handles only in hover mode. In the default mode they stay visible.
        /// </summary>
        private void ResizeControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ResizeOnMouseOver)
            {
                if (this.ShowResize)
                    ShowResize = false;
            }

        }



        private void DragGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Needs RawPoints to hold at least two entries, or the indexed writes throw. The helper
        /// list holds the two X values at 0 and 1 and the two Y values at 2 and 3. For example,
        /// left 10, top 20 and an actual size of 100x50 write (10,20) and (110,70).
        /// </summary>
        public void ReturnPointsToApp()
        {
            var points = new List<double>();
            var x = Canvas.GetLeft(this);
            var y = Canvas.GetTop(this);
            points.Add(x );
            points.Add(x + this.ActualWidth);

            points.Add(y );
            points.Add(y + this.ActualHeight);

            
            this.RawPoints[0] = new Point { X = points[0], Y = points[2] };
            this.RawPoints[1] = new Point { X = points[1], Y = points[3] };
        }
    }

}
