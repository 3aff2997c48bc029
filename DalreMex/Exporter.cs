/*
 * Turns a MeshGeometry3D into ASCII STL text, writing one facet per triangle with a normal taken
 * from the triangle's winding.
 */
using System.Globalization;
using System.Text;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    /// <summary>
    /// Writes a mesh as ASCII STL text.
    /// </summary>
    public static class Exporter
    {
        public static string ExportToString(Geometry3D geometry)
        {
            var mesh = (MeshGeometry3D)geometry;
            var positions = mesh.Positions;
            var indices = mesh.TriangleIndices;
            var sb = new StringBuilder();
            sb.AppendLine("solid model");
            // Without TriangleIndices, positions are read in threes as a plain triangle list.
            // Leftovers are dropped by the i + 2 test: with a count of 7, facets start at 0 and 3,
            // and entry 6 is skipped.
            int count = indices.Count > 0 ? indices.Count : positions.Count;
            for (int i = 0; i + 2 < count; i += 3)
            {
                var p0 = positions[indices.Count > 0 ? indices[i] : i];
                var p1 = positions[indices.Count > 0 ? indices[i + 1] : i + 1];
                var p2 = positions[indices.Count > 0 ? indices[i + 2] : i + 2];
                // By the right-hand rule, the normal of a counter-clockwise p0, p1, p2 points
                // toward the viewer; a zero-area triangle keeps the zero vector and is written as
                // 0 0 0.
                var normal = Vector3D.CrossProduct(p1 - p0, p2 - p0);
                if (normal.LengthSquared > 0) normal.Normalize();
                // Invariant culture keeps a dot as the decimal separator whatever the machine's
                // locale.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  facet normal {0} {1} {2}", normal.X, normal.Y, normal.Z));
                sb.AppendLine("    outer loop");
                foreach (var p in new[] { p0, p1, p2 })
                {
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "      vertex {0} {1} {2}", p.X, p.Y, p.Z));
                }
                sb.AppendLine("    endloop");
                sb.AppendLine("  endfacet");
            }
            sb.AppendLine("endsolid model");
            return sb.ToString();
        }
    }
}
