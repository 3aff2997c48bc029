/*
 * Builds a Model3DGroup from a file that is either a zip archive or a single text entry. The start
 * of each entry's text decides how it is read: [ or { means JSON geometries, < means XML whose Rep
 * elements with a VertexBuffer and Faces become meshes, and anything else is skipped. Every mesh
 * goes through AddMesh, which drops empty meshes and gives the others one material on both sides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using HelixToolkit.Wpf;
using Ionic.Zip;
using Newtonsoft.Json;

namespace DalreMex
{
    /// <summary>
    /// Reads the tessellated 3DXML models of the cloud into one GeometryModel3D per representation (tooth).
    /// The file may be the zipped archive or one of its entries; an entry is either 3DXML
    /// (PolygonalRepType: Faces with triangles/strips/fans and a VertexBuffer) or the JSON list of
    /// geometries the viewer uploads itself (MainWindow.GalronexGeometry).
    /// </summary>
    public class TDXMLReader : ModelReader
    {
        public override Model3DGroup Read(string path)
        {
            var group = new Model3DGroup();
            if (IsZip(path))
            {
                using (var zip = ZipFile.Read(path))
                {
                    // Directory entries are skipped, and so is any entry whose name contains
                    // "manif" in any letter case; the other entries are decoded as UTF-8.
                    foreach (var entry in zip.Entries.Where(p => !p.IsDirectory && !p.FileName.ToLower().Contains("manif")))
                    {
                        using (var stream = new MemoryStream())
                        {
                            entry.Extract(stream);
                            ReadEntry(System.Text.Encoding.UTF8.GetString(stream.ToArray()), group);
                        }
                    }
                }
            }
            else
            {
                // Not a zip, so the whole file is read as one entry.
                ReadEntry(File.ReadAllText(path), group);
            }
            return group;
        }

        private static bool IsZip(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // A zip archive starts with the bytes 'P' and 'K'; a file shorter than two bytes
                // reads -1 and counts as not zipped.
                return stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
            }
        }

        private void ReadEntry(string text, Model3DGroup group)
        {
            // Surrounding whitespace and a leading byte order mark are removed, so the first
            // character can decide the format.
            text = text.Trim().TrimStart('\uFEFF');
            if (text.StartsWith("[") || text.StartsWith("{"))
            {
                // A JSON array holds several geometries, and a single object holds one.
                var geometries = text.StartsWith("[")
                    ? JsonConvert.DeserializeObject<List<MainWindow.GalronexGeometry>>(text)
                    : new List<MainWindow.GalronexGeometry> { JsonConvert.DeserializeObject<MainWindow.GalronexGeometry>(text) };
                foreach (var geometry in geometries)
                {
                    AddMesh(group, new MeshGeometry3D
                    {
                        Positions = geometry.Positions,
                        Normals = geometry.Normals,
                        TriangleIndices = geometry.Triangles
                    });
                }
                return;
            }

            // Text that is neither JSON nor XML adds nothing.
            if (!text.StartsWith("<")) return;
            var document = XDocument.Parse(text);
            // Elements are matched by LocalName, so namespaces in the XML don't matter.
            foreach (var rep in document.Descendants().Where(p => p.Name.LocalName == "Rep"))
            {
                var buffer = rep.Elements().FirstOrDefault(p => p.Name.LocalName == "VertexBuffer");
                var faces = rep.Elements().FirstOrDefault(p => p.Name.LocalName == "Faces");
                // A Rep lacking either child is skipped.
                if (buffer == null || faces == null) continue;

                var mesh = new MeshGeometry3D
                {
                    Positions = new Point3DCollection(ReadTriples(buffer, "Positions").Select(p => new Point3D(p[0], p[1], p[2])))
                };
                var normals = ReadTriples(buffer, "Normals").Select(p => new Vector3D(p[0], p[1], p[2])).ToList();
                // Normals are kept only when there is exactly one per position; otherwise the mesh
                // has none and WPF computes them.
                if (normals.Count == mesh.Positions.Count)
                    mesh.Normals = new Vector3DCollection(normals);

                // All Faces of one Rep add to a single index list, so each Rep becomes one mesh.
                foreach (var face in faces.Elements().Where(p => p.Name.LocalName == "Face"))
                {
                    AddTriangles(mesh.TriangleIndices, (string)face.Attribute("triangles"));
                    AddStrips(mesh.TriangleIndices, (string)face.Attribute("strips"));
                    AddFans(mesh.TriangleIndices, (string)face.Attribute("fans"));
                }
                AddMesh(group, mesh);
            }
        }

        private void AddMesh(Model3DGroup group, MeshGeometry3D mesh)
        {
            // A mesh without positions or triangles is dropped, so a Rep or geometry with nothing
            // to draw adds no child.
            if (mesh.Positions == null || mesh.Positions.Count == 0 || mesh.TriangleIndices.Count == 0) return;
            // ModelReader's DefaultMaterial is used, or white when it is unset; the BackMaterial
            // makes the faces visible from behind too.
            var material = DefaultMaterial ?? MaterialHelper.CreateMaterial(Colors.White);
            group.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });
        }

        private static IEnumerable<double[]> ReadTriples(XElement buffer, string name)
        {
            var element = buffer.Elements().FirstOrDefault(p => p.Name.LocalName == name);
            if (element == null) yield break;
            // Points are separated by commas and their numbers by spaces, so "0 0 0,1 0 0" gives
            // two points; a group without exactly three numbers is dropped.
            foreach (var triple in element.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var values = ParseNumbers(triple).ToArray();
                if (values.Length == 3) yield return values;
            }
        }

        private static IEnumerable<double> ParseNumbers(string text)
        {
            // The invariant culture keeps the decimal point a dot whatever the locale; a token
            // that is not a number throws FormatException.
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(p => double.Parse(p, CultureInfo.InvariantCulture));
        }

        private static IEnumerable<int[]> ReadLists(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Enumerable.Empty<int[]>();
            // Each comma-separated group becomes one index list, and the int cast truncates any
            // fraction.
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(p => ParseNumbers(p).Select(v => (int)v).ToArray());
        }

        private static void AddTriangles(Int32Collection indices, string text)
        {
            var values = ReadLists(text).SelectMany(p => p).ToArray();
            // The lists are flattened and read three at a time; one or two leftover indices are
            // ignored.
            for (var i = 0; i + 2 < values.Length; i += 3)
            {
                indices.Add(values[i]);
                indices.Add(values[i + 1]);
                indices.Add(values[i + 2]);
            }
        }

        private static void AddStrips(Int32Collection indices, string text)
        {
            foreach (var strip in ReadLists(text))
            {
                // A strip 0 1 2 3 gives the triangles (0,1,2) and (1,3,2): odd triangles swap
                // their last two indices to keep the same winding.
                for (var i = 0; i + 2 < strip.Length; i++)
                {
                    var even = i % 2 == 0;
                    indices.Add(strip[i]);
                    indices.Add(even ? strip[i + 1] : strip[i + 2]);
                    indices.Add(even ? strip[i + 2] : strip[i + 1]);
                }
            }
        }

        private static void AddFans(Int32Collection indices, string text)
        {
            foreach (var fan in ReadLists(text))
            {
                // A fan 0 1 2 3 gives (0,1,2) and (0,2,3), each sharing the first index; a fan of
                // fewer than three indices adds nothing.
                for (var i = 1; i + 1 < fan.Length; i++)
                {
                    indices.Add(fan[0]);
                    indices.Add(fan[i]);
                    indices.Add(fan[i + 1]);
                }
            }
        }
    }
}
