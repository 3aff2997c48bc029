/*
 * Extension helpers that flatten 3D content. They wrap a visual tree as one model group and a
 * model as a visual, and merge all meshes of a group into one welded mesh in the group's space.
 * FindNearestIndex picks the mesh vertex closest to the first hit under a viewport point on a
 * given visual type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public static class Model3DHelper
    {
        /// <summary>
        /// The visual's content and its children's, with their transforms, as one group.
        /// </summary>
        public static Model3DGroup VisualToModel3DGroup(this ModelVisual3D visual)
        {
            // The visual's transform moves onto the group so the group stands where the visual
            // did; each child becomes a nested group carrying its own transform.
            var group = new Model3DGroup { Transform = visual.Transform };
            if (visual.Content != null)
                group.Children.Add(visual.Content);
            // Only ModelVisual3D children are gathered; any other Visual3D child is left out.
            foreach (var child in visual.Children)
            {
                var childVisual = child as ModelVisual3D;
                if (childVisual != null)
                    group.Children.Add(childVisual.VisualToModel3DGroup());
            }
            return group;
        }

        /// <summary>
        /// A visual whose content is the model as a group.
        /// </summary>
        public static ModelVisual3D VisualToModel3DGroup(this Model3D model)
        {
            // A model that is already a group is used as it is rather than wrapped again.
            var group = model as Model3DGroup ?? new Model3DGroup { Children = { model } };
            return new ModelVisual3D { Content = group };
        }

        /// <summary>
        /// The meshes of the group as one mesh in the group's space: equal vertices merged, degenerate triangles dropped.
        /// Null when the group holds no triangle.
        /// </summary>
        public static MeshGeometry3D GetFixedMesh(this Model3DGroup group)
        {
            var mesh = new MeshGeometry3D();
            // Vertices merge only when their transformed coordinates are exactly equal; nearly
            // equal points stay separate.
            var indices = new Dictionary<Point3D, int>();
            AddFixedTriangles(group, Matrix3D.Identity, mesh, indices);
            return mesh.TriangleIndices.Count == 0 ? null : mesh;
        }

        private static void AddFixedTriangles(Model3D model, Matrix3D parentMatrix, MeshGeometry3D mesh, Dictionary<Point3D, int> indices)
        {
            // The child's transform goes on the left, so in WPF's row-vector order it is applied
            // before the parent's: a child shift of x + 1 under a parent scale of 2 takes the
            // origin to 1, then to 2.
            var matrix = model.Transform == null ? parentMatrix : model.Transform.Value * parentMatrix;
            var group = model as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                    AddFixedTriangles(child, matrix, mesh, indices);
                return;
            }
            var source = (model as GeometryModel3D)?.Geometry as MeshGeometry3D;
            if (source == null)
                return;
            // A mesh without TriangleIndices is read as consecutive position triples, and leftover
            // entries are skipped, as in Exporter.
            var count = source.TriangleIndices.Count > 0 ? source.TriangleIndices.Count : source.Positions.Count;
            for (var i = 0; i + 2 < count; i += 3)
            {
                var triangle = new int[3];
                for (var k = 0; k < 3; k++)
                {
                    var position = source.Positions[source.TriangleIndices.Count > 0 ? source.TriangleIndices[i + k] : i + k];
                    position = matrix.Transform(position);
                    int index;
                    if (!indices.TryGetValue(position, out index))
                    {
                        index = mesh.Positions.Count;
                        indices.Add(position, index);
                        mesh.Positions.Add(position);
                    }
                    triangle[k] = index;
                }
                // Welding can make two corners of a triangle share an index; such collapsed
                // triangles are left out.
                if (triangle[0] == triangle[1] || triangle[1] == triangle[2] || triangle[0] == triangle[2])
                    continue;
                mesh.TriangleIndices.Add(triangle[0]);
                mesh.TriangleIndices.Add(triangle[1]);
                mesh.TriangleIndices.Add(triangle[2]);
            }
        }

        /// <summary>
        /// The mesh vertex nearest to the first hit, at the given viewport position, on a visual of type T.
        /// </summary>
        public static int? FindNearestIndex<T>(this Viewport3D viewport, Point position, out Point3D point,
            out RayMeshGeometry3DHitTestResult hit) where T : Visual3D
        {
            RayMeshGeometry3DHitTestResult found = null;
            // 3D hit results come nearest first; hits on visuals that are not T are passed over,
            // so the first T hit behind them is taken.
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                var rayHit = result as RayMeshGeometry3DHitTestResult;
                if (rayHit == null || !(rayHit.VisualHit is T))
                    return HitTestResultBehavior.Continue;
                found = rayHit;
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(position));

            // When nothing is hit, hit is null, point is the origin and the method returns null.
            hit = found;
            point = found?.PointHit ?? new Point3D();
            if (found == null)
                return null;
            // The barycentric weights show which corner the hit lies closest to; ties go to the
            // lower corner, so weights 0.4, 0.4 and 0.2 give VertexIndex1, an index into the hit
            // mesh's positions.
            if (found.VertexWeight1 >= found.VertexWeight2 && found.VertexWeight1 >= found.VertexWeight3)
                return found.VertexIndex1;
            return found.VertexWeight2 >= found.VertexWeight3 ? found.VertexIndex2 : found.VertexIndex3;
        }
    }
}
