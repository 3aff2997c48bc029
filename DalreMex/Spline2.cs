/*
 * Interpolates y from x with a cubic spline through points sorted by X. A NaN end slope gives that
 * end a zero second derivative; otherwise the given slope is matched there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalreMex
{
    class Spline2
    {
        private Point[] points;
        private double[] m_y2;

        public Spline2(IEnumerable<Point> points)
            : this(points, double.NaN, double.NaN) { }

        public Spline2(IEnumerable<Point> points, double yp1, double ypn)
        {
            this.points = points.OrderBy(pt => pt.X).ToArray();
            construct(yp1, ypn);
        }

        /// <summary>
        /// A forward sweep stores the decomposition in m_y2 and u, and the backward loop then
        /// solves for each point's second derivative. At least two points are needed: with one,
        /// m_y2[n - 2] is out of range. Equal X values make divisions by zero.
        /// </summary>
        private void construct(double yp1, double ypn)
        {
            var n = points.Length;
            m_y2 = new double[n];
            var u = new double[n];

            if (double.IsNaN(yp1))
                m_y2[0] = u[0] = 0;
            else
            {
                m_y2[0] = -0.5;
                u[0] = (3.0 / (points[1].X - points[0].X)) * ((points[1].Y - points[0].Y) / (points[1].X - points[0].X) - yp1);
            }

            for (var i = 1; i < n - 1; i++)
            {
                var sig = (points[i].X - points[i - 1].X) / (points[i + 1].X - points[i - 1].X);
                var p = sig * m_y2[i - 1] + 2.0;
                m_y2[i] = (sig - 1.0) / p;
                u[i] = (points[i + 1].Y - points[i].Y) / (points[i + 1].X - points[i].X)
                    - (points[i].Y - points[i - 1].Y) / (points[i].X - points[i - 1].X);
                u[i] = (6.0 * u[i] / (points[i + 1].X - points[i - 1].X) - sig * u[i - 1]) / p;
            }

            double qn, un;
            if (double.IsNaN(ypn))
                qn = un = 0;
            else
            {
                qn = 0.5;
                un = 3.0 / (points[n - 1].X - points[n - 2].X) * (ypn - (points[n - 1].Y - points[n - 2].Y) / (points[n - 1].X - points[n - 2].X));
            }
            m_y2[n - 1] = (un - qn * u[n - 2]) / (qn * m_y2[n - 2] + 1.0);

            for (var k = n - 2; k >= 0; k--)
                m_y2[k] = m_y2[k] * m_y2[k + 1] + u[k];
        }

        internal Point[] Points
        {
            get { return points; }
        }

        internal double[] SecondDerivative
        {
            get { return m_y2; }
        }

        public double GetValue(double x)
        {
            var n = Points.Length;

            // Outside the data range the result is NaN, not an extrapolated value.
            if (x < Points[0].X || x > Points[n - 1].X)
                return double.NaN;

            var klo = 0;
            var khi = n - 1;

            while (khi - klo > 1)
            {
                // Bisection step: (khi + klo + 2) >> 1 minus one is the floor midpoint, so klo 0
                // and khi 5 give k 2. The loop ends with the two points that bracket x.
                var k = (khi + klo + 2) >> 1;
                k--;

                if (Points[k].X > x)
                    khi = k;
                else
                    klo = k;
            }

            var h = Points[khi].X - Points[klo].X;
            var a = (Points[khi].X - x) / h;
            var b = (x - Points[klo].X) / h;
            // Blends the bracketing y values linearly, then adds a cubic correction taken from
            // their second derivatives.
            var y = a * Points[klo].Y + b * Points[khi].Y +
                    ((a * a * a - a) * m_y2[klo] + (b * b * b - b) * m_y2[khi]) * (h * h) / 6.0;
            return y;
        }

    }
}
