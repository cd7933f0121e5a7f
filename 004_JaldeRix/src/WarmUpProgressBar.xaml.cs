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
        public Brush ProgressBarColour
        {
            get;
            set;
        }

        /// <summary>
        /// Binds to itself, so the XAML can bind straight to ProgressBarColour.
        /// </summary>
        public WarmUpProgressBar()
        {
            InitializeComponent();

            this.DataContext = this;
        }
    }
}
