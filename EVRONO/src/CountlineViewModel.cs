using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using PeopleCounterModel;
using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// One count line on the ground plane; the DataContext of its CountlineControl. The control
    /// edits the model's points in place.
    /// </summary>
    public class CountlineViewModel : ViewModelBase
    {
        /// <summary>
        /// The count line.
        /// </summary>
        private readonly IndividualCountLineModel model;

        /// <summary>
        /// Initializes a new instance of the CountlineViewModel class.
        /// </summary>
        /// <param name="model">The count line</param>
        internal CountlineViewModel(IndividualCountLineModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Gets the points of the line, in order; the line counts in the direction of its normals.
        /// </summary>
        public ObservableCollection<Point> CountlinePoints
        {
            get
            {
                return this.model.CountlinePoints;
            }
        }

        /// <summary>
        /// Gets the name of the line.
        /// </summary>
        public string Name
        {
            get
            {
                return this.model.Name;
            }
        }

        /// <summary>
        /// Gets the colour the line is drawn in, the same as its row in the registers list.
        /// </summary>
        public Brush CountlineColour
        {
            get
            {
                return RegisterModel.LineColours[this.model.Index % RegisterModel.LineColours.Length];
            }
        }

        /// <summary>
        /// Gets the count line.
        /// </summary>
        internal IndividualCountLineModel Model
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        /// Reverses the line's points, so it counts in the other direction.
        /// </summary>
        internal void Flip()
        {
            this.model.Flip();
        }

        /// <summary>
        /// Straightens the line to its first and last points.
        /// </summary>
        internal void Reset()
        {
            this.model.Reset();
        }
    }
}
