/*
 * Holds a 3D point, a rotation axis vector and a Half flag.
 */
using System;
using System.Windows.Media.Media3D;

namespace DalreMex.Modifications
{
    public class SurfacePoints
    {
        public Point3D Point3D { get; set; }
        public Vector3D RotationAxis { get; set; }

        public bool Half
        {
            get;
            set;
        }
    }
}
