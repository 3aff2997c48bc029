// Stand-in for HelixToolkit.Wpf's StLReader (not served by any registry here): reads ASCII and binary STL files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace HelixToolkit.Wpf
{
    public class StLReader : ModelReader
    {
        private readonly Dispatcher dispatcher;
        private Model3DGroup lastModel;

        public StLReader()
        {
        }

        // The models are made on this dispatcher's thread when one is given.
        public StLReader(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// This stub reads only from a file path, whereas HelixToolkit's model readers also accept
        /// a Stream.
        /// </summary>
        public override Model3DGroup Read(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var solids = IsBinary(bytes) ? ReadBinary(bytes) : ReadAscii(Encoding.ASCII.GetString(bytes));
            Func<Model3DGroup> build = () =>
            {
                var group = new Model3DGroup();
                foreach (var solid in solids)
                {
                    group.Children.Add(ToModel(solid));
                }

                return group;
            };
            lastModel = dispatcher != null ? dispatcher.Invoke(build) : build();
            return lastModel;
        }

        // The last model read.
        public Model3DGroup ToModel3D()
        {
            return lastModel;
        }

        private static bool IsBinary(byte[] bytes)
        {
            if (bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length)
            {
                return true;
            }

            return !Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 256)).TrimStart().StartsWith("solid", StringComparison.OrdinalIgnoreCase);
        }

        private static List<List<Point3D>> ReadBinary(byte[] bytes)
        {
            var triangles = new List<Point3D>();
            uint count = BitConverter.ToUInt32(bytes, 80);
            for (long i = 0, offset = 84; i < count && offset + 50 <= bytes.Length; i++, offset += 50)
            {
                for (int v = 0; v < 3; v++)
                {
                    int at = (int)offset + 12 + v * 12;
                    triangles.Add(new Point3D(BitConverter.ToSingle(bytes, at), BitConverter.ToSingle(bytes, at + 4), BitConverter.ToSingle(bytes, at + 8)));
                }
            }

            return new List<List<Point3D>> { triangles };
        }

        private static List<List<Point3D>> ReadAscii(string text)
        {
            var solids = new List<List<Point3D>>();
            List<Point3D> current = null;
            foreach (var raw in text.Split('\n'))
            {
                var parts = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }

                switch (parts[0].ToLowerInvariant())
                {
                    case "solid":
                        current = new List<Point3D>();
                        solids.Add(current);
                        break;
                    case "vertex":
                        if (current == null)
                        {
                            current = new List<Point3D>();
                            solids.Add(current);
                        }

                        current.Add(new Point3D(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                        break;
                    case "endsolid":
                        current = null;
                        break;
                }
            }

            return solids;
        }

        private static double Parse(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Equal corners share one vertex, so that WPF shades the surface smoothly.
        private GeometryModel3D ToModel(List<Point3D> triangles)
        {
            var mesh = new MeshGeometry3D();
            var positions = new Point3DCollection();
            var indices = new System.Windows.Media.Int32Collection();
            var seen = new Dictionary<Point3D, int>();
            foreach (var p in triangles)
            {
                int index;
                if (!seen.TryGetValue(p, out index))
                {
                    index = seen[p] = positions.Count;
                    positions.Add(p);
                }

                indices.Add(index);
            }

            mesh.Positions = positions;
            mesh.TriangleIndices = indices;
            return new GeometryModel3D(mesh, DefaultMaterial ?? Materials.Blue);
        }
    }
}
