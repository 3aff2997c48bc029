// Stand-in for HelixToolkit.Wpf's TruncatedConeVisual3D (not served by any registry here): a cone standing on Origin along Normal.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class TruncatedConeVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register(
            "Origin", typeof(Point3D), typeof(TruncatedConeVisual3D), new PropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty NormalProperty = DependencyProperty.Register(
            "Normal", typeof(Vector3D), typeof(TruncatedConeVisual3D), new PropertyMetadata(new Vector3D(0, 0, 1), GeometryChanged));

        public static readonly DependencyProperty BaseRadiusProperty = DependencyProperty.Register(
            "BaseRadius", typeof(double), typeof(TruncatedConeVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
            "Height", typeof(double), typeof(TruncatedConeVisual3D), new PropertyMetadata(2.0, GeometryChanged));

        public Point3D Origin
        {
            get { return (Point3D)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        public Vector3D Normal
        {
            get { return (Vector3D)GetValue(NormalProperty); }
            set { SetValue(NormalProperty, value); }
        }

        public double BaseRadius
        {
            get { return (double)GetValue(BaseRadiusProperty); }
            set { SetValue(BaseRadiusProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder();
            var normal = Normal;
            normal.Normalize();
            // This stub fixes the top radius, caps and 20 divisions, while the real class reads
            // them from its TopRadius, BaseCap, TopCap and ThetaDiv properties.
            builder.AddCone(Origin, normal, BaseRadius, 0, Height, true, false, 20);
            return builder.ToMesh();
        }
    }
}
