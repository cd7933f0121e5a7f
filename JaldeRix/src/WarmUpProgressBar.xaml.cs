/*
 * User control with one brush-typed dependency property, defaulting to null, that makes itself its
 * own data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeRix
{
    /// <summary>
    /// Interaction logic for WarmUpProgressBar.xaml
    /// </summary>
    public partial class WarmUpProgressBar : UserControl
    {
        public static readonly DependencyProperty ProgressBarColourProperty =
            DependencyProperty.Register("ProgressBarColour", typeof(Brush), typeof(WarmUpProgressBar), new PropertyMetadata(null));

        public Brush ProgressBarColour
        {
            get { return (Brush)GetValue(ProgressBarColourProperty); }
            set { SetValue(ProgressBarColourProperty, value); }
        }

        public WarmUpProgressBar()
        {
            InitializeComponent();

            // Replaces any inherited data context, so bindings without an explicit source resolve
            // against this control's own properties, such as ProgressBarColour.
            this.DataContext = this;
        }
    }
}
