/*
 * Draws one tracked target on a templated canvas, moving a marker to the target's X and Y position
 * and, when trails are enabled, extending a polyline of past positions behind it. Setting Target
 * subscribes to that object's PropertyChanged. Every change notification, every change to
 * TrailsEnabled or TrailsLength, and every template application funnels into NewDraw. NewDraw does
 * nothing until the template parts are found and a target is set. A status bit on the target data
 * decides which of two visibility properties, single or couple, is visible, for the template to
 * bind to.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using VelriBex;
using DorlaTia.BlackfinCore;

namespace JaldeRix
{
    public class SingleTarget : Control
    {
        #region templated stuff
        /// <summary>
        /// These are the part names that OnApplyTemplate looks up in the control template, so the
        /// template must name its elements with these strings.
        /// </summary>
        const string _TargetCanvas = "TargetCanvas";
        const string _AnimationRoot = "AnimationRoot";
        const string _TargetAnimation = "TargetAnimation";
        const string _TargetTrailPath = "TargetTrailPath";
        const string _TargetTrailStart = "TargetTrailStart";
        const string _MainTarget = "MainTarget";
        const string _TargetTrail = "TargetTrail";
        #endregion templated stuff

        #region DependencyProperties
        /// <summary>
        /// The Dependency Property for the visibility of the single target.
        /// </summary>
        public static readonly DependencyProperty SingleTargetVisibilityProperty = DependencyProperty.Register("SingleTargetVisibility", typeof(Visibility), typeof(SingleTarget), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The Dependency Property for the visibility of the couple target.
        /// </summary>
        public static readonly DependencyProperty CoupleTargetVisibilityProperty = DependencyProperty.Register("CoupleTargetVisibility", typeof(Visibility), typeof(SingleTarget), new PropertyMetadata(Visibility.Collapsed));


        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(SimpleTarget), typeof(SingleTarget), new PropertyMetadata(TargetChanged));

        /// <summary>
        /// Trails are on by default and keep up to TrailsLength + 1 points, which is 81 with the
        /// default of 80, because trimming happens before each new point is added.
        /// </summary>
        public static readonly DependencyProperty TrailsEnabledProperty = DependencyProperty.Register("TrailsEnabled", typeof(bool), typeof(SingleTarget), new PropertyMetadata(true, TrailsEnabledChanged));
        public static readonly DependencyProperty TrailsLengthProperty = DependencyProperty.Register("TrailsLength", typeof(int), typeof(SingleTarget), new PropertyMetadata(80, TrailsLengthChanged));

        #endregion DependencyProperties

        #region Properties
        private Canvas TargetCanvas { get; set; }
        private Canvas AnimationRoot { get; set; }
        private Storyboard TargetAnimation { get; set; }
        private Path TargetTrailPath { get; set; }
        private PathFigure TargetTrailStart { get; set; }
        private Ellipse MainTarget { get; set; }
        private PolyLineSegment TargetTrail { get; set; }

		public Visibility SingleTargetVisibility
		{
			get { return (Visibility)GetValue(SingleTargetVisibilityProperty); }
			set { SetValue(SingleTargetVisibilityProperty, value); }
		}

		public Visibility CoupleTargetVisibility
		{
			get { return (Visibility)GetValue(CoupleTargetVisibilityProperty); }
			set { SetValue(CoupleTargetVisibilityProperty, value); }
		}

		/// <summary>
        /// The target properties
        /// </summary>
        public SimpleTarget Target
        {
            get { return (SimpleTarget)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public bool TrailsEnabled
        {
            get { return (bool)GetValue(TrailsEnabledProperty); }
            set { SetValue(TrailsEnabledProperty, value); }
        }

        public int TrailsLength
        {
            get { return (int)GetValue(TrailsLengthProperty); }
            set { SetValue(TrailsLengthProperty, value); }
        }
        #endregion Properties

        #region member variables
        /// <summary>
        /// Holds past positions with the oldest first; NewDraw appends one point per call and
        /// assigns this collection to the trail segment.
        /// </summary>
        PointCollection m_trailPoints = new PointCollection();
        Storyboard storyBoard;
        bool firstStoryBoard;
        /// <summary>
        /// Mirrors TrailsEnabled and is updated by that property's change callback; it starts true
        /// to match the property's default.
        /// </summary>
        bool m_trailsEnabled = true;
        #endregion member variables

        #region ctor
        static SingleTarget()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleTarget), new FrameworkPropertyMetadata(typeof(SingleTarget)));
        }

        public SingleTarget()
        {
        }
        
        #endregion ctor

        #region methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // NewDraw checks only TargetCanvas, so a template that provides TargetCanvas also has
            // to provide AnimationRoot, TargetTrailStart and TargetTrail for drawing to work.
            TargetCanvas = (Canvas)Template.FindName(_TargetCanvas, this);
            AnimationRoot = (Canvas)Template.FindName(_AnimationRoot, this);
            TargetTrailPath = (Path)Template.FindName(_TargetTrailPath, this);
            TargetTrailStart = (PathFigure)Template.FindName(_TargetTrailStart, this);
            MainTarget = (Ellipse)Template.FindName(_MainTarget, this);
            TargetTrail = (PolyLineSegment)Template.FindName(_TargetTrail, this);

            NewDraw();
        }

        private static void TargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldTarget = e.OldValue as INotifyPropertyChanged;
            if (oldTarget != null)
            {
                // Unhooking the old object stops its notifications from redrawing this control
                // after it has been replaced; by this point Target already returns the new value.
                oldTarget.PropertyChanged -= new PropertyChangedEventHandler((d as SingleTarget).Target_PropertyChanged);
            }
            (d as SingleTarget).CreateTarget((SimpleTarget)e.NewValue);
        }

        private static void TrailsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleTarget).m_trailsEnabled = (bool)e.NewValue;
            (d as SingleTarget).NewDraw();
        }

        private static void TrailsLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleTarget).NewDraw();
        }

        private void CreateTarget(SimpleTarget target)
        {
            // The previous object is unhooked in TargetChanged; this unhook keeps the new one from
            // being hooked twice.
            RemovePropertyChangedHandler();
            // Resolves the named parts, if a template is available, before the first draw of the
            // new target.
            ApplyTemplate();
            SetCurrentValue(TargetProperty, target);
            AddPropertyChangedHandler();
            NewDraw();
        }

        /// <summary>
        /// Removes every child of the canvas but leaves m_trailPoints untouched, so the trail
        /// resumes from its earlier points on the next draw.
        /// </summary>
        public void Clear()
        {
            if (TargetCanvas != null)
            {
                TargetCanvas.Children.Clear();
            }
        }

        private void NewDraw()
        {
            SimpleTarget localtarget = Target;
            if (TargetCanvas == null || localtarget == null) return;


            // Tests the bit with value 4 in TargetStatus. A status of 5 gives 5 & 4 = 4 and shows
            // the couple target, while a status of 3 gives 0 and shows the single target.
            if ((localtarget.Data.TargetStatus & 4) == 4)
            {                
                CoupleTargetVisibility = Visibility.Visible;
                SingleTargetVisibility = Visibility.Collapsed;   
            }
            else
            {                
                CoupleTargetVisibility = Visibility.Collapsed;
                SingleTargetVisibility = Visibility.Visible;      
            }

            AnimationRoot.Visibility = Visibility.Visible;
            // Reuses the TranslateTransform if AnimationRoot already has one; any other kind of
            // render transform is replaced with a new translation.
            var moveTranform = AnimationRoot.RenderTransform as TranslateTransform;            
            if (moveTranform == null)
            {
                moveTranform = new TranslateTransform();
                AnimationRoot.RenderTransform = moveTranform;                
            }
            moveTranform.X = localtarget.Data.TargetX;
            moveTranform.Y = localtarget.Data.TargetY;




            // Every call appends the current position, including redraws caused by trail settings
            // or the template rather than by movement, so a target that stands still still adds
            // repeated points.
            if (m_trailsEnabled == true)
            {
                Point newTargetPoint = new Point();
                newTargetPoint.X = localtarget.Data.TargetX;
                newTargetPoint.Y = localtarget.Data.TargetY;

                // At most one point is removed per call: with TrailsLength 80 and 81 points, the
                // oldest is dropped and the new point brings the count back to 81.
                if (m_trailPoints.Count > TrailsLength)
                {
                    m_trailPoints.RemoveAt(0);
                }
                m_trailPoints.Add(newTargetPoint);


                // Sets the figure's start point to the oldest point, and the segment draws through
                // the whole collection from there.
                if (m_trailPoints.Count > 0)
                {
                    TargetTrailStart.StartPoint = m_trailPoints[0];
                    TargetTrail.Points = m_trailPoints;
                }


            }
            else
            {
                // Turning trails off empties the history, so turning them back on starts a new
                // trail from the next position.
                m_trailPoints.Clear();
                TargetTrail.Points.Clear();
                TargetTrailStart.StartPoint = new Point();
            }

        }
      
        private void AddPropertyChangedHandler()
        {
            if (Target != null)
            {
                ((INotifyPropertyChanged)Target).PropertyChanged += new PropertyChangedEventHandler(Target_PropertyChanged);
            }
        }

        private void RemovePropertyChangedHandler()
        {
            if (Target != null)
            {
                ((INotifyPropertyChanged)Target).PropertyChanged -= new PropertyChangedEventHandler(Target_PropertyChanged);
            }
        }

        /// <summary>
        /// Redraws on any property change, whatever property name the event arguments carry.
        /// </summary>
        private void Target_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NewDraw();
        }
        #endregion methods
    }
}
