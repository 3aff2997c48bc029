/*
 * Fits a smooth piecewise cubic Bézier spline through a list of 2D points and samples it into a
 * polyline. The points and numPoint are set first, by a constructor or by
 * calculateBezierQuadCurve. The Path getter then builds the segments through updateSplines the
 * first time it finds the segment list empty. updateSplines runs computeControlPoints once for the
 * X values and once for the Y values, then pairs the results into one BezierPath per gap between
 * neighbouring points. GetPlotPoint walks those segments and evaluates each one at evenly spaced
 * parameter values.
 */
using System;
using DalreMex.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace DalreMex
{
    class BezierMath
    {
        public int numPoint = 0;
        public List<BezierPath> Path
        {
            get
            {
                if (_path.Count == 0)
                {
                    updateSplines();
                }
                return _path;
            }
        }

        /// <summary>
        /// Solves a tridiagonal system for the first control points of n = K.Count - 1 segments,
        /// using forward elimination then back substitution. Lists a, b and c are the sub-, main
        /// and super-diagonals and r is the right-hand side. The second control points then follow
        /// from continuity. Example with K = [0, 4], so n = 1: P1 = (0 + 2*4) / 2 = 4 and P2 = 0.5
        /// * (4 + 4) = 4. Fewer than two values throws, because K[1] is read.
        /// </summary>
        public Data computeControlPoints(List<double> K)
        {
            List<double> p2 = new List<double>();
            int n = K.Count() - 1;

            double[] KnotsU = new double[n];
            List<double> a = new List<double>();
            List<double> b = new List<double>();
            List<double> c = new List<double>();
            List<double> r = new List<double>();

            a.Add(0);
            b.Add(2);
            c.Add(1);
            r.Add(K[0] + 2 * K[1]);

            for (int i = 1; i < n - 1; i++)
            {
                a.Add(1);
                b.Add(4);
                c.Add(1);
                r.Add(4 * K[i] + 2 * K[i + 1]);
            }

            // The last row uses the 2, 7 | 8K[n-1] + K[n] coefficients, which replace the interior
            // 1, 4, 1 pattern at the end of the curve.
            a.Add(2);
            b.Add(7);
            c.Add(0);
            r.Add(8 * K[n - 1] + K[n]);

            for (int i = 1; i < n; i++)
            {
                double m = a[i] / b[i - 1];
                b[i] = b[i] - m * c[i - 1];
                r[i] = r[i] - m * r[i - 1];
            }

            KnotsU[n - 1] = r[n - 1] / b[n - 1];
            for (int i = n - 2; i >= 0; --i)
                KnotsU[i] = (r[i] - c[i] * KnotsU[i + 1]) / b[i];

            // Each inner second control point is the first control point of the next segment
            // mirrored through the shared knot.
            for (int i = 0; i < n - 1; i++) p2.Add(2 * K[i + 1] - KnotsU[i + 1]);
            p2.Add(0.5 * (K[n] + KnotsU[n - 1]));

            return new Data() { P1 = KnotsU.ToList<double>(), P2 = p2 };
        }

        /// <summary>
        /// Changes the caller's list, appending its last point again, and then samples with t steps
        /// per segment.
        /// </summary>
        public void calculateBezierQuadCurve(List<Point> puntos, double t)
        {
            capturedPoints = puntos;
            capturedPoints.Add(capturedPoints[capturedPoints.Count - 1]);

            interpolated = GetPlotPoint(t);

        }

        /// <summary>
        /// Resets the cached segments so that Path rebuilds them from the new points. It samples 50
        /// steps per segment, and Distinct drops repeated points, such as those from zero-length
        /// segments.
        /// </summary>
        public void calculateBezierQuadCurve(List<Point> puntos)
        {

            double t = 50;
            capturedPoints = puntos;
            numPoint = capturedPoints.Count;
            _path.Clear();

            interpolated = GetPlotPoint(t).Distinct().ToList();

        }


        List<BezierPath> _path = new List<BezierPath>();
        List<Point> capturedPoints;
        public List<Point> interpolated;
        public BezierMath(List<Point> puntos)
        {
            capturedPoints = puntos;
            numPoint = capturedPoints.Count;
        }

        public BezierMath()
        {

        }
        /// <summary>
        /// Appends to _path without clearing it, so it relies on being called only while _path is
        /// empty.
        /// </summary>
        public void updateSplines()
        {
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            for (int i = 0; i < numPoint; i++)
            {
                x.Add(capturedPoints[i].X);
                y.Add(capturedPoints[i].Y);
            }
            Data controlPointX = computeControlPoints(x);
            Data controlPointY = computeControlPoints(y);
            for (int i = 0; i < numPoint - 1; i++)
                _path.Add(
                    new BezierPath()
                    {
                        StartPoint = new Point(x[i], y[i]),
                        ControlPoint1 = new Point(controlPointX.P1[i], controlPointY.P1[i]),
                        ControlPoint2 = new Point(controlPointX.P2[i], controlPointY.P2[i]),
                        EndPoint = new Point(x[i + 1], y[i + 1])
                    }
                    );
        }

        /// <summary>
        /// Evaluates the cubic in polynomial form a t³ + b t² + c t + p0, where the coefficients
        /// come from the four control points.
        /// </summary>
        public System.Windows.Point CurrentPoint(double t, Point p0, Point p1, Point p2, Point p3)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            Point c = new Point(3 * (p1.X - p0.X), 3 * (p1.Y - p0.Y));
            Point b = new Point(3 * (p2.X - 2 * p1.X + p0.X), 3 * (p2.Y - 2 * p1.Y + p0.Y));
            Point a = new Point(p3.X - p0.X - c.X - b.X, p3.Y - p0.Y - c.Y - b.Y);
            Point p = new Point(a.X * t3 + b.X * t2 + c.X * t + p0.X, a.Y * t3 + b.Y * t2 + c.Y * t + p0.Y);
            return p;
        }


        /// <summary>
        /// Evaluates the same cubic in Bernstein form (1-t)³p0 + 3(1-t)²t p1 + 3(1-t)t² p2 + t³p3.
        /// </summary>
        public System.Windows.Vector CalculateBezierPoint(double t, System.Windows.Vector p0, System.Windows.Vector p1, System.Windows.Vector p2, System.Windows.Vector p3)
        {
            double u = 1 - t;
            double tt = t * t;
            double uu = u * u;
            double uuu = uu * u;
            double ttt = tt * t;
            System.Windows.Vector p = uuu * p0; //first term
            p += 3 * uu * t * p1; //second term
            p += 3 * u * tt * p2; //third term
            p += ttt * p3; //fourth term
            return p;
        }
        /// <summary>
        /// Here t is the number of samples per segment, not a curve parameter. With t = 50 the step
        /// is 0.02. Each segment is sampled from 0 up to, but not including, 1, so a segment's end
        /// point appears only as the next segment's start.
        /// </summary>
        public List<System.Windows.Point> GetPlotPoint(double t)
        {
            double step = 1 / t;
            List<Point> puntos = new List<Point>();
            foreach (BezierPath a in Path)
            {
                for (double i = 0; i < 1; i += step)
                {
                    Vector p0 = new Vector(a.StartPoint.X, a.StartPoint.Y);
                    Vector p1 = new Vector(a.ControlPoint1.X, a.ControlPoint1.Y);
                    Vector p2 = new Vector(a.ControlPoint2.X, a.ControlPoint2.Y);
                    Vector p3 = new Vector(a.EndPoint.X, a.EndPoint.Y);
                    Vector plotPoint = CalculateBezierPoint(i, p0, p1, p2, p3);
                    Point p = new Point(plotPoint.X, plotPoint.Y);
                    puntos.Add(p);
                }

            }
            return puntos;
        }

    }
    class Data
    {
        public List<double> P1 = new List<double>();
        public List<double> P2 = new List<double>();
    }
    class BezierPath
    {
        public Point StartPoint;
        public Point EndPoint;
        public Point ControlPoint1;
        public Point ControlPoint2;
    }
}
