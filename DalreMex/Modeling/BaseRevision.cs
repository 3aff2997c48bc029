/*
 * Holds a cut point and an optional base tag transform.
 */
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class BaseRevision
    {
        public Point3D CutPoint { get; set; }
        public Matrix3D? BaseTagTransform { get; set; }
    }
}
