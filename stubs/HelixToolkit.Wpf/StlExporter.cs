// Stand-in for HelixToolkit.Wpf's StlExporter (not served by any registry here): writes visuals as binary STL.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class StlExporter
    {
        public void Export(Viewport3D viewport, Stream stream)
        {
            var triangles = new List<Point3D>();
            foreach (var visual in viewport.Children)
            {
                Collect(visual, Matrix3D.Identity, triangles);
            }

            Write(triangles, stream);
        }

        public void Export(Visual3D visual, Stream stream)
        {
            var triangles = new List<Point3D>();
            Collect(visual, Matrix3D.Identity, triangles);
            Write(triangles, stream);
        }

        public void ExportModelVisual3DG(string path, IEnumerable<ModelVisual3D> visuals)
        {
            var triangles = new List<Point3D>();
            foreach (var visual in visuals)
            {
                Collect(visual, Matrix3D.Identity, triangles);
            }

            using (var stream = File.Create(path))
            {
                Write(triangles, stream);
            }
        }

        private static void Collect(Visual3D visual, Matrix3D parent, List<Point3D> triangles)
        {
            var matrix = (visual.Transform ?? Transform3D.Identity).Value * parent;
            var modelVisual = visual as ModelVisual3D;
            if (modelVisual != null && modelVisual.Content != null)
            {
                Collect(modelVisual.Content, matrix, triangles);
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual3D;
                if (child != null)
                {
                    Collect(child, matrix, triangles);
                }
            }
        }

        private static void Collect(Model3D model, Matrix3D parent, List<Point3D> triangles)
        {
            var matrix = (model.Transform ?? Transform3D.Identity).Value * parent;
            var group = model as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    Collect(child, matrix, triangles);
                }
            }

            var mesh = (model as GeometryModel3D)?.Geometry as MeshGeometry3D;
            if (mesh != null)
            {
                foreach (int index in MeshGeometryHelper.Indices(mesh))
                {
                    triangles.Add(matrix.Transform(mesh.Positions[index]));
                }
            }
        }

        private static void Write(List<Point3D> triangles, Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(new byte[80]);
                writer.Write((uint)(triangles.Count / 3));
                for (int i = 0; i + 2 < triangles.Count; i += 3)
                {
                    var normal = Vector3D.CrossProduct(triangles[i + 1] - triangles[i], triangles[i + 2] - triangles[i]);
                    normal.Normalize();
                    WriteVector(writer, normal.X, normal.Y, normal.Z);
                    for (int v = 0; v < 3; v++)
                    {
                        WriteVector(writer, triangles[i + v].X, triangles[i + v].Y, triangles[i + v].Z);
                    }

                    writer.Write((ushort)0);
                }
            }
        }

        private static void WriteVector(BinaryWriter writer, double x, double y, double z)
        {
            writer.Write(double.IsNaN(x) ? 0f : (float)x);
            writer.Write(double.IsNaN(y) ? 0f : (float)y);
            writer.Write(double.IsNaN(z) ? 0f : (float)z);
        }
    }
}
