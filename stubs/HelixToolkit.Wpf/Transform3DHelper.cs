// Stand-in for HelixToolkit.Wpf's Transform3DHelper (not served by any registry here): chains transforms.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Transform3DHelper
    {
        // t1 applied first, then t2; a missing transform counts as the identity.
        public static Transform3D CombineTransform(this GeneralTransform3D t1, GeneralTransform3D t2)
        {
            var m1 = t1 == null ? Matrix3D.Identity : ((Transform3D)t1).Value;
            var m2 = t2 == null ? Matrix3D.Identity : ((Transform3D)t2).Value;
            return new MatrixTransform3D(m1 * m2);
        }
    }
}
