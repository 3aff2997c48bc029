/*
 * Stores a custom jig's slot and its original transform as raw JSON-bound data. It also rebuilds
 * that transform as a WPF matrix whenever asked.
 */
using System.Globalization;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using Newtonsoft.Json;


namespace DalreMex.Modifications
{
    public class CustomJigData
    {
        public string Slot { get; set; }
        /// <summary>
        /// Declared dynamic for JSON binding. OriginalTransformMatrix casts it to string, so any
        /// other runtime type throws on access.
        /// </summary>
        public dynamic OriginalTransform { get; set; }

        /// <summary>
        /// Not serialized, and re-parsed on every get. The string must hold 16 comma-separated
        /// invariant-culture numbers, passed to Matrix3D in row order: M11..M14, M21..M24,
        /// M31..M34, then OffsetX, OffsetY, OffsetZ, M44.
        /// </summary>
        [JsonIgnore]
        public MatrixTransform3D OriginalTransformMatrix
        {
            get
            {
                var split = ((string)OriginalTransform).Split(',');
                return new MatrixTransform3D(new Matrix3D(double.Parse(split[0], CultureInfo.InvariantCulture), double.Parse(split[1], CultureInfo.InvariantCulture), double.Parse(split[2], CultureInfo.InvariantCulture), double.Parse(split[3], CultureInfo.InvariantCulture), double.Parse(split[4], CultureInfo.InvariantCulture), double.Parse(split[5], CultureInfo.InvariantCulture), double.Parse(split[6], CultureInfo.InvariantCulture), double.Parse(split[7], CultureInfo.InvariantCulture), double.Parse(split[8], CultureInfo.InvariantCulture), double.Parse(split[9], CultureInfo.InvariantCulture), double.Parse(split[10], CultureInfo.InvariantCulture), double.Parse(split[11], CultureInfo.InvariantCulture), double.Parse(split[12], CultureInfo.InvariantCulture), double.Parse(split[13], CultureInfo.InvariantCulture), double.Parse(split[14], CultureInfo.InvariantCulture), double.Parse(split[15], CultureInfo.InvariantCulture)));
            }
        }
    }
}
