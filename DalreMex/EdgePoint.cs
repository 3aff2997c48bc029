using System.Windows.Media.Media3D;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// The gingival edge point found on a tooth.
    /// </summary>
    public class EdgePoint
    {
        /// <summary>
        /// The point where the gingival edge was found.
        /// </summary>
        public Point3D Point3D { get; set; }

        /// <summary>
        /// The tooth whose surface the point was found on.
        /// </summary>
        public ToothGalronexVisual3D ToothGalronexVisual3D { get; set; }
    }
}
