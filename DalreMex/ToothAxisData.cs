/*
 * Holds data for one tooth: arch, identifiers, point counts, a transformation, bracket, centre,
 * setups keyed by name, extraction state and landmarks, plus two matrices exposed as fields.
 */
namespace DalreMex
{
    using System.Collections.Generic;

    using HelixToolkit.Wpf;

    using System.Windows;
    using System.Windows.Media.Media3D;

    public class ToothAxisData
    {
        public string Arch { get; set; }
        public string ToothId { get; set; }
        public int TotalPoints { get; set; }
        public int DistinctPoints { get; set; }
        public Matrix3D Transformation { get; set; }
        public bool LeftQuadrant { get; set; }
        public int ToothIdIndex { get; set; }
        public BracketData Bracket { get; set; }
        public Point3D ToothCenter { get; set; }
        public IDictionary<string, Setup> SetupList { get; set; }

        public bool Extracted { get; set; }

        public string ToothNumber { get; set; }
        public string BracketType { get; set; }
        public List<ToothAxisLandMark> Landmarks { get; set; }

        // Fields: the callers set these matrices element by element.
        public Matrix3D DistinctPointsMatrix;
        /// <summary>
        /// Matrix3D is a struct, so element assignments such as VpfToothTransform.M11 = value
        /// compile only on a field; through a property they would target a copy.
        /// </summary>
        public Matrix3D VpfToothTransform;

    }
}
