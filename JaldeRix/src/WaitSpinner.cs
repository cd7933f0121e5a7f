/*
 * Shows a templated spinner whose animation runs only while the spinner is visible.
 * OnApplyTemplate binds the attached ListenAttachedVisibility property on the spinner to its own
 * Visibility. Each visibility change then flows through OnVisbilityChanged into Animility.
 * Animility's callback moves the template's CanvasParent into the "WorkingState" or "Stop" visual
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeRix
{
    /// <summary>
    /// http://www.codeproject.com/Tips/453788/WPF-Building-a-Waiting-Spinner-Control
    /// </summary>
    public class WaitSpinner : ContentControl
    {
        #region Statics

        /// <summary>
        /// Defaults to Collapsed, so a new spinner starts in the stopped state.
        /// </summary>
        public static readonly DependencyProperty AnimilityProperty = DependencyProperty.Register("Animility"
            , typeof (Visibility)
            , typeof (WaitSpinner)
            , new PropertyMetadata(Visibility.Collapsed, AnimilityChanged));

        /// <summary>
        /// Serves as a binding target on the spinner itself, letting it observe its own Visibility.
        /// </summary>
        public static readonly DependencyProperty ListenAttachedVisibility = DependencyProperty.RegisterAttached("ListenAttachedVisibility"
            , typeof (Visibility)
            , typeof (WaitSpinner)
            , new PropertyMetadata(Visibility.Collapsed, OnVisbilityChanged));

        #endregion

        public WaitSpinner()
        {
            this.DefaultStyleKey = typeof(WaitSpinner);
        }

        static WaitSpinner()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitSpinner), new FrameworkPropertyMetadata(typeof(WaitSpinner)));
        }

        #region Instance

        private Canvas canvasParent;

        #region Properties

        public Visibility Animility
        {
            get { return (Visibility) GetValue(AnimilityProperty); }
            set { SetValue(AnimilityProperty, value); }
        }

        #endregion


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a Canvas named CanvasParent that defines the two visual
            // states.
            canvasParent = (Canvas) Template.FindName("CanvasParent", this);
           
            // AnimilityChanged skips changes made before the canvas was found, so the current
            // value is applied here.
            HandleAnimilityChanged(Animility);
            
            Binding b = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Visibility")
            };
            
            // Because the binding is set only after templating, visibility changes begin driving
            // the animation once the canvas exists.
            SetBinding(ListenAttachedVisibility, b);
        }

        #region Utilities

        /// <summary>
        /// Expects obj to be a WaitSpinner. On any other element the cast yields null and the
        /// assignment throws.
        /// </summary>
        public static void OnVisbilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as WaitSpinner).Animility = (obj as WaitSpinner).Visibility;
        } 
        public static void AnimilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var vis = (Visibility) args.NewValue;
            var ws = obj as WaitSpinner;
            if (ws.canvasParent != null)
            {
                ws.HandleAnimilityChanged(vis);

            }
        }

        private void HandleAnimilityChanged(Visibility vis)
        {
            // Hidden and Collapsed both lead to "Stop". If the canvas lacks the named state,
            // GoToElementState returns false and nothing changes.
            if (vis == Visibility.Visible)
            {
                VisualStateManager.GoToElementState(canvasParent, "WorkingState", true);
            }
            else
            {
                VisualStateManager.GoToElementState(canvasParent, "Stop", true);
            }
        }
       #endregion



        #endregion
    }
}
