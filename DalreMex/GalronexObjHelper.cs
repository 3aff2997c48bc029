/*
 * Parses the v and f lines of an OBJ file into a Model3DGroup and passes it with the arch to
 * StlHelper.Load, which builds the TheModel. Vertices are gathered in one list for the whole file,
 * as OBJ numbers them. Each object or group gets its own white, two-sided mesh holding only the
 * vertices its faces use. Lines of any other kind, such as normals, texture coordinates or
 * comments, fall through the switch and are ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// Loads the Wavefront OBJ model of one arch as a TheModel, like StlHelper does for STL files.
    /// </summary>
    public static class GalronexObjHelper
    {
        public static TheModel Load(string path, TheModel.Arches arch)
        {
            return StlHelper.Load(path, arch, Read(path, MaterialHelper.CreateMaterial(Colors.White)));
        }

        // One GeometryModel3D per object or group ("o"/"g") of the file; polygons are split into triangle fans.
        private static Model3DGroup Read(string path, Material material)
        {
            var group = new Model3DGroup();
            var vertices = new List<Point3D>();
            MeshGeometry3D mesh = null;
            // Maps a zero-based file vertex index to its position in the current mesh; it is
            // cleared for each new mesh so indices never point into an earlier one.
            var indexOf = new Dictionary<int, int>();

            foreach (var rawLine in File.ReadLines(path))
            {
                var parts = rawLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;

                switch (parts[0])
                {
                    case "v":
                        vertices.Add(new Point3D(
                            double.Parse(parts[1], CultureInfo.InvariantCulture),
                            double.Parse(parts[2], CultureInfo.InvariantCulture),
                            double.Parse(parts[3], CultureInfo.InvariantCulture)));
                        break;
                    case "o":
                    case "g":
                        // Only drops the current mesh; the next face starts a new one, so an
                        // object or group without faces adds no empty model.
                        mesh = null;
                        break;
                    case "f":
                        if (mesh == null)
                        {
                            mesh = new MeshGeometry3D();
                            indexOf.Clear();
                            // The back material matches the front, so faces show from either side
                            // whatever their winding.
                            group.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });
                        }

                        var face = new List<int>();
                        for (int i = 1; i < parts.Length; i++)
                        {
                            // Only the vertex number before the first slash is used; texture and
                            // normal references are ignored.
                            var v = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                            // OBJ numbers from 1, and negative numbers count back from the last
                            // vertex read: with 10 vertices read, 3 becomes 2 and -1 becomes 9.
                            v = v < 0 ? vertices.Count + v : v - 1;
                            int index;
                            if (!indexOf.TryGetValue(v, out index))
                            {
                                index = mesh.Positions.Count;
                                mesh.Positions.Add(vertices[v]);
                                indexOf[v] = index;
                            }
                            face.Add(index);
                        }

                        // Polygons become a fan around the first corner: corners a, b, c, d give
                        // triangles a-b-c and a-c-d; a face with fewer than three corners adds
                        // none.
                        for (int i = 1; i + 1 < face.Count; i++)
                        {
                            mesh.TriangleIndices.Add(face[0]);
                            mesh.TriangleIndices.Add(face[i]);
                            mesh.TriangleIndices.Add(face[i + 1]);
                        }
                        break;
                }
            }

            return group;
        }
    }
}
