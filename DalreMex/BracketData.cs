/*
 * Per-bracket state: optional quadrant, center point, removed flag and torque.
 */
using System.Windows.Media.Media3D;
using DalreMex.Modeling;

namespace DalreMex
{
    public class BracketData
    {
        public Quadrant? Quadrant { get; set; }

        public Point3D BracketCenter { get; set; }

        public bool Removed { get; set; }

        public double Torque { get; set; }
    }
}
