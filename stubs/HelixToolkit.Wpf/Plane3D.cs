// Stand-in for HelixToolkit.Wpf's Plane3D (not served by any registry here): a plane through a point with a normal.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class Plane3D
    {
        public Plane3D(Point3D position, Vector3D normal)
        {
            Position = position;
            Normal = normal;
        }

        public Point3D Position { get; set; }

        public Vector3D Normal { get; set; }
    }
}
