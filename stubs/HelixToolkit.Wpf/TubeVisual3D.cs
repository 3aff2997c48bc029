// Stand-in for HelixToolkit.Wpf's TubeVisual3D (not served by any registry here): a round tube along a path.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class TubeVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path", typeof(Point3DCollection), typeof(TubeVisual3D), new PropertyMetadata(null, GeometryChanged));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(TubeVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public Point3DCollection Path
        {
            get { return (Point3DCollection)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder();
            if (Path != null)
            {
                // This stub fixes twelve divisions and an open path, while the real class takes
                // them from its ThetaDiv and IsPathClosed properties.
                builder.AddTube(Path, Diameter, 12, false);
            }

            return builder.ToMesh();
        }
    }
}
