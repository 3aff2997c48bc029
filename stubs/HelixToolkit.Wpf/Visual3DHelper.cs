// Stand-in for HelixToolkit.Wpf's Visual3DHelper (not served by any registry here): bounds and geometry of visuals.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Visual3DHelper
    {
        public static Rect3D FindBounds(Visual3DCollection children)
        {
            var bounds = Rect3D.Empty;
            foreach (var child in children)
            {
                bounds.Union(FindBounds(child, Transform3D.Identity));
            }

            return bounds;
        }

        // Bounds of all geometry under the visual, its own transform applied, then the given one.
        public static Rect3D FindBounds(this Visual3D visual, Transform3D transform)
        {
            var matrix = (visual.Transform ?? Transform3D.Identity).Value * (transform ?? Transform3D.Identity).Value;
            var bounds = Rect3D.Empty;
            var modelVisual = visual as ModelVisual3D;
            if (modelVisual != null && modelVisual.Content != null)
            {
                AddBounds(modelVisual.Content, matrix, ref bounds);
            }

            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual3D;
                if (child != null)
                {
                    bounds.Union(FindBounds(child, new MatrixTransform3D(matrix)));
                }
            }

            return bounds;
        }

        public static Rect3D FindBounds2(this Visual3D visual, Transform3D transform, IList<Point3D> positions)
        {
            return Bounds(positions, (transform ?? Transform3D.Identity).Value);
        }

        public static GeometryModel3D TransformGeometry(this IList<Point3D> positions, GeneralTransform3D transform)
        {
            var transformed = new Point3DCollection(positions.Count);
            foreach (var p in positions)
            {
                transformed.Add(transform.Transform(p));
            }

            return new GeometryModel3D { Geometry = new MeshGeometry3D { Positions = transformed } };
        }

        private static void AddBounds(Model3D model, Matrix3D parent, ref Rect3D bounds)
        {
            var matrix = (model.Transform ?? Transform3D.Identity).Value * parent;
            var group = model as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    AddBounds(child, matrix, ref bounds);
                }
            }

            var mesh = (model as GeometryModel3D)?.Geometry as MeshGeometry3D;
            if (mesh != null && mesh.Positions != null)
            {
                bounds.Union(Bounds(mesh.Positions, matrix));
            }
        }

        private static Rect3D Bounds(IEnumerable<Point3D> positions, Matrix3D matrix)
        {
            var points = positions.Select(p => matrix.Transform(p)).ToList();
            if (points.Count == 0)
            {
                return Rect3D.Empty;
            }

            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y), minZ = points.Min(p => p.Z);
            return new Rect3D(minX, minY, minZ, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY, points.Max(p => p.Z) - minZ);
        }
    }
}
