using System.Windows.Media.Media3D;

namespace DalreMex.Extensions
{
    /// <summary>
    /// The three-point fit of Extensions.GetTransform3D4, step by step: a translation of the first point,
    /// a rotation that brings the second point onto its direction, and a rotation about that axis for the third.
    /// </summary>
    public class TriTransformation
    {
        public Vector3D Translation { get; set; }

        public Vector3D FirstRotationAxis { get; set; }

        public double AngleBetweenPoint1AndPoint2SourceDest { get; set; }

        public Vector3D SecondRotationAxis { get; set; }

        public double SecondAngle { get; set; }

        /// <summary>
        /// The combined result of the three steps; the other properties hold its parts, in the
        /// order the class summary gives them.
        /// </summary>
        public Transform3D FinalTransformation { get; set; }
    }
}
