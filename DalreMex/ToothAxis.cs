/*
 * Computes geometry for one or both arches from the tooth visuals: occlusal points, axis
 * centroids, mean axis directions, the angle of each tooth from its arch's mean axis, and the
 * bracket spacing. Every query first cuts the input to one visual per ToothIdIndex through
 * UniqueTeeth. Positions come from the XMLPack data (occlusal points, axis boxes) where present,
 * or else from the visual's own bounds or centre. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// Geometry of the tooth axes for the arch export (MainWindow.SaveWirePoints).
    /// Y is the vertical axis: upper teeth point down, lower teeth point up.
    /// </summary>
    public static class ToothAxis
    {
        /// <summary>
        /// The occlusal ends of the axes of one arch, one per tooth, in order along the arch (by X).
        /// </summary>
        public static List<Point3D> GetSpecialPlaneHighPoints(List<ToothGalronexVisual3D> teeth, TheModel.Arches arch, XMLPack doc)
        {
            // A point stored in the document wins; OcclusalPoint is used only when
            // GetOcclusalPoint gives null. Sorting by X puts the points in order along the arch.
            return UniqueTeeth(teeth.Where(p => p.ParentTheModel.Arch == arch))
                .Select(p => doc.GetOcclusalPoint(p.ToothIdIndex, arch == TheModel.Arches.Upper) ?? OcclusalPoint(p))
                .OrderBy(p => p.X)
                .ToList();
        }

        public static Point3D? GetHighPoint(List<Point3D> points)
        {
            // An empty list gives null, not an exception from First.
            if (points.Count == 0) return null;
            // When several points share the highest Y, the first of them in list order is
            // returned, because the sort is stable.
            return points.OrderByDescending(p => p.Y).First();
        }

        public static Point3D GetUpperPoint3D(IEnumerable<ToothGalronexVisual3D> teeth, XMLPack doc)
        {
            // Which arch the centroid describes depends only on the teeth passed in.
            return AxisCentroid(teeth, doc);
        }

        public static Point3D GetLowerPoint3D(IEnumerable<ToothGalronexVisual3D> teeth, XMLPack doc)
        {
            return AxisCentroid(teeth, doc);
        }

        public static Vector3D GetUpperVector(IEnumerable<ToothGalronexVisual3D> teeth, XMLPack doc)
        {
            // (0, 1, 0) is returned only when the teeth's intrusion vectors sum to about zero, for
            // example when no tooth has an axis visual.
            return MeanAxis(teeth, new Vector3D(0, 1, 0));
        }

        public static Vector3D GetLowerVector(IEnumerable<ToothGalronexVisual3D> teeth, XMLPack doc)
        {
            return MeanAxis(teeth, new Vector3D(0, -1, 0));
        }

        /// <summary>
        /// The origin (axis centre) of each tooth, by tooth index.
        /// </summary>
        public static Dictionary<int, Point3D> FindToothOrigins(List<ToothGalronexVisual3D> teeth)
        {
            // UniqueTeeth keeps ToDictionary from throwing on a repeated tooth index. The axis
            // visual's centre is preferred over the tooth's own centre.
            return UniqueTeeth(teeth).ToDictionary(p => p.ToothIdIndex, p => p.AxisToothVisual != null ? p.AxisToothVisual.CenterPoint : p.Center);
        }

        public static List<Point3D> SetToolsEdgePoints(List<EdgePoint> edgePoints)
        {
            // A null list gives an empty list.
            return edgePoints == null ? new List<Point3D>() : edgePoints.Select(p => p.Point3D).ToList();
        }

        /// <summary>
        /// The angle in degrees between the axis of each tooth and the mean axis of its arch, by tooth index.
        /// </summary>
        public static Dictionary<int, double> CalculateToothDistanceToVectors(List<ToothGalronexVisual3D> teeth, Vector3D upperVector, Vector3D lowerVector)
        {
            // Teeth without an axis visual are left out of the result. Vector3D.AngleBetween gives
            // degrees, from 0 to 180.
            return UniqueTeeth(teeth.Where(p => p.AxisToothVisual != null))
                .ToDictionary(p => p.ToothIdIndex,
                              p => Vector3D.AngleBetween(p.AxisToothVisual.Intrude, p.ParentTheModel.Arch == TheModel.Arches.Upper ? upperVector : lowerVector));
        }

        /// <summary>
        /// The smallest distance between the brackets of neighbouring teeth of the same arch.
        /// </summary>
        public static double CalculateBracketDistances(List<ToothGalronexVisual3D> teeth)
        {
            var distances = new List<double>();
            // Grouping by arch keeps any distance from spanning the upper and lower arches.
            foreach (var arch in UniqueTeeth(teeth.Where(p => p.MyBracket != null)).GroupBy(p => p.ParentTheModel.Arch))
            {
                // Neighbours are taken by X order. For example, centres at X = 0, 3 and 7 with
                // equal Y and Z give distances 3 and 4, and the result is 3.
                var centers = arch.Select(p => p.MyBracket.Center).OrderBy(p => p.X).ToList();
                for (var i = 1; i < centers.Count; i++)
                {
                    distances.Add((centers[i] - centers[i - 1]).Length);
                }
            }
            // With fewer than two brackets in every arch, the result is 0.
            return distances.Count == 0 ? 0 : distances.Min();
        }

        private static IEnumerable<ToothGalronexVisual3D> UniqueTeeth(IEnumerable<ToothGalronexVisual3D> teeth)
        {
            // Keeps the first visual of each index in input order.
            return teeth.GroupBy(p => p.ToothIdIndex).Select(p => p.First());
        }

        private static Point3D OcclusalPoint(ToothGalronexVisual3D tooth)
        {
            var bounds = tooth.Transform.TransformBounds(tooth.Content.Bounds);
            var upper = tooth.ParentTheModel.Arch == TheModel.Arches.Upper;
            // The world-space box is used. The upper arch takes its lowest Y and the lower arch
            // its highest. For example, with Y = 10 and SizeY = 8, upper gives 10 and lower gives
            // 18.
            return new Point3D(bounds.X + bounds.SizeX / 2, upper ? bounds.Y : bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ / 2);
        }

        private static Point3D AxisCentroid(IEnumerable<ToothGalronexVisual3D> teeth, XMLPack doc)
        {
            var centers = UniqueTeeth(teeth).Select(p =>
            {
                Rect3D bounds;
                // The axis box stored for the tooth gives its centre. Without one, the visual's
                // Center is used.
                if (doc.Axes.TryGetValue(p.ToothIdIndex, out bounds))
                    return new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
                return p.Center;
            }).ToList();
            // With no teeth, the origin (0, 0, 0) is returned.
            if (centers.Count == 0) return new Point3D();
            return new Point3D(centers.Average(p => p.X), centers.Average(p => p.Y), centers.Average(p => p.Z));
        }

        private static Vector3D MeanAxis(IEnumerable<ToothGalronexVisual3D> teeth, Vector3D intrude)
        {
            var sum = new Vector3D();
            foreach (var tooth in UniqueTeeth(teeth).Where(p => p.AxisToothVisual != null))
            {
                sum += tooth.AxisToothVisual.Intrude;
            }
            // Normalizing a zero-length sum would give NaN components, so the given default
            // direction is returned instead.
            if (sum.Length < 1e-9) return intrude;
            sum.Normalize();
            return sum;
        }
    }
}
