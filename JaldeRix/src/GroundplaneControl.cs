/*
 * Draws a zoomable measurement grid as a WPF panel. DrawGrid fills an inner canvas with gridlines,
 * two axes and unit labels, sized by the chosen unit. The mouse wheel steps GroundplaneZoom, and
 * its change callback makes Zoom scale the render transform. A copy of the control's
 * RenderTransform is taken in the constructor and again on Loaded. Zoom builds on that copy rather
 * than on its own earlier output, so zoom steps do not compound. Layout reports 100 pixels per
 * grid cell, and DrawGrid runs on Loaded and whenever the unit of measure changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Shapes;

namespace JaldeRix
{
    public class GroundplaneControl : CanvasControl
    {
        private Transform OriginalTransform = null; // Used for Zooming out.
        /// <summary>
        /// GroundplaneControl_Loaded compares RenderTransform against this to tell whether the
        /// current transform came from Zoom or from somewhere else.
        /// </summary>
        private Transform ZoomTransform = null; // The transform Zoom() last assigned to RenderTransform.
        private bool OriginIsCentered { get => (bool)GetValue(OriginIsCenteredProperty); set => SetValue(OriginIsCenteredProperty, value); }
        private Point StartDragPoint { get; set; }
        private bool DragStarted { get; set; } // Was 'MouseDown' pressed before 'MouseMove'?

        /// <summary>
        /// Maps the unit enum to an abbreviation and a pixels-per-unit figure: a metre is 100
        /// pixels and a yard 91.44, matching 0.9144 metres per yard. Any other value gives null,
        /// and a new object is built on every read.
        /// </summary>
        private SelectedUnitOfMeasurement SelectedUnitOfMeasure // Supports current SelectedUnitOfMeasure type for calculations
        {
            get
            {
                switch(GroundplaneUnitOfMeasure)
                {
                    case UnitOfMeasurement.METRE:
                        return new SelectedUnitOfMeasurement() { Abv = "m", PixelConv = 100 };
                    case UnitOfMeasurement.YARD:
                        return new SelectedUnitOfMeasurement() { Abv = "yd", PixelConv = 91.44 };
                    default: return null;
                }
            }
        }

        #region Zoom Dependency Property

        /// <summary>
        /// Only the mouse-wheel handler clamps the value; a value set directly reaches Zoom
        /// unchanged as long as it is above 0.
        /// </summary>
        public double GroundplaneZoom //The level of zoom is bound between 0.2 and 2.
        {
            get { return (double)GetValue(GroundplaneZoomProperty); }
            set { SetValue(GroundplaneZoomProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneZoomProperty =
          DependencyProperty.Register("GroundplaneZoom",
                                      typeof(double), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, GroundplaneZoomChanged));

        /// <summary>
        /// The check skips the default of 0.0. The constructor's assignment of 1 does reach Zoom,
        /// but OriginalTransform is still null at that point, so nothing is applied until a later
        /// zoom step.
        /// </summary>
        private static void GroundplaneZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if((double)e.NewValue > 0)
            (d as GroundplaneControl).Zoom();
        }

        #endregion
        #region Groundplane Gridlines and Grid Colours Dependency Property
    
        /* 
         * These dependency properties are found under the #region because of the fact that 
         * there are so many of them.
         */

        public Brush GroundplaneGridlinesColour
        {
            get { return (Brush)GetValue(GroundplaneGridlinesColourProperty); }
            set { SetValue(GroundplaneGridlinesColourProperty, value); }
        }
        /// <summary>
        /// These brushes are read only inside DrawGrid, so a new colour shows once the grid is
        /// redrawn on Loaded or on a unit change. AffectsArrange only requests an arrange pass, not
        /// a redraw.
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridlinesColourProperty =
          DependencyProperty.Register("GroundplaneGridlinesColour",
                                      typeof(Brush), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsArrange));

        public Brush GroundplaneAxisColour
        {
            get { return (Brush)GetValue(GroundplaneAxisColourProperty); }
            set { SetValue(GroundplaneAxisColourProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneAxisColourProperty =
          DependencyProperty.Register("GroundplaneAxisColour",
                                      typeof(Brush), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, FrameworkPropertyMetadataOptions.AffectsArrange));

        public Brush GroundplaneColour
        {
            get { return (Brush)GetValue(GroundplaneColourProperty); }
            set { SetValue(GroundplaneColourProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneColourProperty =
          DependencyProperty.Register("GroundplaneColour",
                                      typeof(Brush), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Green, FrameworkPropertyMetadataOptions.AffectsArrange));

        public Brush GroundplaneTextColour
        {
            get { return (Brush)GetValue(GroundplaneTextColourProperty); }
            set { SetValue(GroundplaneTextColourProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneTextColourProperty =
          DependencyProperty.Register("GroundplaneTextColour",
                                      typeof(Brush), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, FrameworkPropertyMetadataOptions.AffectsArrange));


        /// <summary>
        /// Grid size in whole units. Measure and arrange turn it into 100 pixels per unit, while
        /// DrawGrid uses the unit's own conversion. For yards the drawn canvas is therefore 91.44
        /// pixels per unit inside a 100-per-unit layout.
        /// </summary>
        public int GroundplaneGridHeight
        {
            get { return (int)GetValue(GroundplaneGridHeightProperty); }
            set { SetValue(GroundplaneGridHeightProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneGridHeightProperty =
          DependencyProperty.Register("GroundplaneGridHeight",
                                      typeof(int), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public int GroundplaneGridWidth
        {
            get { return (int)GetValue(GroundplaneGridWidthProperty); }
            set { SetValue(GroundplaneGridWidthProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneGridWidthProperty =
          DependencyProperty.Register("GroundplaneGridWidth",
                                      typeof(int), typeof(GroundplaneControl),
                                      new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));

        #endregion

        #region Unit Of Measure Dependency Property

        /// <summary>
        /// Rebuilds the whole grid on a unit change. The default METRE raises no change, so the
        /// first draw comes from the Loaded handler.
        /// </summary>
        private static void GroundplaneUnitOfMeasureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GroundplaneControl).DrawGrid();
        }
        public UnitOfMeasurement GroundplaneUnitOfMeasure
        {
            get { return (UnitOfMeasurement)GetValue(GroundplaneUnitOfMeasureProperty); }
            set { SetValue(GroundplaneUnitOfMeasureProperty, value); }
        }
        public static readonly DependencyProperty GroundplaneUnitOfMeasureProperty =
          DependencyProperty.Register("GroundplaneUnitOfMeasure",
                                      typeof(UnitOfMeasurement), typeof(GroundplaneControl),
                                      new PropertyMetadata(UnitOfMeasurement.METRE, GroundplaneUnitOfMeasureChanged));
        #endregion

        #region Constructors
        static GroundplaneControl()
        {
            // Points the default style key at this type so WPF looks up a theme style for
            // GroundplaneControl itself rather than for its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroundplaneControl), new FrameworkPropertyMetadata(typeof(GroundplaneControl)));
        }
        #endregion 

        /// <summary>
        /// Holds every element DrawGrid creates; it is cleared and refilled on each redraw.
        /// </summary>
        private Canvas drawingCanvas = new Canvas();// see DrawGrid() for main Geometries
        public GroundplaneControl()
        {
            // This runs before the baseline snapshot below exists, so the Zoom call it triggers
            // does nothing.
            GroundplaneZoom = 1;
            this.MouseWheel += Groundplane_MouseWheel;
            // Makes the zoom scale act around the control's centre instead of its top-left corner.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            // Index 0 keeps the grid canvas behind children added later, since a panel draws its
            // children in index order.
            this.Children.Insert(0, drawingCanvas);
            base.OriginIsCentered = true;

            // WPF docs say it's best practice to use Loaded to update the grid, but DrawGrid(); itself doesn't display grid when called immediatly after container starts.
            Loaded += GroundplaneControl_Loaded;

            // Wrapping RenderTransform in a group and reading its Value gives a Matrix, which is a
            // value type. The new MatrixTransform therefore keeps the baseline even if
            // RenderTransform is later replaced.
            if(OriginalTransform == null)
            {
                TransformGroup tg = new TransformGroup();
                MatrixTransform mt = new MatrixTransform();
                tg.Children.Add(RenderTransform);
                mt.Matrix = tg.Value;
                OriginalTransform = mt;
            }

        }

        /// <summary>
        /// The snapshot is retaken on Loaded unless RenderTransform is still the one Zoom() set.
        /// Otherwise whatever RenderTransform holds at that moment becomes the baseline that Zoom() scales.
        /// </summary>
        private void GroundplaneControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the existing baseline while RenderTransform is still Zoom's own group, so the
            // zoom scale is not folded into the baseline and applied twice. Zoom is not rerun
            // here, so the scale takes effect on the next GroundplaneZoom change.
            if (ZoomTransform == null || RenderTransform != ZoomTransform)
            {
                TransformGroup tg = new TransformGroup();
                MatrixTransform mt = new MatrixTransform();
                tg.Children.Add(RenderTransform);
                mt.Matrix = tg.Value;
                OriginalTransform = mt;
            }
            DrawGrid();
        }

        /// <summary>
        /// Returning null when ClipToBounds is false means no layout clip at all. Content the
        /// render transform scales or moves outside the layout slot then stays visible.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!ClipToBounds)
                return null;

            return base.GetLayoutClip(layoutSlotSize); // This method overridden to set default clipping bounds
        }

        /// <summary>
        /// Steps by 0.2 in the direction of the wheel, using only the sign of Delta, and clamps to
        /// 0.2–2. At 1.8, scrolling up gives 2.0, which fails the "&lt; 2" test and is set to
        /// exactly 2. At 0.4, scrolling down gives 0.2, which fails "&gt; 0.2" and is set to 0.2.
        /// </summary>
        private void Groundplane_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double value = GroundplaneZoom;
            value += 0.2 * Math.Sign(e.Delta);
            if (value > 0.2)
            {
                if(value < 2)
                {
                    GroundplaneZoom += 0.2 * Math.Sign(e.Delta);
                }
                else
                {
                    GroundplaneZoom = 2;
                }
            }
            else { GroundplaneZoom = 0.2; }
        }

        /// <summary>
        /// Builds a group whose children apply in order: the zoom scale, then the baseline's linear
        /// part with its offset zeroed, then the baseline offset as a separate translation. With a
        /// baseline shift of (30, 0) and zoom 1.4, points are scaled by 1.4 and then shifted by the
        /// unscaled (30, 0).
        /// </summary>
        private void Zoom()
        {
            if(OriginalTransform!=null)
            {
                TransformGroup tg = new TransformGroup();
                Matrix m = OriginalTransform.Value; // get original Transformation matrix
                                                    // Remove the offset in the matrix and add it back in as a seperate transform
                TranslateTransform ofs = new TranslateTransform(m.OffsetX, m.OffsetY);
                m.OffsetX = 0;
                m.OffsetY = 0;
                MatrixTransform mt = new MatrixTransform(m);

                ScaleTransform z = new ScaleTransform(GroundplaneZoom, GroundplaneZoom);
                tg.Children.Add(z);
                tg.Children.Add(mt);
                tg.Children.Add(ofs);
                RenderTransform = tg;
                ZoomTransform = tg;
            }
        }

        /// <summary>
        /// Sets Width and Height to 100 pixels per grid cell on every arrange pass, so 10 by 6
        /// cells gives 1000 by 600. The base class's arranged size is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size size = base.ArrangeOverride(arrangeSize);
            this.Height = GroundplaneGridHeight*100; // original element height
            this.Width = GroundplaneGridWidth*100; // original element width
            return size;
        }
        /// <summary>
        /// Each child is measured with unbounded space to get its natural size. The constraint is
        /// ignored and the reported size is always the cell counts times 100.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size infinitesize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    // Measure the Element to its desired size.
                    element.Measure(infinitesize);
                }
            }

            return new Size((GroundplaneGridWidth*100), (GroundplaneGridHeight*100));
        }

        /// <summary>
        /// Both ends are shifted by TranslateRenderPoint. The figure is neither filled nor closed,
        /// so only the stroke shows. Freezing, when allowed, makes the geometry read-only.
        /// </summary>
        private Geometry CreateLineGeometry(Point start, Point end, bool freeze = true)
        {
            var streamGeometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = streamGeometry.Open())
            {
                geometryContext.BeginFigure(TranslateRenderPoint(start), false, false);
                geometryContext.LineTo(TranslateRenderPoint(end), true, true);
            }

            if (freeze && streamGeometry.CanFreeze)
            {
                streamGeometry.Freeze();
            }

            return streamGeometry;
        }

        private void DrawGrid()
        {
            GeometryGroup gridlines = new GeometryGroup();
            GeometryGroup axis = new GeometryGroup();
            // When the origin is centred this is half the grid in 100-per-unit pixels, using
            // integer division: 5 by 3 cells gives (250, 150). Otherwise it is (0, 0).
            m_middle = new Point((OriginIsCentered)?((GroundplaneGridWidth * 100)/2):0, (OriginIsCentered) ? ((GroundplaneGridHeight * 100) / 2) : 0);
                // Store centre of grid for use in mouse functions

            drawingCanvas.Children.Clear();

            // For metres, a 4 by 3 grid gives width 400 and height 300, so w is 200 and h is 150;
            // coordinates run from -w to w and from -h to h.
            double width = GroundplaneGridWidth * SelectedUnitOfMeasure.PixelConv;
            double height = GroundplaneGridHeight * SelectedUnitOfMeasure.PixelConv;
            double w = width / 2.0; // Divide required values by two for swift calculation
            double h = height / 2.0; // Divide required values by two for swift calculation
            drawingCanvas.Width = width;
            drawingCanvas.Height = height;

            //Add Vertical Lines
            for (double i = -w; i <= w; i += SelectedUnitOfMeasure.PixelConv)
            {
                // Adds vertical lines one unit apart starting at -w. For metres with w = 200, they
                // fall at x = -200, -100, 0, 100 and 200, each spanning the full height.
                gridlines.Children.Add(CreateLineGeometry(new Point(i, h), new Point(i, -h), true));
            }

            // Add Horizontal Lines
            for (double j = -h; j <= h; j += SelectedUnitOfMeasure.PixelConv)
            {
                // Works the same way from -h. With h = 150 the lines fall at -150, -50, 50 and
                // 150, so an odd cell count puts no gridline on the horizontal axis.
                gridlines.Children.Add(CreateLineGeometry(new Point(w, j), new Point(-w, j), true));
            }

            // The axes cross at the centred coordinate (0, 0) and are drawn thicker, in their own
            // colour, on top of the gridlines.
            var horizontalAxis = new LineGeometry();
            horizontalAxis.StartPoint = TranslateRenderPoint(new Point(-w, 0));
            horizontalAxis.EndPoint = TranslateRenderPoint(new Point(w, 0));

            var verticalAxis = new LineGeometry();
            verticalAxis.StartPoint = TranslateRenderPoint(new Point(0, h));
            verticalAxis.EndPoint = TranslateRenderPoint(new Point(0, -h));

            axis.Children.Add(horizontalAxis);
            axis.Children.Add(verticalAxis);

            Path gridlinesPath = new Path();
            gridlinesPath.Data = gridlines;
            gridlinesPath.Fill = GroundplaneGridlinesColour;
            gridlinesPath.Stroke = GroundplaneGridlinesColour;

            Path axisPath = new Path();
            axisPath.Data = axis;
            axisPath.Fill = GroundplaneAxisColour;
            axisPath.Stroke = GroundplaneAxisColour;
            axisPath.StrokeThickness = 2;


            drawingCanvas.Children.Add(gridlinesPath);
            drawingCanvas.Children.Add(axisPath);

            TranslateTransform origintranslation = new TranslateTransform();
            // Subtracts the same offset TranslateRenderPoint adds. A point built from centred
            // coordinates therefore appears at those coordinates relative to the canvas's layout
            // position; for example, stored (0, 0) with offset (200, 150) shows at (-200, -150).
            origintranslation.X = -(m_middle.X * (SelectedUnitOfMeasure.PixelConv / 100));
            origintranslation.Y = -(m_middle.Y * (SelectedUnitOfMeasure.PixelConv / 100));
            drawingCanvas.RenderTransform = origintranslation;
            // Drawing canvas rendering translation moved to bottom-left corner to assist in drawing

            drawingCanvas.Background = GroundplaneColour;

            // One FontFamily instance is shared by every label in this pass.
            FontFamily f = new FontFamily("Arial");

            // Places one label per whole unit from -(width/2) to width/2 using integer division,
            // so a width of 5 gives -2 through 2, including 0.
            for (int i = -(GroundplaneGridWidth / 2); i <= (GroundplaneGridWidth / 2); i++)
            {
                TextBlock labelw = new TextBlock();
                labelw.FontSize = 20;
                labelw.FontFamily = f;
                labelw.Text = i.ToString() + SelectedUnitOfMeasure.Abv;
                labelw.Foreground = GroundplaneTextColour;
                // Measuring now fills in DesiredSize, which the offsets below need before any
                // layout pass has run.
                labelw.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // Labels ignore the mouse, so clicks reach what lies beneath them.
                labelw.IsHitTestVisible = false;

                // Starting at y = 5 and then subtracting the label height and another 5 puts the
                // label's bottom edge on the horizontal axis, 4 pixels right of its gridline.
                Point tp = TranslateRenderPoint(new Point(i * SelectedUnitOfMeasure.PixelConv, 5));
                TranslateTransform tt = new TranslateTransform();
                tt.X = tp.X + 4;
                tt.Y = tp.Y - labelw.DesiredSize.Height - 5;
                labelw.RenderTransform = tt;

                drawingCanvas.Children.Add(labelw);


                // We use labels here instead of static controls due to being able to zoom and pan the grid with all objects included

            }
            

            // Each label sits at y = -(i × PixelConv), so positive values appear above the
            // horizontal axis, since WPF's y grows downward.
            for (int i = -(GroundplaneGridHeight / 2); i <= (GroundplaneGridHeight / 2); i++)
            {
                // Zero is already labelled at the origin by the horizontal-axis loop.
                if (i == 0) continue; // Exclude 0 to prevent double labelling

                TextBlock labelh = new TextBlock();
                labelh.FontSize = 20;
                labelh.FontFamily = f;
                labelh.Text = i.ToString() + SelectedUnitOfMeasure.Abv;
                labelh.Foreground = GroundplaneTextColour;
                labelh.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                labelh.IsHitTestVisible = false;

                Point tp = TranslateRenderPoint(new Point(5, -(i * SelectedUnitOfMeasure.PixelConv)));
                TranslateTransform tt = new TranslateTransform();
                tt.X = tp.X;
                // Puts the label's bottom edge on its gridline, 5 pixels right of the vertical
                // axis.
                tt.Y = tp.Y - labelh.DesiredSize.Height;
                labelh.RenderTransform = tt;

                drawingCanvas.Children.Add(labelh);
            }

            // The groups are frozen only after all their children are added, making them read-only
            // from here on.
            axis.Freeze();
            gridlines.Freeze();
        }
            
        /// <summary>
        /// Maps a centred grid coordinate to canvas coordinates by adding m_middle scaled by
        /// PixelConv/100. For metres with m_middle (200, 150), the point (-200, 150) becomes (0,
        /// 300); for yards the offset shrinks by 0.9144.
        /// </summary>
        protected Point TranslateRenderPoint(Point p)
        {
            return new Point(p.X + (m_middle.X * (SelectedUnitOfMeasure.PixelConv/100)), p.Y + (m_middle.Y * (SelectedUnitOfMeasure.PixelConv / 100)));
        }
    }
}
