// Stand-in for HelixToolkit.Wpf's ArrowVisual3D (not served by any registry here): a shaft with a cone head from Point1 to Point2.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class ArrowVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register(
            "Point1", typeof(Point3D), typeof(ArrowVisual3D), new PropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty Point2Property = DependencyProperty.Register(
            "Point2", typeof(Point3D), typeof(ArrowVisual3D), new PropertyMetadata(new Point3D(0, 0, 10), GeometryChanged));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(ArrowVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public Point3D Point1
        {
            get { return (Point3D)GetValue(Point1Property); }
            set { SetValue(Point1Property, value); }
        }

        public Point3D Point2
        {
            get { return (Point3D)GetValue(Point2Property); }
            set { SetValue(Point2Property, value); }
        }

        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder();
            // This stub fixes the head length at 3 and the division count at 18. HelixToolkit's
            // ArrowVisual3D exposes both as the HeadLength and ThetaDiv properties.
            builder.AddArrow(Point1, Point2, Diameter, 3, 18);
            return builder.ToMesh();
        }
    }
}
