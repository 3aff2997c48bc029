/*
 * Holds one bracket's catalogue data: position counts and distance, marker points, torque, wing
 * separation and margins, quadrant inversion flags, optional custom jig data and incongruences to
 * apply manually.
 */
using System.Collections.Generic;

namespace DalreMex.Modifications
{
    public class Bracket
    {
        public string CatalogNumber { get; set; }
        public int TotalPositions { get; set; }
        public int DistinctPositions { get; set; }
        public int TotalDistance { get; set; }
        /// <summary>
        /// Marker points are listed in the order BracketPoints reads them: index 0 is the first
        /// base point, index 1 the axis point, and so on.
        /// </summary>
        public List<MarkerPoint> MarkerPoints { get; set; }
        public string id { get; set; }
        public double Torque { get; set; }
        public double WingSeparation { get; set; }
        public double MesialWingMargin { get; set; }
        public double DistalWingMargin { get; set; }
        public bool InvertOnLeftQuadrant { get; set; }
        public bool InvertOnRightQuadrant { get; set; }
        public CustomJigData CustomJig { get; set; }
        public List<Incongruence> ManualApplyIncongruences { get; set; }
    }
}
