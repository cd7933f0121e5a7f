using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace JaldeRix
{
    /// <summary>
    /// Immutable bundle of map input. HeightWidth holds height first and width second. Bitmap is
    /// read as 4 bytes per map cell, so it must hold at least Height * Width * 4 bytes.
    /// </summary>
    public class PathMapDataWrapper
    {
        public PathMapDataWrapper(Point origin, byte[] bitmap, Tuple<short, short> heightWidth, List<List<Point>> boundaries)
        {
            this.Origin = origin;
            this.Bitmap = bitmap;
            this.HeightWidth = heightWidth;
            this.Boundaries = boundaries;
        }

        public Point Origin { get; private set; }

        public byte[] Bitmap { get; private set; }

        public Tuple<short, short> HeightWidth { get; private set; }

        public List<List<Point>> Boundaries { get; private set; }

        public short Height { get { return this.HeightWidth.Item1; } }

        public short Width { get { return this.HeightWidth.Item2; } }
    }

    /// <summary>
    /// Draws a map bitmap and its boundary outlines at a fixed 10 pixels per map unit, with a
    /// spinner shown while no map is present.
    /// </summary>
    public class PathmapControl : Control
    {
        public static readonly DependencyProperty PathmapDataProperty = DependencyProperty.Register(
            "PathmapData",
            typeof(PathMapDataWrapper),
            typeof(PathmapControl),
            new PropertyMetadata(PathmapDataChanged));

        /// <summary>
        /// Identified the DisableSpinner property.  Sets whether the spinning 'processing' control is visible when a map is found.  Default is false.
        /// </summary>
        public static readonly DependencyProperty DisableSpinnerProperty = DependencyProperty.Register(
            "DisableSpinner",
            typeof(bool),
            typeof(PathmapControl),
            new PropertyMetadata(false, DisableSpinnerChanged));

        static PathmapControl()
        {
            // Set the style key to use our resource in the generic.xaml resource dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathmapControl), new FrameworkPropertyMetadata(typeof(PathmapControl)));
        }

        public PathmapControl()
        {
            // Load our control's template.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }

        public PathMapDataWrapper PathmapData
        {
            get
            {
                return (PathMapDataWrapper)this.GetValue(PathmapDataProperty);
            }
            set
            {
                this.SetValue(PathmapDataProperty, value);
            }
        }

        public bool DisableSpinner
        {
            get
            {
                return (bool)this.GetValue(DisableSpinnerProperty);
            }
            set
            {
                this.SetValue(DisableSpinnerProperty, value);
            }
        }

        /// <summary>
        /// Template part for the defined control name.
        /// </summary>
        private const string PathmapImageControlName = "PathmapImage";

        /// <summary>
        /// Template part for the defined control name.
        /// </summary>
        private const string PathmapPathControlName = "PathmapPath";

        /// <summary>
        /// Template part for the defined control name.
        /// </summary>
        private const string PathmapSpinnerControlName = "PathmapSpinner";

        /// <summary>
        /// Template part that stores the image representation of the pathmap.
        /// </summary>
        private Image PathmapImage { get; set; }

        /// <summary>
        /// Template part that stores the path seperating rooms and obsticals within the pathmap.
        /// </summary>
        private Path PathmapPath { get; set; }

        /// <summary>
        /// Template part that stores the processing/spinning status control.
        /// </summary>
        private ContentControl PathmapSpinner { get; set; }

        /// <summary>
        /// The bitmap data for the map.
        /// </summary>
        private WriteableBitmap PathmapImageBitmap { get; set; }

        /// <summary>
        /// The svg-like path data for the boundaries of the map.
        /// </summary>
        private PathGeometry PathmapPathGeometry { get; set; }

        /// <summary>
        /// Location to draw the map on top of the doc.
        /// </summary>
        private Point Origin { get; set; }

        /// <summary>
        /// Call to set iref's within the control so that binding of the control will work.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PathmapImage = (Image)Template.FindName(PathmapImageControlName, this);
            PathmapPath = (Path)Template.FindName(PathmapPathControlName, this);
            PathmapSpinner = (ContentControl)Template.FindName(PathmapSpinnerControlName, this);

            // Set the visibility of spinner in relevance to the DisableSpinner property 
            DisableSpinnerChanged(this, new DependencyPropertyChangedEventArgs());

            // A map set before the template was applied is drawn now.
            if (PathmapData != null)
            {
                CreatePathmap();
            }
        }

        /// <summary>
        /// Resets the path map to nothing.
        /// </summary>
        public void Reset()
        {
            // Throws if called before the template is applied, because the parts are still null.
            PathmapImage.Source = null;
            PathmapPath.Data = null;
            if (!this.DisableSpinner)
            {
                PathmapSpinner.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Callback for when our pathmap data is changed in code.
        /// </summary>
        private static void PathmapDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PathmapControl).CreatePathmap();
        }

        private static void DisableSpinnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl pathmapSpinner = (d as PathmapControl).PathmapSpinner;
            if (pathmapSpinner == null)
            { return; }
            // The spinner is hidden when it is disabled or when there is no image part to wait
            // for.
            if ((d as PathmapControl).DisableSpinner || (d as PathmapControl).PathmapImage == null)
            {
                (d as PathmapControl).PathmapSpinner.Visibility = Visibility.Collapsed;
            }
            else
            {
                (d as PathmapControl).PathmapSpinner.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Generates a svg-like path that encompasses a geometric shape of the passed in pathmap.
        /// </summary>
        /// <param name="boundaries">List of pathmap boundary data as provided by a genbnd approach.</param>
        /// <param name="origin">Location to draw the map on top of the document.</param>
        /// <param name="scale">Number of pixels to equal on unit of the map.</param>
        /// <returns>A geometric representation of the map used within the svg-like representation.</returns>
        private static PathGeometry CreatePath(List<List<Point>> boundaries, Point origin, int scale)
        {
            PathGeometry outPathGeometry = new PathGeometry();
            outPathGeometry.FillRule = FillRule.Nonzero;

            if (boundaries != null)
            {
                foreach (List<Point> givenBoundary in boundaries)
                {
                    // Prepends the second-to-last point to a copy, so the first triple wraps
                    // around the closing vertex and the caller's list stays as it is. This
                    // assumes the boundary repeats its first point at the end. A boundary with
                    // fewer than 2 points throws here.
                    List<Point> boundary = new List<Point>(givenBoundary);
                    boundary.Insert(0, boundary[boundary.Count - 2]);

                    PathFigure pFigure = new PathFigure();

                    PolyLineSegment pLineSegment = new PolyLineSegment();

                    // create smooth boundary
                    for (int k = 0; k < boundary.Count - 2; ++k)
                    {
                        # region scale
                        // screen = (origin.X + x * scale, origin.Y - y * scale). For example, with
                        // origin (0, 200), the point (3, 5) at scale 10 maps to (30, 150).
                        var top_left_sc = new Point(origin.X + boundary[k].X * scale, -(-origin.Y + boundary[k].Y * scale));

                        var top_right_sc = new Point(origin.X + boundary[k + 1].X * scale, -(-origin.Y + boundary[k + 1].Y * scale));

                        var bottom_right_sc = new Point(origin.X + boundary[k + 2].X * scale, -(-origin.Y + boundary[k + 2].Y * scale));
                        #endregion

                        // Point for Line
                        for (int i = 0; i <= 4; ++i)
                        {
                            double x = BSpline_Quad_Cal_num(top_left_sc.X, top_right_sc.X, bottom_right_sc.X, i / 4.0);
                            double y = BSpline_Quad_Cal_num(top_left_sc.Y, top_right_sc.Y, bottom_right_sc.Y, i / 4.0);

                            pLineSegment.Points.Add(new Point(x, y));
                        }
                    }

                    // Throws if the boundary gave no segments, which happens with fewer than 2
                    // original points.
                    pFigure.StartPoint = pLineSegment.Points[0]; // the first point as the starting point.
                    pLineSegment.Points.Add(pFigure.StartPoint); // endping reaches out the starting point to finish the enclosed-line.


                    pFigure.Segments.Add(pLineSegment);

                    outPathGeometry.Figures.Add(pFigure);
                }
            }

            return outPathGeometry;
        }

        /// <summary>
        /// Helper function that creates a b-spline.
        /// </summary>
        private static double BSpline_Quad_Cal_num(double p0, double p1, double p2, double t)
        {
            // Quadratic B-spline basis: 0.5(1-t)^2, 0.5 + t - t^2, 0.5t^2. At t = 0 this is the
            // midpoint of p0 and p1; at t = 1 it is the midpoint of p1 and p2. So consecutive
            // triples join without gaps.
            return 0.5 * ((t * t - 2 * t + 1) * p0 - (2 * t * t - 2 * t - 1) * p1 + t * t * p2);
        }

        /// <summary>
        /// Creates the pathmap as requested by the user on the control within the xaml.
        /// </summary>
        private void CreatePathmap()
        {
            // Before the template is applied there are no parts to draw on; OnApplyTemplate
            // draws the map then.
            if (PathmapImage == null)
            {
                return;
            }

            if (PathmapData == null)
            {
                Reset();
                return;
            }


            // Outline and bitmap must use the same scale, or they will not line up.
            int trueScale = 10;
            // Map Y is flipped to screen Y. The path origin is shifted down by the scaled height
            // so the outline's flipped Y lines up with the bitmap's bottom-up rows.
            this.Origin = new Point(PathmapData.Origin.X, -PathmapData.Origin.Y);
            PathmapPathGeometry = CreatePath(PathmapData.Boundaries, new Point(this.Origin.X, this.Origin.Y + trueScale * PathmapData.Height), trueScale);
            CreateBMP(PathmapData, trueScale);

            PathmapImage.Source = PathmapImageBitmap;
            Canvas.SetLeft(PathmapImage, Origin.X);
            Canvas.SetTop(PathmapImage, Origin.Y);

            PathmapPath.Data = PathmapPathGeometry;

            PathmapSpinner.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates a bitmap image of the provided map with the desired scale.
        /// </summary>
        /// <param name="map">Map data consisting of a byte[] bitmap representation.</param>
        /// <param name="scale">Number of pixels to equal on unit of the map.</param>
        private void CreateBMP(PathMapDataWrapper map, int scale)
        {
            if (scale <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // The bitmap is reused when the scaled size is unchanged, and rebuilt otherwise.
            if (PathmapImageBitmap == null || PathmapImageBitmap.Width != map.Width * scale || PathmapImageBitmap.Height != map.Height * scale)
            {
                PathmapImageBitmap = new WriteableBitmap(map.Width * scale, map.Height * scale, 96, 96, PixelFormats.Pbgra32, null);
            }

            // Pbgra32 uses 4 bytes per pixel. For example, width 50 at scale 10 gives a stride of
            // 2000 bytes.
            int stride = ((map.Width * scale * 32) + 7) / 8;
            byte[] byteData = new byte[stride * map.Height * scale];

            for (int j = 0; j < map.Height; j++)
            {
                for (int i = 0; i < map.Width; i++)
                {
                    // Source cells are 4 bytes each, in row-major order.
                    int sourceIndex = (j * map.Width + i) * 4;
                    for (int r = 0; r < scale; ++r)
                        for (int c = 0; c < scale; ++c)
                        {
                            // calculate ((i * scale + c), (origin.Y + j * scale + r), (origin.Z + k * scale + s))
                            // access to demension width * scale, height * scale, depth * scale
                            int idx = ((map.Height - j - 1) * scale + r) * map.Width * scale + i * scale + c;
                            idx *= 4;

                            // The byte order of each source cell is reversed into the B, G, R, A
                            // pixel layout. Pbgra32 expects the colour already multiplied by
                            // alpha, and no such conversion is done here.
                            byteData[idx + 3] = map.Bitmap[sourceIndex];
                            byteData[idx + 2] = map.Bitmap[sourceIndex + 1];
                            byteData[idx + 1] = map.Bitmap[sourceIndex + 2];
                            byteData[idx] = map.Bitmap[sourceIndex + 3];
                        }
                }
            }
            PathmapImageBitmap.WritePixels(new Int32Rect(0, 0, map.Width * scale, map.Height * scale), byteData, stride, 0);
        }

        #region Not Used

        private static PathGeometry CreatePath(List<List<Point>> boundaries, Point origin, double ImageScale)
        {
            PathGeometry outPathGeometry = new PathGeometry();
            outPathGeometry.FillRule = FillRule.Nonzero;

            if (boundaries != null)
            {
                foreach (List<Point> boundary in boundaries)
                {
                    boundary.Insert(0, boundary[boundary.Count - 2]);

                    PathFigure pFigure = new PathFigure();

                    PolyLineSegment pLineSegment = new PolyLineSegment();

                    // create smooth boundary
                    for (int k = 0; k < boundary.Count - 2; ++k)
                    {
                        # region scale
                        var top_left_sc = new Point(origin.X + boundary[k].X * ImageScale, -(-origin.Y + boundary[k].Y * ImageScale));

                        var top_right_sc = new Point(origin.X + boundary[k + 1].X * ImageScale, -(-origin.Y + boundary[k + 1].Y * ImageScale));

                        var bottom_right_sc = new Point(origin.X + boundary[k + 2].X * ImageScale, -(-origin.Y + boundary[k + 2].Y * ImageScale));
                        #endregion

                        // Point for Line
                        for (int i = 0; i <= 4; ++i)
                        {
                            double x = BSpline_Quad_Cal_num(top_left_sc.X, top_right_sc.X, bottom_right_sc.X, i / 4.0);
                            double y = BSpline_Quad_Cal_num(top_left_sc.Y, top_right_sc.Y, bottom_right_sc.Y, i / 4.0);

                            pLineSegment.Points.Add(new Point(x, y));
                        }
                    }

                    pFigure.StartPoint = pLineSegment.Points[0]; // the first point as the starting point.
                    pLineSegment.Points.Add(pFigure.StartPoint); // endping reaches out the starting point to finish the enclosed-line.


                    pFigure.Segments.Add(pLineSegment);

                    outPathGeometry.Figures.Add(pFigure);

                }
            }

            return outPathGeometry;
        }
        #endregion
    }
}
