using System.Windows.Media.Media3D;

namespace DalreMex.Aligners
{
    /// <summary>
    /// The saved form of a Stripper (CloudToothRevision.Strippers); the teeth are named by their ObjectId.
    /// </summary>
    public class StripperData
    {
        /// <summary>
        /// The stripper's placement as a matrix. Tooth1 and Tooth2 below hold identifiers, not
        /// visuals.
        /// </summary>
        public Matrix3D Transformation { get; set; }

        public Point3D Center { get; set; }

        public double Size { get; set; }

        public string Tooth1 { get; set; }

        public string Tooth2 { get; set; }

        public int Section { get; set; }
    }
}
