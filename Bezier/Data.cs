/*
 * Holds one axis's first and second control points, one per segment.
 */
using System.Collections.Generic;

namespace Bezier
{
    class Data
    {
        public List<double> P1 = new List<double>();
        public List<double> P2 = new List<double>();
    }
}
