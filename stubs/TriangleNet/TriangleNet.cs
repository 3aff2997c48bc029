// Stand-in for Triangle.NET (not served by any registry here): triangulates the polygon traced by the input segments (ear clipping).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TriangleNet.Geometry;

namespace TriangleNet.Geometry
{
    public class InputGeometry
    {
        internal readonly List<Point> Points;
        internal readonly List<Tuple<int, int>> Segments = new List<Tuple<int, int>>();

        public InputGeometry(int capacity)
        {
            Points = new List<Point>(capacity);
        }

        public void AddPoint(double x, double y)
        {
            Points.Add(new Point(x, y));
        }

        public void AddSegment(int p0, int p1)
        {
            Segments.Add(Tuple.Create(p0, p1));
        }
    }
}

namespace TriangleNet
{
    public class Triangle
    {
        internal Triangle(int p0, int p1, int p2)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
        }

        // Indices of the corners into the input points, counter-clockwise.
        public int P0 { get; }
        public int P1 { get; }
        public int P2 { get; }
    }

    /// <summary>
    /// Unlike Triangle.NET, which triangulates every input point with a Delaunay-based method, this
    /// stub ear-clips only the ring reached from point 0 along the segments, ignores any other
    /// points and throws when it finds no ear.
    /// </summary>
    public class Mesh
    {
        public ICollection<Triangle> Triangles { get; } = new List<Triangle>();

        // The polygon runs along the segments from point 0; a segment to a point past the last one closes it.
        public void Triangulate(InputGeometry input)
        {
            var points = input.Points;
            var next = input.Segments.ToDictionary(s => s.Item1, s => s.Item2 < points.Count ? s.Item2 : 0);
            var ring = new List<int>();
            var seen = new HashSet<int>();
            for (var i = 0; seen.Add(i) && next.ContainsKey(i); i = next[i])
            {
                if (ring.Count == 0 || points[i] != points[ring[ring.Count - 1]])
                {
                    ring.Add(i);
                }
            }
            if (ring.Count > 1 && points[ring[0]] == points[ring[ring.Count - 1]])
            {
                ring.RemoveAt(ring.Count - 1);
            }
            if (Area(ring.Select(i => points[i]).ToList()) < 0)
            {
                ring.Reverse();
            }
            while (ring.Count > 3)
            {
                var ear = Enumerable.Range(0, ring.Count).Where(k => IsEar(points, ring, k)).DefaultIfEmpty(-1).First();
                if (ear < 0)
                {
                    throw new InvalidOperationException("The segments do not bound a simple polygon.");
                }
                var n = ring.Count;
                if (Cross(points[ring[(ear + n - 1) % n]], points[ring[ear]], points[ring[(ear + 1) % n]]) > 0)
                {
                    Triangles.Add(new Triangle(ring[(ear + n - 1) % n], ring[ear], ring[(ear + 1) % n]));
                }
                ring.RemoveAt(ear);
            }
            if (ring.Count == 3 && Cross(points[ring[0]], points[ring[1]], points[ring[2]]) > 0)
            {
                Triangles.Add(new Triangle(ring[0], ring[1], ring[2]));
            }
        }

        private static double Area(List<Point> polygon)
        {
            return polygon.Select((p, i) => Cross(new Point(), p, polygon[(i + 1) % polygon.Count])).Sum() / 2;
        }

        private static double Cross(Point a, Point b, Point c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        // A corner that doesn't turn right and holds no other corner is cut off; straight corners go too.
        private static bool IsEar(List<Point> points, List<int> ring, int k)
        {
            var n = ring.Count;
            Point a = points[ring[(k + n - 1) % n]], b = points[ring[k]], c = points[ring[(k + 1) % n]];
            var turn = Cross(a, b, c);
            if (turn < 0)
            {
                return false;
            }
            return turn == 0 || ring.All(i => points[i] == a || points[i] == b || points[i] == c
                || Cross(a, b, points[i]) < 0 || Cross(b, c, points[i]) < 0 || Cross(c, a, points[i]) < 0);
        }
    }
}
