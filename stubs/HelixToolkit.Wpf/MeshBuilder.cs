// Stand-in for HelixToolkit.Wpf's MeshBuilder (not served by any registry here): tessellates shapes into a MeshGeometry3D.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly Int32Collection triangleIndices = new Int32Collection();
        private readonly Vector3DCollection normals;
        private readonly PointCollection textureCoordinates;

        /// <summary>
        /// By default this stub builds normals but no texture coordinates, whereas HelixToolkit's
        /// parameterless MeshBuilder builds both.
        /// </summary>
        public MeshBuilder()
            : this(true, false)
        {
        }

        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
        {
            if (generateNormals)
            {
                normals = new Vector3DCollection();
            }

            if (generateTextureCoordinates)
            {
                textureCoordinates = new PointCollection();
            }
        }

        public void AddSphere(Point3D center, double radius, int thetaDiv, int phiDiv)
        {
            AddEllipsoid(center, radius, radius, radius, thetaDiv, phiDiv);
        }

        public void AddEllipsoid(Point3D center, double radiusX, double radiusY, double radiusZ, int thetaDiv, int phiDiv)
        {
            int first = positions.Count;
            for (int i = 0; i <= phiDiv; i++)
            {
                double phi = Math.PI * i / phiDiv;
                for (int j = 0; j <= thetaDiv; j++)
                {
                    double theta = 2 * Math.PI * j / thetaDiv;
                    var d = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi));
                    var n = new Vector3D(d.X / radiusX, d.Y / radiusY, d.Z / radiusZ);
                    n.Normalize();
                    AddVertex(center + new Vector3D(d.X * radiusX, d.Y * radiusY, d.Z * radiusZ), n);
                }
            }

            AddGrid(first, phiDiv + 1, thetaDiv + 1, true);
        }

        public void AddBox(Point3D center, double xLength, double yLength, double zLength)
        {
            AddBox(new Rect3D(center.X - xLength / 2, center.Y - yLength / 2, center.Z - zLength / 2, xLength, yLength, zLength));
        }

        public void AddBox(Rect3D rectangle)
        {
            Func<int, int, int, Point3D> p = (i, j, k) => new Point3D(
                rectangle.X + i * rectangle.SizeX, rectangle.Y + j * rectangle.SizeY, rectangle.Z + k * rectangle.SizeZ);
            AddQuad(p(0, 0, 0), p(0, 0, 1), p(0, 1, 1), p(0, 1, 0));
            AddQuad(p(1, 0, 0), p(1, 1, 0), p(1, 1, 1), p(1, 0, 1));
            AddQuad(p(0, 0, 0), p(1, 0, 0), p(1, 0, 1), p(0, 0, 1));
            AddQuad(p(0, 1, 0), p(0, 1, 1), p(1, 1, 1), p(1, 1, 0));
            AddQuad(p(0, 0, 0), p(0, 1, 0), p(1, 1, 0), p(1, 0, 0));
            AddQuad(p(0, 0, 1), p(1, 0, 1), p(1, 1, 1), p(0, 1, 1));
        }

        public void AddBoundingBox(Rect3D boundingBox, double diameter)
        {
            var c = new Point3D[8];
            for (int i = 0; i < 8; i++)
            {
                c[i] = new Point3D(
                    boundingBox.X + (i & 1) * boundingBox.SizeX,
                    boundingBox.Y + (i >> 1 & 1) * boundingBox.SizeY,
                    boundingBox.Z + (i >> 2 & 1) * boundingBox.SizeZ);
            }

            for (int i = 0; i < 8; i++)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) == 0)
                    {
                        AddTube(new[] { c[i], c[i | bit] }, diameter, 10, false);
                    }
                }
            }
        }

        public void AddTube(IList<Point3D> path, double diameter, int thetaDiv, bool isTubeClosed)
        {
            var section = new List<Point>();
            for (int i = 0; i < thetaDiv; i++)
            {
                double a = 2 * Math.PI * i / thetaDiv;
                section.Add(new Point(Math.Cos(a) * diameter / 2, Math.Sin(a) * diameter / 2));
            }

            AddSweep(path, section, isTubeClosed);
        }

        internal void AddSweep(IList<Point3D> path, IList<Point> section, bool isClosed)
        {
            int n = path.Count;
            if (n < 2)
            {
                return;
            }

            int first = positions.Count;
            Vector3D normal = default(Vector3D);
            for (int i = 0; i < n; i++)
            {
                var prev = i > 0 ? path[i - 1] : (isClosed ? path[n - 1] : path[i]);
                var next = i < n - 1 ? path[i + 1] : (isClosed ? path[0] : path[i]);
                var forward = next - path[i];
                var backward = path[i] - prev;
                forward.Normalize();
                backward.Normalize();
                var tangent = (forward.Length > 0 ? forward : default(Vector3D)) + (backward.Length > 0 ? backward : default(Vector3D));
                tangent.Normalize();
                if (i == 0)
                {
                    normal = FindPerpendicular(tangent);
                }
                else
                {
                    normal = normal - tangent * Vector3D.DotProduct(normal, tangent);
                    normal.Normalize();
                }

                var binormal = Vector3D.CrossProduct(tangent, normal);
                foreach (var s in section)
                {
                    var radial = normal * s.X + binormal * s.Y;
                    var rn = radial;
                    rn.Normalize();
                    AddVertex(path[i] + radial, rn);
                }

                AddVertex(path[i] + normal * section[0].X + binormal * section[0].Y, Normalized(normal * section[0].X + binormal * section[0].Y));
            }

            AddGrid(first, n, section.Count + 1, false);
            if (isClosed)
            {
                int last = first + (n - 1) * (section.Count + 1);
                for (int j = 0; j < section.Count; j++)
                {
                    AddTriangleIndices(last + j, last + j + 1, first + j + 1);
                    AddTriangleIndices(last + j, first + j + 1, first + j);
                }
            }
        }

        public void AddArrow(Point3D point1, Point3D point2, double diameter, double headLength, int thetaDiv)
        {
            var dir = point2 - point1;
            double length = dir.Length;
            double head = Math.Min(diameter * headLength, length);
            dir.Normalize();
            AddCone(point1, dir, diameter / 2, diameter / 2, length - head, true, false, thetaDiv);
            AddCone(point1 + dir * (length - head), dir, diameter, 0, head, true, false, thetaDiv);
        }

        public void AddCone(Point3D origin, Point3D apex, double baseRadius, bool baseCap, int thetaDiv)
        {
            var dir = apex - origin;
            double height = dir.Length;
            dir.Normalize();
            AddCone(origin, dir, baseRadius, 0, height, baseCap, false, thetaDiv);
        }

        /// <summary>
        /// This overload is internal here, whereas the real MeshBuilder offers it publicly.
        /// </summary>
        internal void AddCone(Point3D origin, Vector3D direction, double baseRadius, double topRadius, double height, bool baseCap, bool topCap, int thetaDiv)
        {
            if (height <= 0 || direction.Length == 0)
            {
                return;
            }

            var u = FindPerpendicular(direction);
            var v = Vector3D.CrossProduct(direction, u);
            var top = origin + direction * height;
            double slope = (baseRadius - topRadius) / height;
            for (int i = 0; i < thetaDiv; i++)
            {
                double a0 = 2 * Math.PI * i / thetaDiv, a1 = 2 * Math.PI * (i + 1) / thetaDiv;
                var r0 = u * Math.Cos(a0) + v * Math.Sin(a0);
                var r1 = u * Math.Cos(a1) + v * Math.Sin(a1);
                int b0 = AddVertex(origin + r0 * baseRadius, Normalized(r0 + direction * slope));
                int b1 = AddVertex(origin + r1 * baseRadius, Normalized(r1 + direction * slope));
                int t0 = AddVertex(top + r0 * topRadius, Normalized(r0 + direction * slope));
                int t1 = AddVertex(top + r1 * topRadius, Normalized(r1 + direction * slope));
                AddTriangleIndices(b0, b1, t1);
                AddTriangleIndices(b0, t1, t0);
                if (baseCap && baseRadius > 0)
                {
                    AddTriangleIndices(AddVertex(origin, -direction), AddVertex(origin + r1 * baseRadius, -direction), AddVertex(origin + r0 * baseRadius, -direction));
                }

                if (topCap && topRadius > 0)
                {
                    AddTriangleIndices(AddVertex(top, direction), AddVertex(top + r0 * topRadius, direction), AddVertex(top + r1 * topRadius, direction));
                }
            }
        }

        public void AddTriangle(Point3D p0, Point3D p1, Point3D p2)
        {
            var n = Normalized(Vector3D.CrossProduct(p1 - p0, p2 - p0));
            AddTriangleIndices(AddVertex(p0, n), AddVertex(p1, n), AddVertex(p2, n));
        }

        private void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            var n = Normalized(Vector3D.CrossProduct(p1 - p0, p3 - p0));
            int i0 = AddVertex(p0, n), i1 = AddVertex(p1, n), i2 = AddVertex(p2, n), i3 = AddVertex(p3, n);
            AddTriangleIndices(i0, i1, i2);
            AddTriangleIndices(i0, i2, i3);
        }

        public void AddPolygon(IList<Point3D> points)
        {
            var pts = points.ToList();
            if (pts.Count > 3 && (pts[0] - pts[pts.Count - 1]).Length < 1e-12)
            {
                pts.RemoveAt(pts.Count - 1);
            }

            if (pts.Count < 3)
            {
                return;
            }

            // Newell's normal of the polygon, then ear clipping in its plane.
            var normal = new Vector3D();
            for (int i = 0; i < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                normal += new Vector3D((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }

            normal.Normalize();
            var u = FindPerpendicular(normal);
            var v = Vector3D.CrossProduct(normal, u);
            var flat = pts.Select(p => new Point(Vector3D.DotProduct((Vector3D)p, u), Vector3D.DotProduct((Vector3D)p, v))).ToList();
            int first = positions.Count;
            foreach (var p in pts)
            {
                AddVertex(p, normal);
            }

            var remaining = Enumerable.Range(0, pts.Count).ToList();
            while (remaining.Count > 3)
            {
                bool clipped = false;
                for (int i = 0; i < remaining.Count && !clipped; i++)
                {
                    int a = remaining[(i + remaining.Count - 1) % remaining.Count], b = remaining[i], c = remaining[(i + 1) % remaining.Count];
                    if (Cross(flat[a], flat[b], flat[c]) <= 0)
                    {
                        continue;
                    }

                    if (remaining.Any(k => k != a && k != b && k != c && InTriangle(flat[k], flat[a], flat[b], flat[c])))
                    {
                        continue;
                    }

                    AddTriangleIndices(first + a, first + b, first + c);
                    remaining.RemoveAt(i);
                    clipped = true;
                }

                if (!clipped)
                {
                    // Degenerate (self-touching) outline: close the rest as a fan.
                    for (int i = 1; i < remaining.Count - 1; i++)
                    {
                        AddTriangleIndices(first + remaining[0], first + remaining[i], first + remaining[i + 1]);
                    }

                    return;
                }
            }

            AddTriangleIndices(first + remaining[0], first + remaining[1], first + remaining[2]);
        }

        public void Append(IList<Point3D> positionsToAppend, IList<int> triangleIndicesToAppend, IList<Vector3D> normalsToAppend, IList<Point> textureCoordinatesToAppend)
        {
            int first = positions.Count;
            var computed = normalsToAppend == null ? new Vector3D[positionsToAppend.Count] : null;
            if (computed != null)
            {
                for (int i = 0; i + 2 < triangleIndicesToAppend.Count; i += 3)
                {
                    int a = triangleIndicesToAppend[i], b = triangleIndicesToAppend[i + 1], c = triangleIndicesToAppend[i + 2];
                    var n = Vector3D.CrossProduct(positionsToAppend[b] - positionsToAppend[a], positionsToAppend[c] - positionsToAppend[a]);
                    computed[a] += n;
                    computed[b] += n;
                    computed[c] += n;
                }
            }

            for (int i = 0; i < positionsToAppend.Count; i++)
            {
                positions.Add(positionsToAppend[i]);
                normals?.Add(normalsToAppend != null ? normalsToAppend[i] : Normalized(computed[i]));
                textureCoordinates?.Add(textureCoordinatesToAppend != null ? textureCoordinatesToAppend[i] : new Point(positionsToAppend[i].X, positionsToAppend[i].Y));
            }

            foreach (int index in triangleIndicesToAppend)
            {
                triangleIndices.Add(first + index);
            }
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = positions.Clone(),
                TriangleIndices = triangleIndices.Clone()
            };
            if (normals != null)
            {
                mesh.Normals = normals.Clone();
            }

            if (textureCoordinates != null)
            {
                mesh.TextureCoordinates = textureCoordinates.Clone();
            }

            if (freeze)
            {
                mesh.Freeze();
            }

            return mesh;
        }

        private int AddVertex(Point3D position, Vector3D normal)
        {
            positions.Add(position);
            normals?.Add(normal);
            // In this stub a vertex's texture coordinate is just its position's X and Y, unlike
            // HelixToolkit, which computes coordinates that suit each shape, such as spherical
            // ones for ellipsoids.
            textureCoordinates?.Add(new Point(position.X, position.Y));
            return positions.Count - 1;
        }

        private void AddTriangleIndices(int a, int b, int c)
        {
            triangleIndices.Add(a);
            triangleIndices.Add(b);
            triangleIndices.Add(c);
        }

        // Rows x columns of vertices starting at index first; quads between neighbouring rows.
        private void AddGrid(int first, int rows, int columns, bool flip)
        {
            for (int i = 0; i < rows - 1; i++)
            {
                for (int j = 0; j < columns - 1; j++)
                {
                    int a = first + i * columns + j, b = a + 1, c = a + columns, d = c + 1;
                    if (flip)
                    {
                        AddTriangleIndices(a, c, d);
                        AddTriangleIndices(a, d, b);
                    }
                    else
                    {
                        AddTriangleIndices(a, b, d);
                        AddTriangleIndices(a, d, c);
                    }
                }
            }
        }

        internal static Vector3D FindPerpendicular(Vector3D n)
        {
            var u = Vector3D.CrossProduct(n, Math.Abs(n.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0));
            u.Normalize();
            return u;
        }

        private static Vector3D Normalized(Vector3D v)
        {
            v.Normalize();
            return v;
        }

        private static double Cross(Point a, Point b, Point c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool InTriangle(Point p, Point a, Point b, Point c)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }
    }
}
