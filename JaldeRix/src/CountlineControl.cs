/*
 * Draws an editable polyline from a list of points and lets the user reshape it with the mouse.
 * Every edit follows the same cycle: change RawPoints, let
 * Countline.CalculateNormalsArrowsAndMidPoints refill NormalData and MidPoints, then redraw the
 * parts that changed on the template's canvases. Dragging the line shifts all points, dragging a
 * point handle moves one point, dragging a midpoint handle inserts a point, and Ctrl-clicking a
 * point handle deletes it; CountlineChangedEvent reports the edited list on mouse-up. Edits to a
 * Freezable list go to an editable clone held in RawPoints, and midpoint handles show while the
 * pointer is over the line area and are cleared by a one-second timer after it leaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;

namespace JaldeRix
{
    /// <summary>
    /// Custom countline control
    /// </summary>
    public class CountlineControl : Control
    {
        /// <summary> Countline canvas XAML name </summary>
        private const string _CountlineCanvas = "CountlineCanvas";
        /// <summary> Points canvas XAML name </summary>
        private const string _PointsCanvas = "PointsCanvas";
        /// <summary> Midpoints canvas XAML name </summary>
        private const string _MidpointsCanvas = "MidpointsCanvas";
        /// <summary> Countline start XAML name </summary>
        private const string _CountlineStart = "CountlineStart";
        /// <summary> Countline poly XAML name </summary>
        private const string _CountlinePoly = "CountlinePoly";
        /// <summary> Countline path XAML name </summary>
        private const string _CountlinePath = "CountlinePath";
        /// <summary> Countline grid XAML name </summary>
        private const string _CountlineGrid = "CountlineGrid";
        /// <summary> Delay before mid points disappear </summary>
        DispatcherTimer midpointTimer;
        /// <summary> Countline points passed in </summary>
        private IList<Point> RawPoints;
        /// <summary> Countline grid </summary>
        private Grid countlineGrid;
        /// <summary> Countline mid points </summary>
        private ObservableCollection<Point> MidPoints = new ObservableCollection<Point>();
        /// <summary> Normal data for points </summary>
        private List<NormalData> NormalData = new List<NormalData>();
        /// <summary> Countline </summary>
        Countline Countline = new Countline();
        /// <summary> Last start position of selected point </summary>
        private Point StartPosition = new Point();

        /// <summary>
        /// Default constructor
        /// </summary>
        public CountlineControl()
        {
            // Setup the mid point removal timer
            midpointTimer = new DispatcherTimer();
            // The tick clears the midpoint handles. Line_MouseLeave starts the timer and
            // Line_MouseEnter stops it, so the handles vanish about one second after the pointer
            // leaves and stay while the pointer is over the line area.
            midpointTimer.Interval = TimeSpan.FromMilliseconds(1000);
            // DispatcherTimer repeats, so until the pointer re-enters, RemoveMidPoints runs again
            // every second and redraws the line each time.
            midpointTimer.Tick += new EventHandler(m_ccMidpointTimer_Tick);

            // If the visual tree has not been built from the template yet, ApplyTemplate builds it
            // and calls OnApplyTemplate, which finds the named parts and draws any points already
            // set.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }      
        /// <summary> 
        /// Dependency property for Points
        /// </summary>
        public static readonly DependencyProperty CountlinePointsProperty 
            = DependencyProperty.Register("CountlinePoints", typeof(IList<Point>), 
            typeof(CountlineControl), 
            new PropertyMetadata(CountlinePointsChanged));
        
        /// <summary>
        /// Dependency property for Countline colour
        /// </summary>
        public static readonly DependencyProperty CountlineColourProperty
            = DependencyProperty.Register("CountlineColour", typeof(Brush),
            typeof(CountlineControl), null);
        /// <summary>
        /// Dependency property for Countline Midpoint colour
        /// </summary>
        public static readonly DependencyProperty CountlineMidpointColourProperty
            = DependencyProperty.Register("CountlineMidpointColour", typeof(Brush),
            typeof(CountlineControl), null);
        /// <summary>
        /// Dependency property for Countline Marker colour
        /// </summary>       
        public static readonly DependencyProperty CountlinePointColourProperty
            = DependencyProperty.Register("CountlinePointColour", typeof(Brush),
            typeof(CountlineControl), null);
        /// <summary>
        /// Dependency property for Maximum points
        /// </summary>
        public static readonly DependencyProperty MaxPointsProperty
            = DependencyProperty.Register("MaxPoints", typeof(int),
            typeof(CountlineControl), null);
        /// <summary>
        /// Dependency property for Draw arrows option
        /// </summary>
        public static readonly DependencyProperty DrawArrowsProperty
            = DependencyProperty.Register("DrawArrows", typeof(bool),
            typeof(CountlineControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Dependency property for Draw line direction indicator option
        /// </summary>
        public static readonly DependencyProperty DrawLineDirectionIndicatorProperty
            = DependencyProperty.Register("DrawLineDirectionIndicator", typeof(bool),
            typeof(CountlineControl), null);

        /// <summary>
        /// Delegeate for countline changed event
        /// </summary>
        /// <param name="points">Collection of countline points</param>
        public delegate void CountlineChanged(IList<Point> points);

        /// <summary>
        /// Countline changed event
        /// </summary>
        public event CountlineChanged CountlineChangedEvent;
        /// <summary>
        /// Indicator of whether the maximum points have been added or not
        /// </summary>
        private bool MaxPointsReached { get; set; }

        /// <summary>
        /// The CountlineCanvas
        /// </summary>
        private Canvas CountlineCanvas { get; set; }
        /// <summary>
        /// The PointsCanvas
        /// </summary>
        private Canvas PointsCanvas { get; set; }
        /// <summary>
        /// The MidpointsCanvas
        /// </summary>
        private Canvas MidpointsCanvas { get; set; }
        /// <summary>
        /// The Countline path
        /// </summary>
        private Path CountLinePath { get; set; }
        /// <summary>
        /// The Countline start
        /// </summary>
        private System.Windows.Media.PathFigure CountLineStart { get; set; }
        /// <summary>
        /// The Countline poly
        /// </summary>
        private PolyLineSegment CountLinePoly { get; set; }
        /// <summary>
        /// The start point of a countline drag
        /// </summary>
        private Point StartDragLinePoint { get; set; }
        /// <summary>
        /// The Mouse down point on the a countline path
        /// </summary>
        private Point MouseDownLinePoint { get; set; }
        /// <summary>
        /// Indicator of whether the line has changed since mouse down or not
        /// </summary>
        private bool LineChanged { get; set; }
        /// <summary>
        /// Indicator of whether a line dragging has started or not
        /// </summary>
        private bool DragLineStarted { get; set; }

        /// <summary>
        /// The start drag point
        /// </summary>
        private Point StartDragPoint { get; set; }

        /// <summary>
        /// Indicator of whether a point dragging has started or not
        /// </summary>
        private bool DragPointStarted { get; set; }
        /// <summary>
        /// The selected point
        /// </summary>
        private Ellipse SelectedPoint { get; set; }
        /// <summary>
        /// The actual selected point
        /// </summary>
        private Point ActualSelectedPoint { get; set; }
        /// <summary>
        /// The index of the actual point within the points collection
        /// </summary>
        private int ActualSelectedPointIndex { get; set; }
        /// <summary>
        /// CountlineGrid
        /// </summary>
        public Grid CountlineGrid
        {
            // This property and the countlineGrid field share one value, so OnApplyTemplate can
            // hook events through either name.
            get { return countlineGrid; }
            set { countlineGrid = value; }
        }

        //implemented in it's own function because
        //OnApplyTemplate is called on any re-template which can happen many times.
        static CountlineControl()
        {
            // Sets the default style key to this type, so WPF looks up the control's default
            // style, and with it the template holding the named parts, by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CountlineControl), new FrameworkPropertyMetadata(typeof(CountlineControl)));
        }

        /// <summary>
        /// Countline points property
        /// </summary>
        public IList<Point> CountlinePoints
        {
            // Assigning a different list instance, even one with the same contents, triggers
            // CountlinePointsChanged and a full rebuild. Changes made inside the same list are
            // picked up only when the list implements INotifyCollectionChanged.
            get { return (IList<Point>)GetValue(CountlinePointsProperty); }
            set { SetValue(CountlinePointsProperty, value); }
        }
        /// <summary>
        /// Delegate method for the event to fire if the CountLine Points have changed.
        /// </summary>
        private static void CountlinePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The points are rebuilt on every new list value; a null list is drawn as an empty
            // line.
            if (d as CountlineControl != null)
            {
                ((CountlineControl)d).CreatePointsList((IList<Point>)e.NewValue);
            }
        }

        /// <summary>
        /// Handles in-place changes raised by the current list and rebuilds everything from it. The
        /// point and midpoint handlers unhook around their own writes, so their edits do not
        /// trigger this rebuild in the middle of a drag.
        /// </summary>
        void CountlineControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A sender that is not an IList<Point> becomes null here, and CreatePointsList treats
            // null as an empty list.
            CreatePointsList(sender as IList<Point>);
        }

        /// <summary>
        /// From input points perform calculations and draw a line
        /// </summary>
        /// <param name="inputPoints">Input points to generate a line through</param>
        private void CreatePointsList(IList<Point> inputPoints)
        {
            // Unhooks from the previous list before replacing it, so a list that is no longer
            // shown cannot trigger rebuilds. The same call freezes that list when it is a
            // Freezable that can be frozen.
            RemoveCollectionChangedHandler();
            // A null list is replaced by an empty one, so later code can read Count and enumerate
            // without null checks.
            RawPoints = inputPoints ?? new List<Point>();
            AddCollectionChangedHandler();

            // A MaxPoints of 0 means no limit. Example: with MaxPoints 4, three points leave room
            // (false) and four reach the limit (true). At the limit, DrawMidpoints draws no
            // midpoint handles.
            if (MaxPoints == 0 || RawPoints.Count < MaxPoints)
            {
                MaxPointsReached = false;
            }
            else
            {
                MaxPointsReached = true;
            }
            // NormalData is emptied, then the calculation is given NormalData and MidPoints by
            // reference to fill. DrawLine reads the normal lines and arrows from NormalData, and
            // DrawMidpoints reads MidPoints.
            NormalData.Clear();
            JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
            // Only the line and the point handles are drawn here. Midpoint handles appear when the
            // pointer enters the line area or a drag redraws them.
            DrawLine();
            DrawPoints();
        }
                       
        /// <summary>
        /// CountlinePointColour
        /// </summary>
        public Brush CountlinePointColour
        {
            get { return (Brush)GetValue(CountlinePointColourProperty); }
            set { SetValue(CountlinePointColourProperty, value); }
        }

        /// <summary>
        /// Countline MidpointColour
        /// </summary>
        public Brush CountlineMidpointColour
        {
            get { return (Brush)GetValue(CountlineMidpointColourProperty); }
            set { SetValue(CountlineMidpointColourProperty, value); }
        }
        /// <summary>
        /// CountlineColour
        /// </summary>
        public Brush CountlineColour
        {
            get { return (Brush)GetValue(CountlineColourProperty); }
            set { SetValue(CountlineColourProperty, value); }
        }
        /// <summary>
        /// MaxPoints
        /// </summary>
        public int MaxPoints
        {
            get { return (int)GetValue(MaxPointsProperty); }
            set { SetValue(MaxPointsProperty, value); }
        }
        /// <summary>
        /// DrawArrows
        /// </summary>
        public bool DrawArrows
        {
            get { return (bool)GetValue(DrawArrowsProperty); }
            set { SetValue(DrawArrowsProperty, value); }
        }
        /// <summary>
        /// DrawLineDirectionIndicator
        /// </summary>
        public bool DrawLineDirectionIndicator
        {
            get { return (bool)GetValue(DrawLineDirectionIndicatorProperty); }
            set { SetValue(DrawLineDirectionIndicatorProperty, value); }
        }

        /// <summary>
        /// On Apply Template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each named part must exist in the template with the type cast here. A part of the
            // wrong type throws InvalidCastException, and a missing part leaves null, which throws
            // wherever that part is later used.
            CountLinePath = (Path)Template.FindName(_CountlinePath, this);
            CountlineCanvas = (Canvas)Template.FindName(_CountlineCanvas, this);
            PointsCanvas = (Canvas)Template.FindName(_PointsCanvas, this);
            MidpointsCanvas = (Canvas)Template.FindName(_MidpointsCanvas, this);
            CountLineStart = (System.Windows.Media.PathFigure)Template.FindName(_CountlineStart, this);
            CountLinePoly = (PolyLineSegment)Template.FindName(_CountlinePoly, this);
            CountlineGrid = (Grid)Template.FindName(_CountlineGrid, this);

            // A press on the path starts a drag of the whole line. The enter and leave handlers
            // below control when midpoint handles show.
            CountLinePath.MouseLeftButtonDown += CountLinePath_MouseLeftButtonDown;
            CountLinePath.MouseLeftButtonUp += CountLinePath_MouseLeftButtonUp;
            CountLinePath.MouseMove += CountLinePath_MouseMove;
            CountlineCanvas.MouseEnter += Line_MouseEnter;
            CountlineCanvas.MouseLeave += Line_MouseLeave;

            // The grid uses the same enter and leave handlers as the canvas. Entering either one
            // redraws the midpoint handles and stops the removal timer.
            CountlineGrid.MouseEnter += Line_MouseEnter;
            countlineGrid.MouseLeave += Line_MouseLeave;

            // Point and midpoint presses are hooked on their canvases rather than on each ellipse,
            // because the ellipses are recreated on every redraw. The handlers find the clicked
            // ellipse through OriginalSource.
            MidpointsCanvas.MouseLeftButtonDown += MidpointsCanvas_MouseDown;
            PointsCanvas.MouseLeftButtonDown += PointsCanvas_MouseLeftButtonDown;
            PointsCanvas.MouseMove += PointsCanvas_MouseMove;
            PointsCanvas.MouseLeftButtonUp += PointsCanvas_MouseLeftButtonUp;

            LineChanged = false;

            // A list set before the template was applied could not be drawn then, because the draw
            // methods return early while the canvases are null. It is drawn now.
            if (CountlinePoints != null)
            { 
                CreatePointsList(CountlinePoints);
            }
        }

        /// <summary>
        /// Create a new point when a mid point is dragged
        /// </summary>
        private void MidpointsCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element actually hit inside the canvas. Its Tag is converted
            // with ToString, so every element that can be hit here must carry a Tag.
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            if (element.Tag.ToString() == "MidPoint")
            {
                // Only a plain press adds a point. With any modifier key held, the press is
                // ignored and left unhandled.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // The limit is checked against the list itself. Example: with MaxPoints 5 and
                    // 5 points, no point is inserted and only MaxPointsReached is set.
                    if (MaxPoints == 0 || RawPoints.Count < MaxPoints)
                    {
                        // LineChanged makes the following release on PointsCanvas raise
                        // CountlineChangedEvent, even if the pointer ends where it was pressed.
                        LineChanged = true;
                        // Set the original point along with the selected point and create the next point.
                        Ellipse clickedMidPoint = element as Ellipse;
                        SelectedPoint = clickedMidPoint;
                        bool pointFound = false;
                        // The clicked midpoint is matched by value through the DataContext set in
                        // DrawMidpoints. The loop has no break, so among equal coordinates the
                        // last match is kept, while IndexOf below returns the first.
                        foreach (Point midPoint in MidPoints)
                        {
                            if (element.DataContext is Point && midPoint == (Point)(element.DataContext))
                            {
                                ActualSelectedPoint = midPoint;
                                pointFound = true;
                            }
                        }

                        if (pointFound && MidPoints.IndexOf(ActualSelectedPoint) != -1)
                        {
                            // The new point is inserted right after the raw point that has the
                            // midpoint's index. Example: clicking the midpoint at index 0 on a
                            // three-point line inserts at index 1, giving four points with the new
                            // one second.
                            ActualSelectedPointIndex = MidPoints.IndexOf(ActualSelectedPoint);

                            // The new point starts at the clicked midpoint's coordinates, and the
                            // drag then moves it from there.
                            Point newNextPoint = new Point(ActualSelectedPoint.X, ActualSelectedPoint.Y);
                            // Unhooking around the insert stops an observable list from reporting
                            // this change and rebuilding the handles mid-drag. For a Freezable
                            // list, the unhook also freezes it, so the insert goes to an editable
                            // clone that then replaces RawPoints.
                            RemoveCollectionChangedHandler();
                            if (RawPoints is System.Windows.Freezable)
                            {
                                IList<Point> newRawPoints =
                                    (IList<Point>)((RawPoints as Freezable).CloneCurrentValue());
                                newRawPoints.Insert(ActualSelectedPointIndex + 1, newNextPoint);
                                RawPoints = newRawPoints;
                            }
                            else
                            {
                                RawPoints.Insert(ActualSelectedPointIndex + 1, newNextPoint);
                            }
                            AddCollectionChangedHandler();
                            // IndexOf finds the first point equal to the midpoint. That is the
                            // inserted point, unless an earlier raw point has the same
                            // coordinates.
                            ActualSelectedPointIndex = RawPoints.IndexOf(ActualSelectedPoint);

                            // A temporary handle is made for the new point because point handles
                            // are rebuilt only by DrawPoints, which runs on release. The handle
                            // captures the mouse, so moves and the release bubble to the
                            // PointsCanvas handlers.
                            Ellipse mouseDraggedPoint = new Ellipse()
                            {
                                Tag = "Point",
                                Fill = CountlinePointColour,
                                Stroke = new SolidColorBrush(Colors.Black),
                                StrokeThickness = 1.5,
                                Height = 12,
                                Width = 12,
                                RenderTransformOrigin = new Point(0.5, 0.5)
                            };
                            PointsCanvas.Children.Add(mouseDraggedPoint);

                            mouseDraggedPoint.CaptureMouse();
                            SelectedPoint = mouseDraggedPoint;
                            StartDragPoint = e.GetPosition(PointsCanvas);
                            // DragPointStarted, together with the selection and index set above,
                            // lets PointsCanvas_MouseMove move the new point.
                            DragPointStarted = true;

                            // StartPosition becomes the clicked midpoint's translation, found by
                            // passing the origin through its RenderTransform. The drag adds the
                            // pointer offset to this value.
                            StartPosition.X = 0;
                            StartPosition.Y = 0;
                            StartPosition = clickedMidPoint.RenderTransform.Transform(StartPosition);

                            TranslateTransform newRenderTransform = new System.Windows.Media.TranslateTransform();
                            newRenderTransform.X = ActualSelectedPoint.X;
                            newRenderTransform.Y = ActualSelectedPoint.Y;
                            SelectedPoint.RenderTransform = newRenderTransform;

                            e.Handled = true;
                            // Update the countline
                            if (MaxPoints == 0 || RawPoints.Count < MaxPoints)
                            {
                                MaxPointsReached = false;
                            }
                            else
                            {
                                MaxPointsReached = true;
                            }
                            MidPoints.Clear();
                            NormalData.Clear();
                            JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                                ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
                            // Only the line is redrawn here. DrawPoints would clear PointsCanvas
                            // and remove the new handle that holds mouse capture, and the old
                            // midpoint handles stay until the next move redraws them.
                            DrawLine();
                        }
                        else
                        {
                            // A midpoint that matches no entry in MidPoints resets the selection,
                            // so later moves do nothing. The press is still marked handled.
                            e.Handled = true;
                            SelectedPoint = null;
                            ActualSelectedPointIndex = -1;
                            DragPointStarted = false;
                            LineChanged = false;
                        }
                    }
                    else
                    {
                        // At the limit no point is added; the flag only records that the limit is
                        // reached.
                        MaxPointsReached = true;
                    }
                }
            }
            else
            {
                // A hit without the MidPoint tag clears any selection and drag state left over
                // from an earlier press.
                SelectedPoint = null;
                ActualSelectedPointIndex = -1;
                DragPointStarted = false;
                LineChanged = false;
            }
        }

        /// <summary>
        /// Find the countline point on mouse down and enable movement of the line
        /// </summary>
        private void CountLinePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both values start at the press position. StartDragLinePoint moves with each drag
            // step, while MouseDownLinePoint stays fixed so the release can tell a click from a
            // drag.
            StartDragLinePoint = e.GetPosition(CountLinePath);
            MouseDownLinePoint = e.GetPosition(CountLinePath);
            DragLineStarted = true;
            // The press is handled here, and the hit element captures the mouse, so moves and the
            // release keep reaching the path even after the pointer leaves its geometry.
            e.Handled = true;
            (e.OriginalSource as FrameworkElement).CaptureMouse();
        }

        /// <summary>
        /// Update the position of the Line control on movement of the mouse
        /// </summary>
        private void CountLinePath_MouseMove(object sender, MouseEventArgs e)
        {
            // Shifts every point by the pointer's movement since the last move event, because
            // StartDragLinePoint is reset at the end. Example: from (100,50) to (110,45) gives an
            // offset of (10,-5), and every point moves by that amount.
            if (DragLineStarted)
            {
                Point mouseMovePoint;
                mouseMovePoint = new Point();
                mouseMovePoint = e.GetPosition(this);

                Point offset;
                offset = new Point();
                for (int i = 0; i < RawPoints.Count; i++)
                {
                    Point newPoint;
                    newPoint = new Point();
                    offset.X = mouseMovePoint.X - StartDragLinePoint.X;
                    offset.Y = mouseMovePoint.Y - StartDragLinePoint.Y;
                    newPoint.X = RawPoints[i].X + offset.X;
                    newPoint.Y = RawPoints[i].Y + offset.Y;
                    // A Freezable list is cloned once for each point written. Each clone carries
                    // the writes made before it, and the last clone ends up in RawPoints.
                    if (RawPoints is System.Windows.Freezable)
                    {
                        IList<Point> newRawPoints =
                            (IList<Point>)((RawPoints as Freezable).CloneCurrentValue());
                        newRawPoints[i] = newPoint;
                        RawPoints = newRawPoints;
                    }
                    else
                    {
                        RawPoints[i] = newPoint;
                    }
                }

                // Update the countline
                MidPoints.Clear();
                NormalData.Clear();
                JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                    ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
                // All three layers are redrawn because every handle has moved. During a line drag
                // no point handle holds capture, so clearing PointsCanvas drops nothing in use.
                DrawLine();
                DrawPoints();
                DrawMidpoints();

                StartDragLinePoint = mouseMovePoint;
            }
        }

        /// <summary>
        /// Remove the mouse capture on the Line path
        /// </summary>
        private void CountLinePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If the canvas is not empty, release mouse capture
            // from new path.
            if (e.OriginalSource != null)
            {
                // The drag ends on every release. The event fires only when the release position
                // differs from the press position, so a plain click on the line reports nothing.
                DragLineStarted = false;
                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
                // Check if we are verifying the new point.
                if (e.GetPosition(CountLinePath) != MouseDownLinePoint)
                {
                    if (CountlineChangedEvent != null)
                    {
                        // The event is given RawPoints, which holds the edited clone after an
                        // edit of a Freezable list.
                        CountlineChangedEvent(RawPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Find the countline point and prepare for movement
        /// </summary>
        private void PointsCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // The Tag is cast to string, so a null Tag or any other string sends the hit to the
            // else branch.
            if ((string)element.Tag == "Point")
            {

                Ellipse clickedPoint = element as Ellipse;
                // With a modifier held, no drag starts, but the point is still selected below so
                // PointsCanvas_MouseLeftButtonUp can delete it.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    StartDragPoint = e.GetPosition(PointsCanvas);
                    DragPointStarted = true;

                    StartPosition.X = 0;
                    StartPosition.Y = 0;
                    // StartPosition is the handle's current translation, which DrawPoints set to
                    // the raw point's coordinates.
                    StartPosition = clickedPoint.RenderTransform.Transform(StartPosition);

                    // Recorded relative to PointsCanvas for comparison with the release position.
                    // A press with a modifier leaves the value from an earlier press.
                    MouseDownLinePoint = e.GetPosition(PointsCanvas);
                }
                e.Handled = true;

                SelectedPoint = clickedPoint;

                bool pointFound = false;
                // Matched by value through the DataContext set in DrawPoints. With duplicate
                // coordinates, IndexOf returns the first equal point, and that is the point
                // edited.
                foreach (Point rawPoint in RawPoints)
                {
                    if (element.DataContext is Point && rawPoint == (Point)(element.DataContext))
                    {
                        ActualSelectedPoint = rawPoint;
                        pointFound = true;
                    }
                }

                if (pointFound)
                {
                    ActualSelectedPointIndex = RawPoints.IndexOf(ActualSelectedPoint);

                    (e.OriginalSource as FrameworkElement).CaptureMouse();
                }
                else
                {
                    // An ellipse whose DataContext matches no current point cancels both the drag
                    // and the selection.
                    ActualSelectedPointIndex = -1;
                    DragPointStarted = false;
                    SelectedPoint = null;
                }
            }
            else
            {
                ActualSelectedPointIndex = -1;
                DragPointStarted = false;
                SelectedPoint = null;
            }
        }

        /// <summary>
        /// Update the position of the point control
        /// </summary>
        private void PointsCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves take effect only during a point drag with a valid selection, which a press on
            // a point handle or on a midpoint handle sets up.
            if (DragPointStarted && SelectedPoint != null && ActualSelectedPointIndex != -1)
            {
                TranslateTransform xlate = new TranslateTransform();

                Point mouseMovePoint;
                mouseMovePoint = new Point();
                Point newPoint;
                newPoint = new Point();
                mouseMovePoint = e.GetPosition(PointsCanvas);
                Point offset;
                offset = new Point();

                // New position = start translation + pointer offset since the press. Example: a
                // handle at (40,60) pressed at (42,58) with the pointer now at (52,63) gives
                // offset (10,5) and a new point at (50,65).
                offset.X = mouseMovePoint.X - StartDragPoint.X;
                offset.Y = mouseMovePoint.Y - StartDragPoint.Y;

                newPoint.X = StartPosition.X + offset.X;
                newPoint.Y = StartPosition.Y + offset.Y;

                xlate.X = newPoint.X;
                xlate.Y = newPoint.Y;

                // The selected handle is moved directly rather than through DrawPoints, which
                // would clear PointsCanvas and drop the captured handle.
                SelectedPoint.RenderTransform = xlate;

                // Unhooking keeps an observable list from rebuilding on this write. A Freezable
                // list is frozen by the unhook, so the write goes to a clone that replaces
                // RawPoints.
                RemoveCollectionChangedHandler();
                if (RawPoints is System.Windows.Freezable)
                {
                    IList<Point> newRawPoints =
                        (IList<Point>)((RawPoints as Freezable).CloneCurrentValue());
                    newRawPoints[ActualSelectedPointIndex] = newPoint;
                    RawPoints = newRawPoints;
                }
                else
                {
                    RawPoints[ActualSelectedPointIndex] = newPoint;
                }
                AddCollectionChangedHandler();

                // Update the countline
                MidPoints.Clear();
                NormalData.Clear();
                JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                    ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
                DrawLine();
                DrawMidpoints();
            }
        }

        /// <summary>
        /// Release mouse capture on the point
        /// </summary>
        private void PointsCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If the canvas is not empty, release mouse capture
            // from new point.
            if (e.OriginalSource != null)
            {
                // Releasing with Control alone held deletes the selected point, but only while
                // more than two points remain, so the line keeps at least two. Example:
                // Ctrl-clicking the middle of three points leaves two; on a two-point line nothing
                // is removed.
                if (Keyboard.Modifiers == ModifierKeys.Control && RawPoints.Count > 2)
                {
                    RemoveCollectionChangedHandler();
                    // The index comes from the press. An index of -1 or one past the end skips the
                    // removal, but the line is still marked as changed.
                    if (ActualSelectedPointIndex != -1 && ActualSelectedPointIndex < RawPoints.Count)
                    {
                        if (RawPoints is System.Windows.Freezable)
                        {
                            IList<Point> newRawPoints =
                                (IList<Point>)((RawPoints as Freezable).CloneCurrentValue());
                            newRawPoints.RemoveAt(ActualSelectedPointIndex);
                            RawPoints = newRawPoints;
                        }
                        else
                        {
                            // Remove point, update the rest of the line and clear up.
                            RawPoints.RemoveAt(ActualSelectedPointIndex);
                        }
                    }
                    AddCollectionChangedHandler();
                    // After a Control release the flag is reset, so midpoint handles can show
                    // again.
                    MaxPointsReached = false;
                    LineChanged = true;
                }
                // Every release, not only a deletion, redraws all layers. This also replaces the
                // temporary handle made by a midpoint drag with a regular one.
                DragPointStarted = false;

                // Update the countline
                MidPoints.Clear();
                NormalData.Clear();
                JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                    ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
                DrawLine();
                DrawPoints();
                DrawMidpoints();

                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
                // The event fires when the pointer moved since the press, or when an insert or
                // delete set LineChanged. LineChanged is then cleared so the next release starts
                // fresh.
                if (e.GetPosition(PointsCanvas) != MouseDownLinePoint || LineChanged)
                {
                    LineChanged = false;
                    if (CountlineChangedEvent != null)
                    {
                        CountlineChangedEvent(RawPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Draw the Countline path
        /// </summary>
        private void DrawLine()
        {
            // Nothing can be drawn until the template supplies the canvas.
            if (CountlineCanvas == null)
            {
                return;
            }
            // The canvas is cleared so the normal lines and arrows from the previous draw are not
            // kept.
            CountlineCanvas.Children.Clear();

            // Draw the line
            PointCollection Points = new PointCollection();
            foreach (Point point in RawPoints)
            {
                Points.Add(point);
            }
            // With fewer than two points, the path figure is left untouched, so its previous
            // geometry stays, and no normals or arrows are drawn.
            if (RawPoints.Count >= 2)
            {
                CountLineStart.StartPoint = RawPoints[0];

                // The polyline gets every point, including the first, which is also the figure's
                // start point.
                CountLinePoly.Points = Points;

                foreach (NormalData data in NormalData)
                {
                    Polygon countlineArrow = new Polygon();

                    // Each NormalData entry produces one normal line and one arrow polygon.
                    Line normalLine = data.normalLine;
                    PointCollection arrowPoints = new PointCollection();

                    foreach (Point arrowPoint in data.arrowPoints)
                    {
                        arrowPoints.Add(arrowPoint);
                    }

                    CountlineCanvas.Children.Add(normalLine);

                    CountlineCanvas.Children.Add(countlineArrow);

                    // Thickness and colour are applied after the shapes are added. Both shapes
                    // take CountLinePath.Stroke at draw time, so a changed path stroke shows on
                    // the next redraw.
                    normalLine.StrokeThickness = 3.5;
                    normalLine.Stroke = CountLinePath.Stroke;

                    countlineArrow.Points = arrowPoints;
                    countlineArrow.Fill = CountLinePath.Stroke;
                }
            }
        }

        /// <summary>
        /// Draw the Countline points
        /// </summary>
        private void DrawPoints()
        {
            if (PointsCanvas == null)
            {
                return;
            }
            PointsCanvas.Children.Clear();

            // One 14-unit handle is drawn per raw point. Its DataContext keeps the point's value,
            // so the press handler can find which raw point was hit.
            foreach (Point point in RawPoints)
            {
                Ellipse circ;
                circ = new Ellipse();
                circ.Fill = CountlinePointColour;
                circ.Stroke = CountlineColour;
                circ.StrokeThickness = 2;
                circ.Height = 14;
                circ.Width = 14;
                circ.Tag = "Point";
                circ.RenderTransformOrigin = new Point(0.5, 0.5);

                circ.DataContext = point;

                TranslateTransform trans;
                trans = new TranslateTransform();

                // The handle is placed by a translation equal to the point's coordinates, which
                // the drag handlers read back as the start position.
                trans.X = point.X;
                trans.Y = point.Y;

                circ.RenderTransform = trans;

                PointsCanvas.Children.Add(circ);
            }
        }

        /// <summary>
        /// Draw the Countline midpoints
        /// </summary>
        private void DrawMidpoints()
        {
            if (MidpointsCanvas == null)
            {
                return;
            }
            MidpointsCanvas.Children.Clear();

            // At the point limit no midpoint handles are drawn, so no insert can start from one.
            if (MaxPointsReached == false)
            {
                foreach (Point MidPoint in MidPoints)
                {
                    Ellipse circ;
                    circ = new Ellipse();
                    // Fill and stroke both use the midpoint brush, so midpoint handles have no
                    // outline of a different colour.
                    circ.Fill = CountlineMidpointColour;
                    circ.Stroke = CountlineMidpointColour;
                    circ.StrokeThickness = 1.5;
                    circ.Height = 10;
                    circ.Width = 10;
                    circ.RenderTransformOrigin = new Point(0.5, 0.5);
                    circ.Tag = "MidPoint";

                    // The DataContext holds the midpoint value that MidpointsCanvas_MouseDown
                    // matches against MidPoints.
                    circ.DataContext = MidPoint;

                    TranslateTransform trans;
                    trans = new TranslateTransform();

                    trans.X = MidPoint.X;
                    trans.Y = MidPoint.Y;

                    circ.RenderTransform = trans;

                    MidpointsCanvas.Children.Add(circ);
                }
            }

        }

        /// <summary>
        /// Add collection changed handler
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            // Pairs with RemoveCollectionChangedHandler around each write the control makes, so
            // changes made from outside still trigger a rebuild.
            if (RawPoints is INotifyCollectionChanged)
            {
                (RawPoints as INotifyCollectionChanged).CollectionChanged += CountlineControl_CollectionChanged;
            }
        }

        /// <summary>
        /// Remove the collection changed handler
        /// </summary>
        private void RemoveCollectionChangedHandler()
        {
            if (RawPoints is INotifyCollectionChanged)
            {
                (RawPoints as INotifyCollectionChanged).CollectionChanged -= CountlineControl_CollectionChanged;
            }
            // Once the list is frozen, any later edit by the control goes through
            // CloneCurrentValue, which returns an editable copy.
            if (RawPoints is System.Windows.Freezable && (RawPoints as System.Windows.Freezable).CanFreeze)
            {
                (RawPoints as System.Windows.Freezable).Freeze();
            }
        }

        /// <summary>
        /// Runs on every timer tick after the pointer has left the line area.
        /// </summary>
        void m_ccMidpointTimer_Tick(object sender, EventArgs e)
        {
            RemoveMidPoints();
        }

        /// <summary>
        /// Recomputes the derived data and redraws the line and the midpoint handles, leaving the
        /// point handles alone. Line_MouseEnter calls it.
        /// </summary>
        private void DrawMidPoints()
        {
            MidPoints.Clear();
            NormalData.Clear();
            JaldeRix.Countline.CalculateNormalsArrowsAndMidPoints(RawPoints,
                ref NormalData, ref MidPoints, MaxPointsReached, DrawArrows, DrawLineDirectionIndicator);
            DrawLine();
            DrawMidpoints();
        }

        /// <summary>
        /// Remove the Countline midpoints
        /// </summary>
        private void RemoveMidPoints()
        {
            // The collection is emptied before the null check, so it is cleared even when no
            // template has been applied.
            MidPoints.Clear();

            if (MidpointsCanvas == null)
            {
                return;
            }
            MidpointsCanvas.Children.Clear();

            // The line is redrawn from NormalData, which this method leaves as it is.
            DrawLine();
        }

        /// <summary>
        /// Entering the canvas or the grid rebuilds the midpoint handles and cancels any pending
        /// removal.
        /// </summary>
        void Line_MouseEnter(object sender, MouseEventArgs e)
        {
            DrawMidPoints();
            midpointTimer.Stop();
        }

        void Line_MouseLeave(object sender, MouseEventArgs e)
        {
            // Calling Stop and then Start restarts the interval, so removal comes a full second
            // after the latest leave.
            midpointTimer.Stop();
            midpointTimer.Start();
        }


    }
}
