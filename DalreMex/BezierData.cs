/*
 * Value type holding two 2D points, C1 and C2, and two doubles, L1 and L2.
 */
using System.Windows;

namespace DalreMex
{
    public struct BezierData
    {
        public Point C1;
        public Point C2;
        public double L1;
        public double L2;
    }
}
