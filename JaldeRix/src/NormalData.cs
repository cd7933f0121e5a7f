using System.Windows.Shapes;
using System.Windows.Media;

namespace JaldeRix
{
    //surface normal capturing display control supplementary class
    public class NormalData
    {
        // line normals
        public Line normalLine = new Line();
        /// <summary>
        /// Each NormalData owns its own Line and starts with empty points.
        /// </summary>
        public PointCollection arrowPoints = new PointCollection();
    }
}
