// Stand-in for HelixToolkit.Wpf's MeshGeometryHelper (not served by any registry here): cuts meshes by planes and traces their contours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MeshGeometryHelper
    {
        // Keeps the part of the mesh on the side the normal points to; triangles crossing the plane are split.
        public static MeshGeometry3D Cut(MeshGeometry3D mesh, Point3D planePoint, Vector3D planeNormal)
        {
            var source = mesh.Positions;
            var indices = Indices(mesh);
            bool hasNormals = mesh.Normals != null && mesh.Normals.Count == source.Count;
            var distance = source.Select(p => Vector3D.DotProduct(p - planePoint, planeNormal)).ToArray();
            var result = new MeshGeometry3D();
            var positions = new Point3DCollection();
            var normals = new Vector3DCollection();
            var triangles = new Int32Collection();
            var kept = new Dictionary<int, int>();
            var split = new Dictionary<Tuple<int, int>, int>();

            Func<int, int> keep = i =>
            {
                int k;
                if (!kept.TryGetValue(i, out k))
                {
                    k = kept[i] = positions.Count;
                    positions.Add(source[i]);
                    if (hasNormals)
                    {
                        normals.Add(mesh.Normals[i]);
                    }
                }

                return k;
            };
            Func<int, int, int> cross = (a, b) =>
            {
                var key = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
                int k;
                if (!split.TryGetValue(key, out k))
                {
                    double t = distance[key.Item1] / (distance[key.Item1] - distance[key.Item2]);
                    k = split[key] = positions.Count;
                    positions.Add(source[key.Item1] + (source[key.Item2] - source[key.Item1]) * t);
                    if (hasNormals)
                    {
                        normals.Add(mesh.Normals[key.Item1] + (mesh.Normals[key.Item2] - mesh.Normals[key.Item1]) * t);
                    }
                }

                return k;
            };

            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                var tri = new[] { indices[i], indices[i + 1], indices[i + 2] };
                var inside = tri.Select(v => distance[v] >= 0).ToArray();
                int count = inside.Count(x => x);
                if (count == 0)
                {
                    continue;
                }

                if (count == 3)
                {
                    triangles.Add(keep(tri[0]));
                    triangles.Add(keep(tri[1]));
                    triangles.Add(keep(tri[2]));
                    continue;
                }

                // Rotate so that the vertex alone on its side comes first; the winding is kept.
                int lone = Enumerable.Range(0, 3).First(k => inside[k] == (count == 1));
                int a = tri[lone], b = tri[(lone + 1) % 3], c = tri[(lone + 2) % 3];
                if (count == 1)
                {
                    triangles.Add(keep(a));
                    triangles.Add(cross(a, b));
                    triangles.Add(cross(a, c));
                }
                else
                {
                    int ab = cross(a, b), ac = cross(a, c);
                    triangles.Add(ab);
                    triangles.Add(keep(b));
                    triangles.Add(keep(c));
                    triangles.Add(ab);
                    triangles.Add(keep(c));
                    triangles.Add(ac);
                }
            }

            // Texture coordinates are not carried into the cut mesh in this stub, whereas
            // HelixToolkit's Cut interpolates them along with positions and normals.
            result.Positions = positions;
            result.TriangleIndices = triangles;
            if (hasNormals)
            {
                result.Normals = normals;
            }

            return result;
        }

        // The mesh's intersection with the plane, as pairs of segment end points.
        public static IEnumerable<Point3D> GetContourSegments(MeshGeometry3D mesh, Point3D planePoint, Vector3D planeNormal)
        {
            var source = mesh.Positions;
            var indices = Indices(mesh);
            var distance = source.Select(p => Vector3D.DotProduct(p - planePoint, planeNormal)).ToArray();
            var segments = new List<Point3D>();
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                var crossings = new List<Point3D>(2);
                for (int e = 0; e < 3; e++)
                {
                    int a = indices[i + e], b = indices[i + (e + 1) % 3];
                    if ((distance[a] >= 0) != (distance[b] >= 0))
                    {
                        crossings.Add(EdgePoint(source[a], source[b], distance[a], distance[b]));
                    }
                }

                if (crossings.Count == 2)
                {
                    segments.AddRange(crossings);
                }
            }

            return segments;
        }

        // Joins segment pairs whose end points lie within epsilon into polylines.
        public static IEnumerable<IList<Point3D>> CombineSegments(IList<Point3D> segments, double epsilon)
        {
            int count = segments.Count / 2;
            var used = new bool[count];
            double cell = epsilon > 0 ? epsilon : 1e-9;
            Func<Point3D, Tuple<long, long, long>> key = p => Tuple.Create(
                (long)Math.Floor(p.X / cell), (long)Math.Floor(p.Y / cell), (long)Math.Floor(p.Z / cell));
            var grid = new Dictionary<Tuple<long, long, long>, List<int>>();
            for (int i = 0; i < count * 2; i++)
            {
                List<int> list;
                var k = key(segments[i]);
                if (!grid.TryGetValue(k, out list))
                {
                    grid[k] = list = new List<int>();
                }

                list.Add(i);
            }

            Func<Point3D, int> find = p =>
            {
                var k = key(p);
                for (long x = k.Item1 - 1; x <= k.Item1 + 1; x++)
                {
                    for (long y = k.Item2 - 1; y <= k.Item2 + 1; y++)
                    {
                        for (long z = k.Item3 - 1; z <= k.Item3 + 1; z++)
                        {
                            List<int> list;
                            if (grid.TryGetValue(Tuple.Create(x, y, z), out list))
                            {
                                foreach (int end in list)
                                {
                                    if (!used[end / 2] && (segments[end] - p).Length <= epsilon)
                                    {
                                        return end;
                                    }
                                }
                            }
                        }
                    }
                }

                return -1;
            };

            var result = new List<IList<Point3D>>();
            for (int s = 0; s < count; s++)
            {
                if (used[s])
                {
                    continue;
                }

                used[s] = true;
                var line = new List<Point3D> { segments[2 * s], segments[2 * s + 1] };
                for (int end = find(line[line.Count - 1]); end >= 0; end = find(line[line.Count - 1]))
                {
                    used[end / 2] = true;
                    line.Add(segments[end ^ 1]);
                }

                for (int end = find(line[0]); end >= 0; end = find(line[0]))
                {
                    used[end / 2] = true;
                    line.Insert(0, segments[end ^ 1]);
                }

                result.Add(line);
            }

            return result;
        }

        internal static IList<int> Indices(MeshGeometry3D mesh)
        {
            if (mesh.TriangleIndices != null && mesh.TriangleIndices.Count > 0)
            {
                return mesh.TriangleIndices;
            }

            return Enumerable.Range(0, mesh.Positions.Count - mesh.Positions.Count % 3).ToList();
        }

        // Same result whichever triangle reports the shared edge, so contour ends meet exactly.
        private static Point3D EdgePoint(Point3D a, Point3D b, double da, double db)
        {
            if (a.X > b.X || (a.X == b.X && (a.Y > b.Y || (a.Y == b.Y && a.Z > b.Z))))
            {
                return EdgePoint(b, a, db, da);
            }

            return a + (b - a) * (da / (da - db));
        }
    }
}
