/*
 * Turns a point list into a smooth polyline of cubic Bézier segments, one segment between each
 * pair of neighbouring points. findControlPoints derives tangent-based control points at a middle
 * point from its two neighbours. calculateBezierQuad joins the control points from two such
 * triples into one segment and samples it by forward differencing. calculateBezierQuadCurve walks
 * the list and collects all samples into interpolated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalreMex
{
class CurvePoints
    {
        public List<Point> interpolated;
        /// <summary>
        /// Takes the midpoints m1 and m2 of the two edges and finds cm on the line m1–m2, placed by
        /// the ratio of the edge lengths. It then shifts both midpoints by s2 - cm, so that the
        /// tangent line passes through s2: C1 falls before s2 and C2 after it. If both edges have
        /// zero length, k is NaN.
        /// </summary>
        public BezierData findControlPoints(Point s1, Point s2, Point s3)
        {
            double dx1 = s1.X - s2.X;
            double dy1 = s1.Y - s2.Y;

            double dx2 = s2.X - s3.X;
            double dy2 = s2.Y - s3.Y;

            double L1 = (double)Math.Sqrt((dx1 * dx1) + (dy1 * dy1));
            double L2 = (double)Math.Sqrt((dx2 * dx2) + (dy2 * dy2));

            Point m1 = new Point((s1.X + s2.X) / 2, (s1.Y + s2.Y) / 2);
            Point m2 = new Point((s2.X + s3.X) / 2, (s2.Y + s3.Y) / 2);

            double dmx = (m1.X - m2.X);
            double dmy = (m1.Y - m2.Y);

            double k = (L2 / (L1 + L2));
            Point cm = new Point(m2.X + dmx * k, m2.Y + dmy * k);

            double tX = s2.X - cm.X;
            double tY = s2.Y - cm.Y;

            Point C1 = new Point(m1.X + tX, m1.Y + tY);
            Point C2 = new Point(m2.X + tX, m2.Y + tY);

            return new BezierData() { C1 = C1, C2 = C2, L1 = (double)Math.Floor(L1), L2 = (double)Math.Floor(L2) };
        }

        /// <summary>
        /// The first point is repeated as s1 and the last as s4, so the end gaps also get segments.
        /// With n points this gives n - 1 segments of 8 samples each; for example, 4 points give 24
        /// points. At least 3 points are needed.
        /// </summary>
        public void calculateBezierQuadCurve(List<Point> puntos)
        {

            double step = 0.5;
            interpolated = new List<Point>();
            interpolated.AddRange(calculateBezierQuad(puntos.ElementAt(0), puntos.ElementAt(0), puntos.ElementAt(1), puntos.ElementAt(2), step));
            for (int i = 0; i < puntos.Count - 3; i++)
            {
                interpolated.AddRange(calculateBezierQuad(puntos.ElementAt(i), puntos.ElementAt(i + 1), puntos.ElementAt(i + 2), puntos.ElementAt(i + 3), step));
            }
            interpolated.AddRange(calculateBezierQuad(puntos.ElementAt(puntos.Count - 3), puntos.ElementAt(puntos.Count - 2), puntos.ElementAt(puntos.Count - 1), puntos.ElementAt(puntos.Count - 1), step));
          
        }

        /// <summary>
        /// Only whether step is zero is checked; sampling always uses 8 interior points of the
        /// segment from s2 to s3.
        /// </summary>
        public List<Point> calculateBezierQuad(Point s1, Point s2, Point s3, Point s4, double step)
        {
            if (step == 0) step = 5;
            BezierData bc1;
            bc1 = new BezierData();
            bc1 = findControlPoints(s1, s2, s3);
            BezierData bc2;
            bc2 = new BezierData();
            bc2 = findControlPoints(s2, s3, s4);
            double steps = 8;
            Point p0 = s2, p1 = bc1.C2, p2 = bc2.C1, p3 = s3;

            // The cubic is sampled at t = 1/9 … 8/9 by forward differencing, so neither s2 nor s3
            // is emitted. dx and dy are first differences, ddx and ddy second differences, and
            // dddx and dddy the constant third difference.
            double
                st = 1 / (steps + 1), st2 = st * st, st3 = st2 * st,
                st23 = st2 * 3F, st32 = st * 3F, st6 = st2 * 6F,
                st66 = st3 * 6F,
                t7 = p0.X - p1.X * 2 + p2.X,
                y7 = p0.Y - p1.Y * 2 + p2.Y,
                x4 = (p1.X - p2.X) * 3 - p0.X + p3.X,
                y4 = (p1.Y - p2.Y) * 3 - p0.Y + p3.Y;
            Point pointPos = p0;
            double
                dx = (p1.X - p0.X) * st32 + t7 * st23 + x4 * st3,
                dy = (p1.Y - p0.Y) * st32 + y7 * st23 + y4 * st3,
                ddx = t7 * st6 + x4 * st66,
                ddy = y7 * st6 + y4 * st66,
                dddx = x4 * st66,
                dddy = y4 * st66;
            List<Point> temp = new List<Point>();
            while (steps-- > 0)
            {

                // Each position is rounded to two decimals, away from zero, before the next
                // difference is added to it.
                pointPos =
                    new Point
                    (
                    Math.Round(pointPos.X + dx, 2,MidpointRounding.AwayFromZero),
                    Math.Round(pointPos.Y + dy, 2,MidpointRounding.AwayFromZero)
                    );
                dx += ddx; dy += ddy; ddx += dddx; ddy += dddy; temp.Add(pointPos);

            }
            return temp;
        }
    }
}
