// Stand-in for DigitalRune Geometry/Mathematics (not served by any registry here): triangle meshes and their contacts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Mathematics.Algebra
{
    public struct Vector3F
    {
        public float X, Y, Z;

        public Vector3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace DigitalRune.Geometry.Shapes
{
    public struct Triangle
    {
        internal readonly Vector3F Vertex0, Vertex1, Vertex2;

        public Triangle(Vector3F vertex0, Vector3F vertex1, Vector3F vertex2)
        {
            Vertex0 = vertex0;
            Vertex1 = vertex1;
            Vertex2 = vertex2;
        }
    }

    public class TriangleMeshShape
    {
        internal readonly TriangleMesh Mesh;

        public TriangleMeshShape(TriangleMesh mesh)
        {
            Mesh = mesh;
        }
    }
}

namespace DigitalRune.Geometry.Meshes
{
    public class TriangleMesh
    {
        internal readonly List<Point3D> Vertices = new List<Point3D>();
        internal readonly List<int> Indices = new List<int>();
        private readonly Dictionary<Point3D, int> known = new Dictionary<Point3D, int>();

        public void Add(Triangle triangle, bool removeDuplicateVertices)
        {
            foreach (var v in new[] { triangle.Vertex0, triangle.Vertex1, triangle.Vertex2 })
            {
                var p = new Point3D(v.X, v.Y, v.Z);
                if (!removeDuplicateVertices || !known.TryGetValue(p, out var index))
                {
                    index = Vertices.Count;
                    Vertices.Add(p);
                    if (removeDuplicateVertices)
                    {
                        known[p] = index;
                    }
                }
                Indices.Add(index);
            }
        }

        internal Point3D[] GetTriangle(int i)
        {
            return new[] { Vertices[Indices[3 * i]], Vertices[Indices[3 * i + 1]], Vertices[Indices[3 * i + 2]] };
        }
    }
}

namespace DigitalRune.Geometry
{
    // The shape in world coordinates (identity pose).
    public class GeometricObject
    {
        internal readonly TriangleMeshShape Shape;

        public GeometricObject(TriangleMeshShape shape)
        {
            Shape = shape;
        }
    }
}

namespace DigitalRune.Geometry.Collisions
{
    public class CollisionObject
    {
        internal readonly GeometricObject GeometricObject;

        public CollisionObject(GeometricObject geometricObject)
        {
            GeometricObject = geometricObject;
        }
    }

    public class CollisionDomain
    {
        /// <summary>
        /// In this stub collisionDetection is ignored and CollisionObjects is a plain list, so the
        /// domain computes no contacts. DigitalRune's domain uses its CollisionDetection to keep
        /// contact sets for its objects up to date.
        /// </summary>
        public CollisionDomain(CollisionDetection collisionDetection)
        {
        }

        public ICollection<CollisionObject> CollisionObjects { get; } = new List<CollisionObject>();
    }

    /// <summary>
    /// This stub keeps only a world position and a penetration depth. DigitalRune's Contact also
    /// carries a normal and the matching position on B.
    /// </summary>
    public class Contact
    {
        internal Contact(Point3D position, double depth)
        {
            PositionAWorld = new Vector3F((float)position.X, (float)position.Y, (float)position.Z);
            PenetrationDepth = (float)depth;
        }

        // The point where the surfaces of A and B cross.
        public Vector3F PositionAWorld { get; }

        // The shortest move that parts the two crossing triangles.
        public float PenetrationDepth { get; }
    }

    public class ContactSet : IEnumerable<Contact>
    {
        internal readonly List<Contact> Contacts = new List<Contact>();

        public IEnumerator<Contact> GetEnumerator()
        {
            return Contacts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Mesh against mesh: every pair of triangles whose boxes overlap is tested for crossing.
    public class CollisionDetection
    {
        // The contacts of A and B, or null when they don't touch.
        public ContactSet GetContacts(CollisionObject objectA, CollisionObject objectB)
        {
            var set = new ContactSet();
            Test(objectA, objectB, set);
            return set.Contacts.Count > 0 ? set : null;
        }

        public bool HaveContact(CollisionObject objectA, CollisionObject objectB)
        {
            return Test(objectA, objectB, null);
        }

        private static bool Test(CollisionObject objectA, CollisionObject objectB, ContactSet set)
        {
            var a = Triangles(objectA);
            var b = Triangles(objectB);
            var boxA = Bounds(a.SelectMany(t => t));
            var boxB = Bounds(b.SelectMany(t => t));
            a = a.Where(t => Bounds(t).IntersectsWith(boxB)).ToList();
            b = b.Where(t => Bounds(t).IntersectsWith(boxA)).ToList();
            var boxesB = b.Select(Bounds).ToList();
            foreach (var ta in a)
            {
                var box = Bounds(ta);
                for (var j = 0; j < b.Count; j++)
                {
                    Point3D point;
                    if (!box.IntersectsWith(boxesB[j]) || !Cross(ta, b[j], out point))
                    {
                        continue;
                    }
                    if (set == null)
                    {
                        return true;
                    }
                    set.Contacts.Add(new Contact(point, Depth(ta, b[j])));
                }
            }
            return set != null && set.Contacts.Count > 0;
        }

        private static List<Point3D[]> Triangles(CollisionObject o)
        {
            var mesh = o.GeometricObject.Shape.Mesh;
            return Enumerable.Range(0, mesh.Indices.Count / 3).Select(mesh.GetTriangle)
                .Where(t => Vector3D.CrossProduct(t[1] - t[0], t[2] - t[0]).LengthSquared > 0).ToList();
        }

        private static Rect3D Bounds(IEnumerable<Point3D> points)
        {
            var box = Rect3D.Empty;
            foreach (var p in points)
            {
                box.Union(p);
            }
            return box;
        }

        // Whether the triangles cross; point is the middle of the points where an edge of one passes through the other.
        private static bool Cross(Point3D[] ta, Point3D[] tb, out Point3D point)
        {
            var hits = new List<Point3D>();
            for (var i = 0; i < 3; i++)
            {
                EdgeHit(ta[i], ta[(i + 1) % 3], tb, hits);
                EdgeHit(tb[i], tb[(i + 1) % 3], ta, hits);
            }
            point = hits.Count == 0 ? new Point3D() : new Point3D(hits.Average(p => p.X), hits.Average(p => p.Y), hits.Average(p => p.Z));
            return hits.Count > 0;
        }

        private static void EdgeHit(Point3D p, Point3D q, Point3D[] t, List<Point3D> hits)
        {
            var n = Vector3D.CrossProduct(t[1] - t[0], t[2] - t[0]);
            var dp = Vector3D.DotProduct(n, p - t[0]);
            var dq = Vector3D.DotProduct(n, q - t[0]);
            if (dp * dq > 0 || dp == dq)
            {
                return;
            }
            var x = p + (q - p) * (dp / (dp - dq));
            for (var i = 0; i < 3; i++)
            {
                if (Vector3D.DotProduct(n, Vector3D.CrossProduct(t[(i + 1) % 3] - t[i], x - t[i])) < 0)
                {
                    return;
                }
            }
            hits.Add(x);
        }

        // The shortest move that parts the two triangles: the least overlap of their projections on the
        // separating axes (both normals and the cross products of their edges).
        private static double Depth(Point3D[] ta, Point3D[] tb)
        {
            var axes = new List<Vector3D> { Vector3D.CrossProduct(ta[1] - ta[0], ta[2] - ta[0]), Vector3D.CrossProduct(tb[1] - tb[0], tb[2] - tb[0]) };
            for (var i = 0; i < 9; i++)
            {
                axes.Add(Vector3D.CrossProduct(ta[(i / 3 + 1) % 3] - ta[i / 3], tb[(i % 3 + 1) % 3] - tb[i % 3]));
            }
            var depth = double.MaxValue;
            foreach (var axis in axes.Where(v => v.LengthSquared > 0))
            {
                var n = axis / axis.Length;
                var pa = ta.Select(p => Vector3D.DotProduct(n, p - ta[0])).ToList();
                var pb = tb.Select(p => Vector3D.DotProduct(n, p - ta[0])).ToList();
                depth = Math.Min(depth, Math.Min(pa.Max() - pb.Min(), pb.Max() - pa.Min()));
            }
            return Math.Max(0, depth);
        }
    }
}
