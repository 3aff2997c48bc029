/*
 * Geometry, camera, transform and HTTP helpers for the 3D viewer. They build a case's local folder
 * path, frame the camera on a bounding box, and copy transforms or interpolate between two of
 * them. Other helpers cap a mesh cut by a plane by triangulating the cut contour, and list the
 * border edges of an open mesh. One posts JSON without awaiting and reports the result in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Controls;
using TriangleNet.Geometry;
using DalreMex.Modeling;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace DalreMex.Helpers {
    public static class GalronexHelpers {
        /// <summary>
        /// The local folder of the given kind for a case: the case files are kept in %TEMP%\AViewer\&lt;caseid&gt;.
        /// </summary>
        public static string GetFolderLocation(GalronexFolderTypes type, int caseId) {
            // The folder kind is not part of the path, so every kind resolves to the same
            // directory; for example, case 42 gives `<temp>\AViewer\42`.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AViewer", caseId.ToString());
        }

        /// <summary>
        /// Frames the camera on the centre of `bounds`, passing Helix `CameraHelper` a diagonal of
        /// the box height divided by 1.3; for example, a `SizeY` of 13 gives a diagonal of 10.
        /// </summary>
        public static void ZoomExtents(ProjectionCamera camera, Viewport3D viewport, Rect3D bounds, double animationTime = 0, double? size = null) {
            var modelMidPoint = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            var center = bounds.Location + modelMidPoint * 0.5;
            var diagonal = bounds.SizeY / 1.3;
            if (size != null) {
                // An explicit `size` replaces the box height in the diagonal, but the centre still
                // comes from `bounds`.
                diagonal = (double)(size / 1.3);
            }
            CameraHelper.ZoomExtents(camera, viewport, center, diagonal, animationTime);
        }

        /// <summary>
        /// Builds a new group holding one `MatrixTransform3D` of `t`'s current combined value, so
        /// later edits to `t`'s children do not reach the copy.
        /// </summary>
        public static Transform3DGroup ReNew(this Transform3DGroup t) {
            var transform3DGroup = new Transform3DGroup();
            transform3DGroup.Children.Add(new MatrixTransform3D(t.Value));
            return transform3DGroup;
        }

        /// <summary>
        /// Caps a plane cut. It finds where `meshOrig` crosses the plane, keeps the contour with
        /// the most points, and triangulates it with Triangle.NET. It then appends the result to a
        /// copy of `meshCut`'s positions and indices. Returns null when the plane yields no
        /// contour.
        /// </summary>
        public static MeshGeometry3D MeshPlaneCut(this MeshGeometry3D meshCut, MeshGeometry3D meshOrig, Plane3D plane) {
            var segments = MeshGeometryHelper.GetContourSegments(meshOrig, plane.Position, plane.Normal).ToList();
            var meshpoints =
                MeshGeometryHelper.CombineSegments(segments, 1e-6).ToList().OrderByDescending(x => x.Count).FirstOrDefault();
            if (meshpoints == null) return null;
            var geometry = new InputGeometry(meshpoints.Count);
            foreach (var point in meshpoints) {
                // Triangulation works in 2D on X and Z only; the full 3D points are recovered
                // later by index into `meshpoints`.
                geometry.AddPoint(point.X, point.Z);
            }
            var segment = 0;
            foreach (var i in meshpoints)
            {
                // Links each point to the next and the last back to the first; for 4 points this
                // adds (0,1), (1,2), (2,3), (3,0).
                geometry.AddSegment(segment, ++segment % meshpoints.Count);
            }

            var meshbuilder = new MeshBuilder(false, false);
            meshbuilder.Append(meshCut.Positions, meshCut.TriangleIndices, null, null);
            try {
                var mesh = new TriangleNet.Mesh();
                // Triangulation runs on a worker task and is given 5 seconds; on timeout a
                // `TimeoutException` is thrown into the catch below.
                var task = TaskEx.Run(() =>
                {
                    mesh.Triangulate(geometry);
                });

                if (!task.Wait(new System.TimeSpan(0, 0, 5))) throw new TimeoutException();
                foreach (var triangle in mesh.Triangles)
                {
                    // Triangle vertex indices are looked up in `meshpoints`, which matches the
                    // order the points were added to `geometry`.
                    var d1 = meshpoints[triangle.P0];
                    var d2 = meshpoints[triangle.P1];
                    var d3 = meshpoints[triangle.P2];
                    meshbuilder.AddTriangle(d1, d2, d3);
                }
            } catch (Exception) {
                // On any failure (timeout, triangulation error or a bad index), the contour is
                // added as a single polygon instead.
                meshbuilder.AddPolygon(meshpoints);
            }
            

            return meshbuilder.ToMesh(false);
        }

        /// <summary>
        /// Reads positions as a non-indexed mesh, treating each run of three consecutive positions
        /// as one triangle and ignoring `TriangleIndices`. Edges that occur once across all
        /// triangles are yielded as border edges, two points per edge.
        /// </summary>
        public static IEnumerable<Point3D> GetOpenMeshEdges(this MeshGeometry3D openMeshGeometry3D) {
            var triangles = new List<ToothGalronexVisual3D.Arista>();
            for (int i = 0; i < openMeshGeometry3D.Positions.Count; i = i + 3) {
                // Skips one or two leftover positions that cannot form a full triangle.
                if (openMeshGeometry3D.Positions.Count - 1 >= i + 2) {
                    var triangle = new ToothGalronexVisual3D.Triangle(openMeshGeometry3D.Positions[i], openMeshGeometry3D.Positions[i + 1], openMeshGeometry3D.Positions[i + 2]);
                    triangles.AddRange(triangle.Aristas);
                }
            }

            var borderSegments = triangles.GroupBy(x => new { x.V1, x.V2 }).Where(g => g.Count() == 1).Select(g => g.Key).ToList();

            foreach (var border in borderSegments) {
                yield return border.V1;
                yield return border.V2;
            }
        }
        /// <summary>
        /// Fire-and-forget: returns void, so callers cannot await the post. A null client sends
        /// nothing. The body is JSON encoded as UTF-16. A non-success status or a failed request
        /// ends in a message box with the error text.
        /// </summary>
        public static void PostJsonAsync<T>(this HttpClient client, string url, T item, bool showCompletedMessage = true) {
            var json = JsonConvert.SerializeObject(item);
            var stringContent = new StringContent(json, Encoding.Unicode, "application/json");
            client?.PostAsync(url, stringContent).ContinueWith(postTask => {
                try
                {
                    postTask.Result.EnsureSuccessStatusCode();
                    if (showCompletedMessage)
                    {
                        System.Windows.Forms.MessageBox.Show("Completed");
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            });
        }
        /// <summary>
        /// Linear interpolation from `d1` to `d2`: with `d1`=2, `d2`=10, `totalPages`=4 and
        /// `page`=1 it returns 8/4×1+2=4. Page 0 gives `d1` and page `totalPages` gives `d2`.
        /// </summary>
        public static double PageDouble(double d1, double d2, double totalPages, double page)
        {
            return (d2 - d1) / totalPages * page + d1;
        }
        /// <summary>
        /// Interpolates each of the 16 matrix elements separately between `t1` and `t2` at
        /// `section`/`totalSections`, and returns a single `MatrixTransform3D` rather than a group.
        /// </summary>
        public static Transform3D GetDividedTransform3DGroup(Transform3D t1, Transform3D t2, double totalSections, double section)
        {
            var mtt3d = new MatrixTransform3D();
            var m3d = new Matrix3D();
            var ret = mtt3d;
            // `OffsetX`/`Y`/`Z` are the matrix's fourth-row elements, so together with the `M`
            // fields all 16 entries are set.
            m3d.OffsetX = PageDouble(t1.Value.OffsetX, t2.Value.OffsetX, totalSections, section);
            m3d.OffsetY = PageDouble(t1.Value.OffsetY, t2.Value.OffsetY, totalSections, section);
            m3d.OffsetZ = PageDouble(t1.Value.OffsetZ, t2.Value.OffsetZ, totalSections, section);
            m3d.M11 = PageDouble(t1.Value.M11, t2.Value.M11, totalSections, section);
            m3d.M12 = PageDouble(t1.Value.M12, t2.Value.M12, totalSections, section);
            m3d.M13 = PageDouble(t1.Value.M13, t2.Value.M13, totalSections, section);
            m3d.M14 = PageDouble(t1.Value.M14, t2.Value.M14, totalSections, section);
            m3d.M21 = PageDouble(t1.Value.M21, t2.Value.M21, totalSections, section);
            m3d.M22 = PageDouble(t1.Value.M22, t2.Value.M22, totalSections, section);
            m3d.M23 = PageDouble(t1.Value.M23, t2.Value.M23, totalSections, section);
            m3d.M24 = PageDouble(t1.Value.M24, t2.Value.M24, totalSections, section);
            m3d.M31 = PageDouble(t1.Value.M31, t2.Value.M31, totalSections, section);
            m3d.M32 = PageDouble(t1.Value.M32, t2.Value.M32, totalSections, section);
            m3d.M33 = PageDouble(t1.Value.M33, t2.Value.M33, totalSections, section);
            m3d.M34 = PageDouble(t1.Value.M34, t2.Value.M34, totalSections, section);
            m3d.M44 = PageDouble(t1.Value.M44, t2.Value.M44, totalSections, section);
            ret.Matrix = m3d;
            return ret;
        }
    }
}
