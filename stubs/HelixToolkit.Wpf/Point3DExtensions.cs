// Stand-in for HelixToolkit.Wpf's Point3DExtensions (not served by any registry here).
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Point3DExtensions
    {
        public static double DistanceTo(this Point3D p1, Point3D p2)
        {
            return (p2 - p1).Length;
        }
    }
}
