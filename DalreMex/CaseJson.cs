/*
 * Data classes made only of auto-properties, so their stored shape is set entirely by property
 * names and types. Properties ending in Lower pair with the unsuffixed ones of the same name.
 * ArchJson nests itself through PlanePoint. CloudResult adds nothing to ArchJson, so both hold the
 * same data.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    /// <summary>
    /// The arch analysis saved as JSON (arch wire, planes, muscle points, tooth origins).
    /// </summary>
    public class ArchJson
    {
        /// <summary>
        /// This is nullable because Point3D is a struct; without that, a missing plane point would
        /// read as the origin instead of being absent.
        /// </summary>
        public Point3D? ArchPlanePoint3D { get; set; }
        public Point3D? ArchPlanePoint3DLower { get; set; }
        public List<ArchWirePointJson> ArchWirePoint { get; set; }
        public List<ArchWirePointJson> ArchWirePointLower { get; set; }
        /// <summary>
        /// Each PlanePoint is itself an ArchJson, so the nesting can repeat, and code walking it
        /// has to stop at null.
        /// </summary>
        public ArchJson PlanePoint { get; set; }
        public MuscleJson MusclePoint { get; set; }
        public Dictionary<int, Point3D> ModelOrigins { get; set; }
        public List<Point3D> EdgePoints { get; set; }
        public bool IsPerfect { get; set; }
        public bool IsPerfectLower { get; set; }
        public double MaxMargin { get; set; }
        public double MaxMarginLower { get; set; }
        public bool IsCurveConstant { get; set; }
        public bool IsCurveConstantLower { get; set; }
        public Dictionary<int, double> DistToolToVector { get; set; }
        public double MinBracketDistance { get; set; }
        public double MaxAxisDistance { get; set; }
        public List<BaseJson> BaseCenters { get; set; }
    }

    public class ArchWirePointJson
    {
        /// <summary>
        /// Point3D and Vector3D are structs, so a point or normal that was never set reads as all
        /// zeros rather than null.
        /// </summary>
        public Point3D Point3D { get; set; }
        public double Value { get; set; }
        public Vector3D Normal { get; set; }
    }

    public class BaseJson
    {
        public string UniqueId { get; set; }
        public Point3D CenterPoints { get; set; }
    }

    /// <summary>
    /// The wire points found for the case; the same shape as the saved arch JSON.
    /// </summary>
    public class CloudResult : ArchJson
    {
    }

    public class MuscleJson
    {
        public Point3D UpperPoint { get; set; }
        public Point3D LowePoint { get; set; }
        public Vector3D UpperVector { get; set; }
        public Vector3D LowerVector { get; set; }
    }

    public class PatientImage
    {
        public string url { get; set; }
    }

    public class WireInfo
    {
        public int NearestWirePoint { get; set; }
    }

    public class ToothAxisLandMark
    {
        public string Key { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// A named subclass with no members, so it behaves exactly like a Dictionary&lt;int,
    /// List&lt;Point3D&gt;&gt; that can be referred to by a single type name.
    /// </summary>
    public class TeethPointsDict : Dictionary<int, List<Point3D>>
    {
    }
}
