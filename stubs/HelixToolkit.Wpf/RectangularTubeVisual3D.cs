// Stand-in for the RectangularTubeVisual3D of the project's HelixToolkit.Wpf build (not served here): a rectangular tube along a path.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class RectangularTubeVisual3D : TubeVisual3D
    {
        private readonly double width;
        private readonly double height;

        public RectangularTubeVisual3D(double width, double height)
        {
            this.width = width;
            this.height = height;
            UpdateModel();
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder();
            if (Path != null)
            {
                builder.AddSweep(Path, new[] { new Point(width / 2, height / 2), new Point(-width / 2, height / 2), new Point(-width / 2, -height / 2), new Point(width / 2, -height / 2) }, false);
            }

            return builder.ToMesh();
        }
    }
}
