using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace DalreMex
{
    /// <summary>
    /// Saves the tooth axes of the arch export, one XML file per tooth, and keeps the saved axes
    /// (the ends of each axis) for the ToothAxis helpers.
    /// </summary>
    public class XMLPack
    {
        internal readonly Dictionary<int, Rect3D> Axes = new Dictionary<int, Rect3D>();

        public void SaveAxis(Model3D axisModel, string path, int toothIdIndex)
        {
            var bounds = axisModel.Bounds;
            // A later save of the same tooth replaces its earlier bounds, and GetOcclusalPoint
            // reads these.
            Axes[toothIdIndex] = bounds;
            // Centre of the bounds, e.g. origin (0, 2, 4) and size (2, 10, 6) give (1, 7, 7), Top
            // (1, 12, 7) and Bottom (1, 2, 7).
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            new XElement("ToothAxis",
                new XAttribute("Tooth", toothIdIndex),
                ToElement("Center", center),
                ToElement("Top", new Point3D(center.X, bounds.Y + bounds.SizeY, center.Z)),
                ToElement("Bottom", new Point3D(center.X, bounds.Y, center.Z))).Save(path);
        }

        /// <summary>
        /// The occlusal end of a saved axis: the low end for an upper tooth, the high end for a lower one.
        /// </summary>
        internal Point3D? GetOcclusalPoint(int toothIdIndex, bool upper)
        {
            Rect3D bounds;
            // Null for a tooth whose axis was never saved.
            if (!Axes.TryGetValue(toothIdIndex, out bounds)) return null;
            return new Point3D(bounds.X + bounds.SizeX / 2, upper ? bounds.Y : bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ / 2);
        }

        private static XElement ToElement(string name, Point3D point)
        {
            // Invariant culture keeps "." as the decimal separator whatever the machine's locale.
            return new XElement(name,
                new XAttribute("X", point.X.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Y", point.Y.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Z", point.Z.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
