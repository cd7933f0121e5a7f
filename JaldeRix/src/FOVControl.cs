/*
 * Draws each item in FOVS as a grid on a flipped, centred canvas. The grid holds rounded squares
 * for the max, typical and min coverage, a centre dot, an optional "Master" label, warm-up
 * spinners and a hover overlay with delete and settings buttons. Setting FOVS runs FOVSChanged,
 * which detaches the old list and calls CreateFOVs. CreateFOVs moves the collection and item
 * handlers onto the current list and calls Draw. After that, any item property change or
 * collection change rebuilds every child from scratch. The overlay buttons raise
 * DeleteDelegeteEvent or SettingsDelegeteEvent with the item, and ReturnPointsToApp writes a
 * dragged position back into the item while the item handlers are detached.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace JaldeRix
{
    /// <summary>
    /// Draws one grid per item in FOVS on a CanvasControl and rebuilds every child whenever the
    /// list, an item or a display option changes, so no visual state outlives a call to Draw.
    /// </summary>
    public class FOVControl : ContentControl
    {
        /// <summary>
        /// Set on left button down and cleared on left button up over a coverage grid; nothing in
        /// this file reads it.
        /// </summary>
        private bool DragStarted
        {
            get;
            set;
        }

        /// <summary>
        /// Setting this runs CreateFOVs, which moves the collection and item handlers onto the new
        /// list and redraws.
        /// </summary>
        public static readonly DependencyProperty FOVSProperty = DependencyProperty.Register(
            "FOVS",
            typeof(IList<IFOV>),
            typeof(FOVControl),
            new PropertyMetadata(FOVSChanged));

        /// <summary>
        /// A null value makes CreateFOVs call Draw, which then returns early, so the canvas keeps
        /// whatever children the last successful Draw left on it.
        /// </summary>
        public IList<IFOV> FOVS
        {
            get { return (IList<IFOV>)GetValue(FOVSProperty); }
            set { SetValue(FOVSProperty, value); }
        }

        /// <summary>
        /// The fill of each max-coverage rectangle. Like the other brushes here it defaults to
        /// null, and a null fill leaves the shape empty.
        /// </summary>
        public static readonly DependencyProperty FOVColourProperty = DependencyProperty.Register(
            "FOVColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVColour
        {
            get { return (Brush)GetValue(FOVColourProperty); }
            set { SetValue(FOVColourProperty, value); }
        }

        /// <summary>
        /// The stroke of the dashed min-coverage outline.
        /// </summary>
        public static readonly DependencyProperty FOVMinStrokeColourProperty = DependencyProperty.Register(
            "FOVMinStrokeColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVMinStrokeColour
        {
            get { return (Brush)GetValue(FOVMinStrokeColourProperty); }
            set { SetValue(FOVMinStrokeColourProperty, value); }
        }

        /// <summary>
        /// The stroke of the thin typical-coverage outline.
        /// </summary>
        public static readonly DependencyProperty FOVTypicalStrokeColourProperty = DependencyProperty.Register(
            "FOVTypicalStrokeColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVTypicalStrokeColour
        {
            get { return (Brush)GetValue(FOVTypicalStrokeColourProperty); }
            set { SetValue(FOVTypicalStrokeColourProperty, value); }
        }

        /// <summary>
        /// This brush is used both as the outline of the max rectangle and as the foreground of the
        /// "Master" label.
        /// </summary>
        public static readonly DependencyProperty FOVStrokeColourProperty = DependencyProperty.Register(
            "FOVStrokeColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVStrokeColour
        {
            get { return (Brush)GetValue(FOVStrokeColourProperty); }
            set { SetValue(FOVStrokeColourProperty, value); }
        }

        /// <summary>
        /// The fill of the centre dot drawn in each grid.
        /// </summary>
        public static readonly DependencyProperty FOVCounterColourProperty = DependencyProperty.Register(
            "FOVCounterColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVCounterColour
        {
            get { return (Brush)GetValue(FOVCounterColourProperty); }
            set { SetValue(FOVCounterColourProperty, value); }
        }

        /// <summary>
        /// The stroke of the centre dot.
        /// </summary>
        public static readonly DependencyProperty FOVCounterStrokeColourProperty = DependencyProperty.Register(
            "FOVCounterStrokeColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVCounterStrokeColour
        {
            get { return (Brush)GetValue(FOVCounterStrokeColourProperty); }
            set { SetValue(FOVCounterStrokeColourProperty, value); }
        }

        /// <summary>
        /// The hover overlay uses this brush as both fill and stroke, and the optional hover border
        /// uses it as its stroke.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverColourProperty = DependencyProperty.Register(
            "FOVMouseOverColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVMouseOverColour
        {
            get { return (Brush)GetValue(FOVMouseOverColourProperty); }
            set { SetValue(FOVMouseOverColourProperty, value); }
        }

        /// <summary>
        /// Applied to every delete button as Draw creates it; null leaves the default button look.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverDeleteButtonStyleProperty = DependencyProperty.Register(
            "FOVMouseOverDeleteButtonStyle",
            typeof(Style),
            typeof(FOVControl),
            null);

        public Style FOVMouseOverDeleteButtonStyle
        {
            get { return (Style)GetValue(FOVMouseOverDeleteButtonStyleProperty); }
            set { SetValue(FOVMouseOverDeleteButtonStyleProperty, value); }
        }

        /// <summary>
        /// Applied to every settings button as Draw creates it.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverSettingsButtonStyleProperty = DependencyProperty.Register(
            "FOVMouseOverSettingsButtonStyle",
            typeof(Style),
            typeof(FOVControl),
            null);

        public Style FOVMouseOverSettingsButtonStyle
        {
            get { return (Style)GetValue(FOVMouseOverSettingsButtonStyleProperty); }
            set { SetValue(FOVMouseOverSettingsButtonStyleProperty, value); }
        }

        /// <summary>
        /// When false, Draw builds no overlay, so no delete or settings buttons exist either, and
        /// the enter and leave handlers return at once.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverIsVisibleProperty = DependencyProperty.Register(
            "FOVMouseOverIsVisible",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true, FOVMouseOverIsVisibleChanged));

        /// <summary>
        /// Changing this, FOVIsDraggable, FOVCanDragOutOfBounds, FOVShowDeleteButton or
        /// FOVShowSettingsButton redraws at once; the brushes, opacities and tooltip flags only
        /// take effect on the next Draw.
        /// </summary>
        public bool FOVMouseOverIsVisible
        {
            get { return (bool)GetValue(FOVMouseOverIsVisibleProperty); }
            set { SetValue(FOVMouseOverIsVisibleProperty, value); }
        }

        /// <summary>
        /// Draw reads the new value straight from the property, so the event arguments are not
        /// needed.
        /// </summary>
        private static void FOVMouseOverIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Draw copies this onto each grid as a CanvasControl attached flag. ReturnPointsToApp also
        /// checks it and ignores calls while it is false.
        /// </summary>
        public static readonly DependencyProperty FOVIsDraggableProperty = DependencyProperty.Register(
            "FOVIsDraggable",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true, FOVIsDraggableChanged));

        public bool FOVIsDraggable
        {
            get { return (bool)GetValue(FOVIsDraggableProperty); }
            set { SetValue(FOVIsDraggableProperty, value); }
        }

        private static void FOVIsDraggableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Copied onto each grid for CanvasControl to read; this file does not enforce any bounds
        /// itself.
        /// </summary>
        public static readonly DependencyProperty FOVCanDragOutOfBoundsProperty = DependencyProperty.Register(
            "FOVCanDragOutOfBounds",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true, FOVCanDragOutOfBoundsChanged));

        public bool FOVCanDragOutOfBounds
        {
            get { return (bool)GetValue(FOVCanDragOutOfBoundsProperty); }
            set { SetValue(FOVCanDragOutOfBoundsProperty, value); }
        }

        private static void FOVCanDragOutOfBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Only takes effect while FOVMouseOverIsVisible is true, because the button is built
        /// inside the hover overlay.
        /// </summary>
        public static readonly DependencyProperty FOVShowDeleteButtonProperty = DependencyProperty.Register(
            "FOVShowDeleteButton",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true, FOVShowDeleteButtonChanged));

        public bool FOVShowDeleteButton
        {
            get { return (bool)GetValue(FOVShowDeleteButtonProperty); }
            set { SetValue(FOVShowDeleteButtonProperty, value); }
        }

        private static void FOVShowDeleteButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        /// <summary>
        /// Like the delete button, this only appears when the hover overlay is built.
        /// </summary>
        public static readonly DependencyProperty FOVShowSettingsButtonProperty = DependencyProperty.Register(
            "FOVShowSettingsButton",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true, FOVShowSettingsButtonChanged));

        public bool FOVShowSettingsButton
        {
            get { return (bool)GetValue(FOVShowSettingsButtonProperty); }
            set { SetValue(FOVShowSettingsButtonProperty, value); }
        }

        /// <summary>
        /// Read twice: in Draw, to decide whether to hook SettingsButton_Loaded, and again inside
        /// that handler when the button loads.
        /// </summary>
        public static readonly DependencyProperty FOVShowSettingsToolTipProperty = DependencyProperty.Register(
            "FOVShowSettingsToolTip",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true));

        public bool FOVShowSettingsToolTip
        {
            get { return (bool)GetValue(FOVShowSettingsToolTipProperty); }
            set { SetValue(FOVShowSettingsToolTipProperty, value); }
        }

        private static void FOVShowSettingsButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FOVControl).Draw();
        }

        public static readonly DependencyProperty FOVShowToolTipProperty = DependencyProperty.Register(
            "FOVShowToolTip",
            typeof(bool),
            typeof(FOVControl),
            new PropertyMetadata(true));

        public bool FOVShowToolTip
        {
            get { return (bool)GetValue(FOVShowToolTipProperty); }
            set { SetValue(FOVShowToolTipProperty, value); }
        }

        /// <summary>
        /// Defaults to false. When true, an opaque 2-unit border in FOVMouseOverColour is laid over
        /// the translucent hover fill.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverBorderChangeProperty = DependencyProperty.Register(
            "FOVMouseOverBorderChange",
            typeof(bool),
            typeof(FOVControl), 
            new PropertyMetadata(false));

        public bool FOVMouseOverBorderChange
        {
            get { return (bool)GetValue(FOVMouseOverBorderChangeProperty); }
            set { SetValue(FOVMouseOverBorderChangeProperty, value); }
        }

        /// <summary>
        /// Applies only to the max rectangle; the typical and min outlines and the centre dot keep
        /// full opacity.
        /// </summary>
        public static readonly DependencyProperty FOVOpacityProperty = DependencyProperty.Register(
            "FOVOpacity",
            typeof(double),
            typeof(FOVControl),
            new PropertyMetadata(0.65));

        public double FOVOpacity
        {
            get { return (double)GetValue(FOVOpacityProperty); }
            set { SetValue(FOVOpacityProperty, value); }
        }

        /// <summary>
        /// Applies only to the hover fill rectangle; the optional hover border is always drawn at
        /// opacity 1.
        /// </summary>
        public static readonly DependencyProperty FOVMouseOverOpacityProperty = DependencyProperty.Register(
            "FOVMouseOverOpacity",
            typeof(double),
            typeof(FOVControl),
            new PropertyMetadata(0.5));

        public double FOVMouseOverOpacity
        {
            get { return (double)GetValue(FOVMouseOverOpacityProperty); }
            set { SetValue(FOVMouseOverOpacityProperty, value); }
        }

        public static readonly DependencyProperty FOVWarmUpColourProperty = DependencyProperty.Register(
            "FOVWarmUpColour",
            typeof(Brush),
            typeof(FOVControl),
            null);

        public Brush FOVWarmUpColour
        {
            get { return (Brush)GetValue(FOVWarmUpColourProperty); }
            set { SetValue(FOVWarmUpColourProperty, value); }
        }

        /// <summary>
        /// Raised by the delete button with the item held in that button's DataContext.
        /// </summary>
        public delegate void DeleteDelegete(IFOV fov);
        /// <summary>
        /// Raised only when a handler is attached. Just before it is raised, the item handlers are
        /// removed from every item in the list.
        /// </summary>
        public event DeleteDelegete DeleteDelegeteEvent;

        /// <summary>
        /// Raised by the settings button with the item it inherits as DataContext from its coverage
        /// grid.
        /// </summary>
        public delegate void SettingsDelegete(IFOV fov);
        /// <summary>
        /// Raising it changes no state here and triggers no redraw.
        /// </summary>
        public event SettingsDelegete SettingsDelegeteEvent;

        /// <summary>
        /// Measured in grid cells; Draw multiplies it by 100 to get the canvas size in units.
        /// </summary>
        public static readonly DependencyProperty GroundplaneGridHeightProperty = DependencyProperty.Register(
            "GroundplaneGridHeight",
            typeof(int),
            typeof(FOVControl),
            new FrameworkPropertyMetadata(
                0,
                FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// It only marks arrange as affected and has no change callback, so the canvas size follows
        /// a new value only on the next Draw. The default of 0 gives a canvas of zero size.
        /// </summary>
        public int GroundplaneGridHeight
        {
            get { return (int)GetValue(GroundplaneGridHeightProperty); }
            set { SetValue(GroundplaneGridHeightProperty, value); }
        }

        public static readonly DependencyProperty GroundplaneGridWidthProperty = DependencyProperty.Register(
            "GroundplaneGridWidth",
            typeof(int),
            typeof(FOVControl),
            new FrameworkPropertyMetadata(
                0,
                FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Same rules as GroundplaneGridHeight, applied to the canvas width.
        /// </summary>
        public int GroundplaneGridWidth
        {
            get { return (int)GetValue(GroundplaneGridWidthProperty); }
            set { SetValue(GroundplaneGridWidthProperty, value); }
        }

        private const string _FOVCanvas = "FOVCanvas";
        private const string _FOVMouseOverCanvas = "FOVMouseOverCanvas";

        /// <summary>
        /// The control's only content, created once and refilled by each Draw. The hover handlers
        /// expect every child of this canvas to be a Grid.
        /// </summary>
        private CanvasControl FOVCanvas = new CanvasControl();

        /// <summary>
        /// Not focusable and with no focus visual, so clicks on a sensor do not leave a focus
        /// rectangle around the whole control.
        /// </summary>
        public FOVControl()
            : base()
        {
            Focusable = false;
            FocusVisualStyle = null;
            // Makes the canvas the visual child, so its render transform and attached drag flags
            // act inside this control.
            Content = FOVCanvas;
        }

        /// <summary>
        /// By the time this runs, FOVS already returns the new value, so the old list's handlers
        /// must be removed through e.OldValue. RemoveCollectionChangedHandler and
        /// RemovePropertyChangedHandler would only reach the new list.
        /// </summary>
        private static void FOVSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FOVControl control = d as FOVControl;

            // The old list and its items stop calling back into this control.
            if (e.OldValue is INotifyCollectionChanged)
            {
                (e.OldValue as INotifyCollectionChanged).CollectionChanged -= control.FOVControl_CollectionChanged;
            }

            if (e.OldValue is IList<IFOV>)
            {
                // Items are enumerated as object so that items without change notice are simply
                // skipped.
                foreach (object fov in (e.OldValue as IList<IFOV>))
                {
                    if (fov is INotifyPropertyChanged)
                    {
                        (fov as INotifyPropertyChanged).PropertyChanged -= control.FOVControl_PropertyChanged;
                    }
                }
            }

            // A value that is null or not an IList<IFOV> becomes null here; CreateFOVs then
            // attaches nothing and Draw does nothing.
            control.CreateFOVs(e.NewValue as IList<IFOV>);
        }

        /// <summary>
        /// Any property of any item triggers a full rebuild. Moving one item's XPosition recreates
        /// the grids for every item.
        /// </summary>
        private void FOVControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Draw();
        }

        /// <summary>
        /// It has two callers: FOVSChanged when the property is replaced, and
        /// FOVControl_CollectionChanged when the current list raises a change.
        /// </summary>
        private void CreateFOVs(IList<IFOV> fovs)
        {
            // Handlers on the current list are removed before being added again, so none is
            // added twice.
            RemoveCollectionChangedHandler();
            // On the collection-change path FOVS is still the same list, so this strips the
            // handlers from its current items before they are added back.
            RemovePropertyChangedHandler();

            // Writing FOVS from inside its own change callback gives back the value it already
            // holds, so the callback does not run again.
            SetCurrentValue(FOVSProperty, fovs);

            // Attached to the list that FOVS now holds, so later adds, removes and resets on it
            // come back through FOVControl_CollectionChanged.
            AddCollectionChangedHandler();
            // Items just added to the list get their handler here.
            AddPropertyChangedHandler();

            // Runs after the handlers are in place, so a change raised during Draw is not missed.
            Draw();
        }

        /// <summary>
        /// Does nothing until FOVS has been set. Clearing all children means each redraw loses any
        /// open hover overlay and resets z-order.
        /// </summary>
        private void Draw()
        {
            if (FOVCanvas != null && FOVS != null)
            {
                // The new grids get new handlers and the old grids are dropped with their
                // handlers, so nothing accumulates across redraws.
                FOVCanvas.Children.Clear();

                // GroundplaneGridWidth is an int, so the size is a whole multiple of 100 and the
                // integer halving below is exact.
                FOVCanvas.Width = GroundplaneGridWidth * 100;
                FOVCanvas.Height = GroundplaneGridHeight * 100;

                TransformGroup transformGroup = new TransformGroup();
                TranslateTransform translateTransform = new TranslateTransform();

                // Moves the canvas origin to its centre. With a grid of 4 by 3 cells the canvas is
                // 400 by 300 and is shifted by (-200, -150).
                translateTransform.X = 0 - ((GroundplaneGridWidth * 100) / 2);
                translateTransform.Y = 0 - ((GroundplaneGridHeight * 100) / 2);

                ScaleTransform scaleTransform = new ScaleTransform();
                // Flips the y axis so a larger YPosition is drawn higher up, as on a floor plan.
                // Text and spinners inside must undo this flip.
                scaleTransform.ScaleY = -1;

                // The translate is applied before the flip. On a 400 by 300 canvas, the local
                // point (250, 200) becomes (50, 50) and then (50, -50).
                transformGroup.Children.Add(translateTransform);
                // The canvas's RenderTransformOrigin is left at its default of (0, 0), so the flip
                // is about the shifted origin.
                transformGroup.Children.Add(scaleTransform);

                // A render transform does not change layout, so the canvas still measures and
                // arranges at its full width and height.
                FOVCanvas.RenderTransform = transformGroup;

                // Grids are added in list order, so a later item draws over an earlier one until
                // hover reorders them.
                foreach (IFOV fov in FOVS)
                {
                    Grid fovDotGrid = new Grid();
                    // FOV_MouseEnter casts every canvas child to Grid, so only Grids may be added
                    // to FOVCanvas.
                    fovDotGrid.Tag = "FOV";
                    // The buttons inside the overlay inherit this item as their DataContext, and
                    // their click handlers read the item back from it.
                    fovDotGrid.DataContext = fov;
                    fovDotGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(FOV_MouseEnter);
                    fovDotGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(FOV_MouseLeave);
                    // These two handlers only toggle DragStarted. The drag itself is done by
                    // CanvasControl through the attached flags set below.
                    fovDotGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(FOV_MouseLeftButtonDown);
                    fovDotGrid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(FOV_MouseLeftButtonUp);

                    if (FOVShowSettingsToolTip)
                    {
                        fovDotGrid.Loaded += new RoutedEventHandler(FOV_Loaded);
                    }

                    // Coverage values are treated as radii, so each outline's side is twice its
                    // radius. A max coverage of 150 gives a 300 by 300 grid.
                    double fovMaxWidthHeight = fov.FOVMaxCoverage * 2;
                    double fovMinWidthHeight = fov.FOVMinCoverage * 2;
                    double fovTypicalWidthHeight = fov.FOVTypicalCoverage * 2;

                    // The grid is sized to the max area, and every shape inside is centred in it,
                    // so the typical and min outlines sit concentrically.
                    fovDotGrid.Height = fovMaxWidthHeight;
                    fovDotGrid.Width = fovMaxWidthHeight;

                    Rectangle fovDotMax = null;
                    fovDotMax = new Rectangle();
                    // Only the max rectangle takes hits, so hover and drag cover the whole max
                    // area; the typical and min outlines pass hits through.
                    fovDotMax.IsHitTestVisible = true;
                    fovDotMax.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    // A corner radius of 5 units, shared by all the rectangles here, rounds the
                    // corners of the squares.
                    fovDotMax.RadiusX = 5;
                    fovDotMax.RadiusY = 5;
                    fovDotMax.Width = fovMaxWidthHeight;
                    fovDotMax.Height = fovMaxWidthHeight;
                    fovDotMax.Stroke = FOVStrokeColour;
                    fovDotMax.StrokeThickness = 2;
                    // Fill and opacity are set on the max rectangle only; the typical and min
                    // outlines have no fill.
                    fovDotMax.Fill = FOVColour;
                    fovDotMax.Opacity = FOVOpacity;
                    fovDotMax.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    fovDotMax.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    Rectangle fovDotTypical = new Rectangle();
                    fovDotTypical.IsHitTestVisible = false;
                    fovDotTypical.RadiusX = 5;
                    fovDotTypical.RadiusY = 5;
                    fovDotTypical.Width = fovTypicalWidthHeight;
                    fovDotTypical.Height = fovTypicalWidthHeight;
                    fovDotTypical.Stroke = FOVTypicalStrokeColour;
                    fovDotTypical.StrokeThickness = 0.5;
                    fovDotTypical.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    fovDotTypical.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    fovDotTypical.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    Rectangle fovDotMin = new Rectangle();
                    fovDotMin.IsHitTestVisible = false;

                    DoubleCollection dotted = new DoubleCollection();
                    // A dash array with one value is repeated for both dash and gap, scaled by the
                    // 2-unit thickness, so the min outline shows 10-unit dashes with 10-unit gaps.
                    dotted.Add(5);

                    fovDotMin.RadiusX = 5;
                    fovDotMin.RadiusY = 5;
                    fovDotMin.Width = fovMinWidthHeight;
                    fovDotMin.Height = fovMinWidthHeight;
                    fovDotMin.Stroke = FOVMinStrokeColour;
                    fovDotMin.StrokeDashArray = dotted;
                    fovDotMin.StrokeThickness = 2;
                    fovDotMin.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    fovDotMin.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    fovDotMin.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    Ellipse fovDotCenter = new Ellipse();
                    // The centre marker scales with the sensor: a 300 wide area gives a 15 wide
                    // dot.
                    fovDotCenter.Width = fovMaxWidthHeight / 20;
                    fovDotCenter.Height = fovMaxWidthHeight / 20;
                    fovDotCenter.Stroke = FOVCounterStrokeColour;
                    fovDotCenter.StrokeThickness = 0.5;
                    fovDotCenter.Fill = FOVCounterColour;
                    fovDotCenter.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    fovDotCenter.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    fovDotCenter.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    // Add order sets stacking inside the grid: the max fill at the bottom, then
                    // the typical and min outlines, with the centre dot on top.
                    fovDotGrid.Children.Add(fovDotMax);
                    fovDotGrid.Children.Add(fovDotTypical);
                    fovDotGrid.Children.Add(fovDotMin);
                    fovDotGrid.Children.Add(fovDotCenter);

                    if (fov.IsMaster)
                    {
                        // The ScaleY of -1 undoes the canvas flip so the text reads upright, and
                        // the negative bottom margin pushes the label 32 units past the grid edge.
                        fovDotGrid.Children.Add(new TextBlock()
                        {
                            Text = "Master",
                            Foreground = FOVStrokeColour,
                            FontSize = 12,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                            Margin = new Thickness(0, 0, 0, -32),
                            RenderTransform = new ScaleTransform() { ScaleY = -1 }
                        });
                    }

                    // The warm-up layer covers the same area as the max rectangle and is added
                    // after the outlines, so it draws over them.
                    if (fov.IsWarmingUp)
                    {
                        Grid warmUpGrid = new Grid();
                        warmUpGrid.Height = fovMaxWidthHeight;
                        warmUpGrid.Width = fovMaxWidthHeight;
                        // With opacity 0.8 the outlines stay faintly visible under the spinners.
                        warmUpGrid.Opacity = 0.8;
                        // The spinner widths are fixed at 71 and 70 units, so the spinners keep
                        // their size whatever the coverage.
                        WaitSpinner outerSpinner = new WaitSpinner()
                            {
                                Width = 71,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center, 
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Color.FromArgb((byte)100, (byte)85, (byte)85, (byte)85)),
                                Animility = System.Windows.Visibility.Visible
                            };
                            warmUpGrid.Children.Add(outerSpinner);

                        WaitSpinner innerSpinner = new WaitSpinner()
                        {
                            Width = 70,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            Foreground = new SolidColorBrush(Color.FromArgb((byte)200, (byte)255, (byte)255, (byte)255)),
                            Animility = System.Windows.Visibility.Visible
                        };
                            warmUpGrid.Children.Add(innerSpinner);

                            // The centre origin makes the flip happen in place, so the layer stays
                            // over the grid instead of jumping past its edge.
                            warmUpGrid.RenderTransformOrigin = new Point(0.5, 0.5);
                        // Reuses the canvas ScaleTransform so the spinners are flipped back the
                        // right way up.
                        warmUpGrid.RenderTransform = scaleTransform;

                        fovDotGrid.Children.Add(warmUpGrid);
                    }

                    // When this is false there is no overlay, so no delete or settings buttons
                    // exist on any grid.
                    if (FOVMouseOverIsVisible)
                    {
                        Grid mouseOverGrid = new Grid();
                        // This tag is the key that the mouse enter and leave handlers search for
                        // to show or hide the overlay.
                        mouseOverGrid.Tag = "MouseOver";

                        Rectangle fovDotMouseOver = new Rectangle();
                        fovDotMouseOver.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                        fovDotMouseOver.RadiusX = 5;
                        fovDotMouseOver.RadiusY = 5;
                        fovDotMouseOver.Width = fovMaxWidthHeight;
                        fovDotMouseOver.Height = fovMaxWidthHeight;
                        fovDotMouseOver.Stroke = FOVMouseOverColour;
                        fovDotMouseOver.StrokeThickness = 1;
                        fovDotMouseOver.Fill = FOVMouseOverColour;
                        fovDotMouseOver.Opacity = FOVMouseOverOpacity;

                        // The overlay matches the max area exactly, so it covers the same region
                        // that takes hits.
                        mouseOverGrid.Height = fovDotMouseOver.Height;
                        mouseOverGrid.Width = fovDotMouseOver.Width;
                        mouseOverGrid.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                        mouseOverGrid.Children.Add(fovDotMouseOver);

                        if (FOVMouseOverBorderChange)
                        {
                            Rectangle fovDotMouseOverBorder = new Rectangle();
                            fovDotMouseOverBorder.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                            fovDotMouseOverBorder.RadiusX = 5;
                            fovDotMouseOverBorder.RadiusY = 5;
                            fovDotMouseOverBorder.Width = fovMaxWidthHeight;
                            fovDotMouseOverBorder.Height = fovMaxWidthHeight;
                            fovDotMouseOverBorder.Stroke = FOVMouseOverColour;
                            fovDotMouseOverBorder.StrokeThickness = 2;
                            // The transparent fill lets the translucent overlay beneath show
                            // through while the border adds an outline.
                            fovDotMouseOverBorder.Fill = new SolidColorBrush(Colors.Transparent);
                            fovDotMouseOverBorder.Opacity = 1;

                            mouseOverGrid.Children.Add(fovDotMouseOverBorder);
                        }

                        if (FOVShowDeleteButton)
                        {
                            Button deleteButton = new Button();
                            // Buttons are one fifth of the area's side, so a 300 wide area has 60
                            // by 60 buttons.
                            deleteButton.Width = fovMaxWidthHeight / 5;
                            deleteButton.Height = fovMaxWidthHeight / 5;
                            // The overlay is flipped back, so Top and Right here mean the top
                            // right corner as it appears on screen.
                            deleteButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            deleteButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            deleteButton.Click += new RoutedEventHandler(DeleteButton_Click);
                            // A 5-unit inset keeps the button off the rounded corner.
                            deleteButton.Margin = new Thickness(0, 5, 5, 0);
                            deleteButton.Style = FOVMouseOverDeleteButtonStyle;

                            mouseOverGrid.Children.Add(deleteButton);
                        }

                        if (FOVShowSettingsButton)
                        {
                            Button settingsButton = new Button();
                            // Same size rule as the delete button: one fifth of the side.
                            settingsButton.Width = fovMaxWidthHeight / 5;
                            settingsButton.Height = fovMaxWidthHeight / 5;
                            // Placed top left on screen, mirroring the delete button on the right.
                            settingsButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            settingsButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            settingsButton.Click += new RoutedEventHandler(SettingsButton_Click);
                            if (FOVShowSettingsToolTip)
                            {
                                // The tooltip is built later in SettingsButton_Loaded, once the
                                // button has a DataContext to read the identifier from.
                                settingsButton.Loaded += new RoutedEventHandler(SettingsButton_Loaded);
                            }

                            settingsButton.Margin = new Thickness(5, 5, 0, 0);
                            settingsButton.Style = FOVMouseOverSettingsButtonStyle;

                            mouseOverGrid.Children.Add(settingsButton);
                        }

                        // Hidden rather than collapsed, so the overlay keeps its layout size and
                        // only becomes visible on hover.
                        mouseOverGrid.Visibility = Visibility.Hidden;
                        // The same transform instance as the canvas flip, so the overlay's buttons
                        // and alignments read upright.
                        mouseOverGrid.RenderTransform = scaleTransform;

                        fovDotGrid.Children.Add(mouseOverGrid);
                    }

                    // The grid joins the canvas before its attached position and drag flags are
                    // set. Attached properties do not depend on that order.
                    FOVCanvas.Children.Add(fovDotGrid);

                    // The XPosition and YPosition mark the centre, so the grid's top-left corner
                    // is offset by half its size.
                    CanvasControl.SetLeft(fovDotGrid, (fov.XPosition - (fovDotGrid.Width / 2)));
                    // Top is in canvas local units before the flip. On a 400 by 300 canvas, an
                    // item at (200, 150) with a 300 wide area gets Left 50 and Top 0, which puts
                    // it centred on the shifted origin after the transform.
                    CanvasControl.SetTop(fovDotGrid, (fov.YPosition - (fovDotGrid.Height / 2)));

                    // Attached flags read by CanvasControl, which handles the actual dragging.
                    CanvasControl.SetDraggable(fovDotGrid, FOVIsDraggable);
                    CanvasControl.SetCanDragOutOfBounds(fovDotGrid, FOVCanDragOutOfBounds);
                }
            }
        }

        private void FOV_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the tooltip only once the button is loaded and has inherited its DataContext. Any
        /// failure, such as the style resource being absent, leaves the button without a tooltip.
        /// </summary>
        private void SettingsButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is checked again because it may have changed between Draw and the button
            // loading.
            if (FOVShowSettingsToolTip)
            {
                try
                {
                    ToolTip ttip = new ToolTip();
                    // An item that is not an IFOV makes this cast throw, and the empty catch
                    // swallows it, leaving no tooltip.
                    Button sButton = (Button)sender;
                    IFOV fov = (IFOV)sButton.DataContext;

                    ttip.Style = Application.Current.FindResource("ToolTipForFOVCog") as Style;
                    // The tooltip reads as the localised resource text, a colon, then the item's
                    // CommunicationsID.
                    ttip.Content = string.Format("{0}: {1}", Resource.FOV_TOOLTIP_COG, fov.CommunicationsID);

                    // Only the settings button gets this tooltip; it is set once per button, and a
                    // redraw builds new buttons.
                    ToolTipService.SetToolTip(sButton, ttip);
                }
                catch { }
            }
        }

        private void FOV_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hit testing reaches here only through the max rectangle, the one shape that takes
            // hits.
            this.DragStarted = true;
        }

        private void FOV_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragStarted = false;
        }

        /// <summary>
        /// points is read as left x, right x, top y and bottom y, and must hold at least four
        /// values. The item is moved to the centre of that box, and the fractions are truncated
        /// toward zero.
        /// </summary>
        public void ReturnPointsToApp(IFOV fov, List<double> points)
        {
            // Callers get no result or error when dragging is off; the item simply keeps its old
            // position.
            if (FOVIsDraggable)
            {
                //due to the points being calculated based on actual position plus the dot centers, no need to do any conversion when they're returned.
                RemovePropertyChangedHandler();

                // For points 100, 300, 50 and 250 the centre below works out to (200, 150).
                double tl_X = points[0];
                double tr_X = points[1];
                double tl_Y = points[2];
                double bl_Y = points[3];

                double newX = (tl_X + tr_X) / 2;
                double newY = (tl_Y + bl_Y) / 2;

                // The cast to int truncates toward zero: 150.7 becomes 150 and -3.5 becomes -3.
                // Item handlers were removed above, so these two writes trigger no redraw here and
                // the grid stays where the drag left it.
                fov.XPosition = (int)newX;
                fov.YPosition = (int)newY;

                // Handlers go back on every item in the current list, so the next change to an
                // item redraws as usual.
                AddPropertyChangedHandler();
            }
        }

        /// <summary>
        /// The hovered grid is removed and then re-added so it becomes the last child and draws
        /// above any overlapping sensors.
        /// </summary>
        private void FOV_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The early return also skips the reordering, so with overlays off the stacking stays
            // in list order.
            if (FOVMouseOverIsVisible == false)
            {
                return;
            }

            Grid mouseOverFOVGrid = sender as Grid;
            // Removing the hovered grid first means the loop below visits only the other grids.
            FOVCanvas.Children.Remove(mouseOverFOVGrid);

            // Overlays on every other sensor are hidden first, so at most one overlay is shown at
            // a time.
            foreach (object fd in FOVCanvas.Children)
            {
                foreach (FrameworkElement fde in ((Grid)fd).Children)
                {
                    // Children without a Tag give a null string here, which simply fails the
                    // comparison.
                    if ((string)fde.Tag == "MouseOver")
                    {
                        fde.Visibility = Visibility.Hidden;
                    }
                }
            }

            foreach (FrameworkElement fde in mouseOverFOVGrid.Children)
            {
                if ((string)fde.Tag == "MouseOver")
                {
                    // Only an overlay tagged "MouseOver" is shown; the warm-up layer and label
                    // have no tag and are left alone.
                    fde.Visibility = Visibility.Visible;
                }
            }

            // Added last, the hovered grid draws over any grid it overlaps until the next Draw
            // restores list order.
            FOVCanvas.Children.Add(mouseOverFOVGrid);
        }

        private void FOV_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (FOVMouseOverIsVisible == false)
            {
                return;
            }

            Grid mouseOverFOVGrid = sender as Grid;

            // Only this grid's overlay is hidden; the stacking change made on enter stays.
            foreach (FrameworkElement fde in mouseOverFOVGrid.Children)
            {
                if ((string)fde.Tag == "MouseOver")
                {
                    fde.Visibility = Visibility.Hidden;
                }
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The item comes from the DataContext the button inherits from its coverage grid,
            // which Draw set to the item.
            IFOV theFOV = (sender as Button).DataContext as IFOV;

            // Without subscribers the click does nothing.
            if (SettingsDelegeteEvent != null)
            {
                SettingsDelegeteEvent(theFOV);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The item is read the same way as for the settings button.
            IFOV theFOV = (sender as Button).DataContext as IFOV;

            // Item handlers are detached before the delete handler runs. They come back only when
            // the collection raises a change, which calls CreateFOVs.
            if (DeleteDelegeteEvent != null)
            {
                RemovePropertyChangedHandler();
                DeleteDelegeteEvent(theFOV);
            }
        }

        /// <summary>
        /// Collections that give no change notice are only picked up when FOVS is set again.
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            // Lists without change notice are skipped here and in the removal below.
            if (FOVS is INotifyCollectionChanged)
            {
                (FOVS as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(FOVControl_CollectionChanged);
            }
        }

        private void RemoveCollectionChangedHandler()
        {
            // The removal builds a new delegate instance; delegates compare by target and method,
            // so it still matches the one added.
            if (FOVS is INotifyCollectionChanged)
            {
                (FOVS as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(FOVControl_CollectionChanged);
            }
        }

        private void AddPropertyChangedHandler()
        {
            // A null FOVS is expected here, for example after the list has been cleared.
            if (FOVS == null)
            {
                return;
            }

            // Every item in the current list that supports change notice gets one handler.
            foreach (object fov in FOVS)
            {
                if (fov is INotifyPropertyChanged)
                {
                    (fov as INotifyPropertyChanged).PropertyChanged += FOVControl_PropertyChanged;
                }
            }
        }

        private void RemovePropertyChangedHandler()
        {
            if (FOVS == null)
            {
                return;
            }

            // Only items still in the list are reached, so an item's handler is removed only while
            // that item is in FOVS.
            foreach (object fov in FOVS)
            {
                if (fov is INotifyPropertyChanged)
                {
                    (fov as INotifyPropertyChanged).PropertyChanged -= FOVControl_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change to the collection, whatever its kind, rebuilds the handlers and redraws
        /// everything.
        /// </summary>
        private void FOVControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the list this control subscribed to, which is the current FOVS, so the
            // SetCurrentValue inside CreateFOVs does not raise FOVSChanged again.
            CreateFOVs(sender as IList<IFOV>);
        }
    }
}
