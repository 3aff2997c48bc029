// Stand-in for HelixToolkit.Wpf's Viewport3DHelper (not served by any registry here): hit tests and screen/world conversions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Viewport3DHelper
    {
        public class HitResult
        {
            public double Distance { get; set; }

            public Point3D Position { get; set; }

            public Vector3D Normal { get; set; }

            public RayMeshGeometry3DHitTestResult RayHit { get; set; }

            public Visual3D Visual { get; set; }

            public bool Inverse { get; set; }

            public Point3D InitialPoint { get; set; }
        }

        public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point)
        {
            var camera = viewport.Camera as ProjectionCamera;
            Vector3D right, up, look;
            if (camera == null || !GetBasis(camera, out right, out up, out look))
            {
                return new Point(double.NaN, double.NaN);
            }

            double aspect = viewport.ActualWidth / viewport.ActualHeight;
            var v = point - camera.Position;
            double x = Vector3D.DotProduct(v, right), y = Vector3D.DotProduct(v, up), z = Vector3D.DotProduct(v, look);
            double halfWidth = HalfWidth(camera, z);
            double ndcX = x / halfWidth, ndcY = y * aspect / halfWidth;
            return new Point((ndcX + 1) / 2 * viewport.ActualWidth, (1 - ndcY) / 2 * viewport.ActualHeight);
        }

        public static bool Point2DtoPoint3D(Viewport3D viewport, Point pointIn, out Point3D pointNear, out Point3D pointFar)
        {
            pointNear = pointFar = new Point3D();
            var camera = viewport.Camera as ProjectionCamera;
            Vector3D right, up, look;
            if (camera == null || viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0 || !GetBasis(camera, out right, out up, out look))
            {
                return false;
            }

            double aspect = viewport.ActualWidth / viewport.ActualHeight;
            double ndcX = 2 * pointIn.X / viewport.ActualWidth - 1, ndcY = 1 - 2 * pointIn.Y / viewport.ActualHeight;
            double far = double.IsInfinity(camera.FarPlaneDistance) ? 1e5 : camera.FarPlaneDistance;
            if (camera is OrthographicCamera)
            {
                double halfWidth = ((OrthographicCamera)camera).Width / 2;
                var origin = camera.Position + right * (ndcX * halfWidth) + up * (ndcY * halfWidth / aspect);
                pointNear = origin + look * camera.NearPlaneDistance;
                pointFar = origin + look * far;
            }
            else
            {
                double tan = HalfWidth(camera, 1);
                var direction = look + right * (ndcX * tan) + up * (ndcY * tan / aspect);
                pointNear = camera.Position + direction * camera.NearPlaneDistance;
                pointFar = camera.Position + direction * far;
            }

            return true;
        }

        public static Visual3D FindNearestVisual(Viewport3D viewport, Point position)
        {
            return HitTest(viewport, position).Select(h => h.VisualHit).FirstOrDefault();
        }

        public static Point3D? FindNearestPoint(Viewport3D viewport, Point position)
        {
            var hit = HitTest(viewport, position).FirstOrDefault();
            Vector3D normal;
            return hit == null ? (Point3D?)null : WorldPoint(hit, out normal);
        }

        // exclude == false: only hits on visuals of type T count; exclude == true: hits on visuals of type T are skipped.
        public static bool FindNearest<T>(Viewport3D viewport, Point position, out Point3D point, out Vector3D normal,
            out DependencyObject visual, out int faceIndex, out RayMeshGeometry3DHitTestResult hit, bool exclude)
        {
            hit = HitTest(viewport, position).FirstOrDefault(h => (h.VisualHit is T) != exclude);
            point = new Point3D();
            normal = new Vector3D();
            visual = null;
            faceIndex = -1;
            if (hit == null)
            {
                return false;
            }

            point = WorldPoint(hit, out normal);
            visual = hit.VisualHit;
            faceIndex = FaceIndex(hit);
            return true;
        }

        // Mesh hits under the point, nearest first.
        internal static List<RayMeshGeometry3DHitTestResult> HitTest(Viewport3D viewport, Point position)
        {
            var hits = new List<RayMeshGeometry3DHitTestResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                var rayHit = result as RayMeshGeometry3DHitTestResult;
                if (rayHit != null)
                {
                    hits.Add(rayHit);
                }

                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.DistanceToRayOrigin).ToList();
        }

        // The hit point and the face normal in the Viewport3D's space.
        internal static Point3D WorldPoint(RayMeshGeometry3DHitTestResult hit, out Vector3D normal)
        {
            var p = hit.MeshHit.Positions;
            var local = (Point3D)((Vector3D)p[hit.VertexIndex1] * hit.VertexWeight1
                + (Vector3D)p[hit.VertexIndex2] * hit.VertexWeight2 + (Vector3D)p[hit.VertexIndex3] * hit.VertexWeight3);
            var matrix = Matrix3D.Identity;
            var content = (hit.VisualHit as ModelVisual3D)?.Content ?? (hit.VisualHit as ModelUIElement3D)?.Model;
            if (content != null)
            {
                FindModelMatrix(content, hit.ModelHit, Matrix3D.Identity, ref matrix);
            }

            matrix.Append(GetWorldMatrix(hit.VisualHit));
            normal = matrix.Transform(Vector3D.CrossProduct(p[hit.VertexIndex2] - p[hit.VertexIndex1], p[hit.VertexIndex3] - p[hit.VertexIndex1]));
            normal.Normalize();
            return matrix.Transform(local);
        }

        internal static int FaceIndex(RayMeshGeometry3DHitTestResult hit)
        {
            var indices = hit.MeshHit.TriangleIndices;
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                if (indices[i] == hit.VertexIndex1 && indices[i + 1] == hit.VertexIndex2 && indices[i + 2] == hit.VertexIndex3)
                {
                    return i / 3;
                }
            }

            return indices.Count == 0 ? hit.VertexIndex1 / 3 : -1;
        }

        // From the visual's own space (its Transform included) to the Viewport3D's.
        internal static Matrix3D GetWorldMatrix(DependencyObject visual)
        {
            var matrix = Matrix3D.Identity;
            for (var v = visual as Visual3D; v != null; v = VisualTreeHelper.GetParent(v) as Visual3D)
            {
                if (v.Transform != null)
                {
                    matrix.Append(v.Transform.Value);
                }
            }

            return matrix;
        }

        internal static Viewport3D GetViewport(DependencyObject visual)
        {
            while (visual != null && !(visual is Viewport3D))
            {
                visual = visual is Visual3D || visual is Visual ? VisualTreeHelper.GetParent(visual) : null;
            }

            return (Viewport3D)visual;
        }

        internal static bool GetBasis(ProjectionCamera camera, out Vector3D right, out Vector3D up, out Vector3D look)
        {
            look = camera.LookDirection;
            look.Normalize();
            right = Vector3D.CrossProduct(look, camera.UpDirection);
            right.Normalize();
            up = Vector3D.CrossProduct(right, look);
            return !double.IsNaN(right.X) && !double.IsNaN(look.X);
        }

        // Half the width of the view at the given depth in front of the camera.
        internal static double HalfWidth(ProjectionCamera camera, double depth)
        {
            var orthographic = camera as OrthographicCamera;
            if (orthographic != null)
            {
                return orthographic.Width / 2;
            }

            return depth * Math.Tan(((PerspectiveCamera)camera).FieldOfView * Math.PI / 360);
        }

        private static bool FindModelMatrix(Model3D model, Model3D target, Matrix3D parent, ref Matrix3D result)
        {
            var matrix = (model.Transform ?? Transform3D.Identity).Value * parent;
            if (model == target)
            {
                result = matrix;
                return true;
            }

            var group = model as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    if (FindModelMatrix(child, target, matrix, ref result))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
