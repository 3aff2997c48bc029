/*
 * Fits smooth cubic Bezier segments through seven fixed points and samples them for plotting.
 * computeControlPoints solves the x and y axes separately, and updateSplines pairs the results
 * into one BezierPath per neighbouring pair of points. Reading Path rebuilds that list, and
 * GetPlotPoint evaluates each segment at evenly spaced parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Bezier
{
    class BezierMath
    {

        private List<Point> capturedPoints;
        /// <summary>
        /// Set once in the constructor from capturedPoints, which nothing else changes.
        /// </summary>
        private int numPoint;

        // This is the path to use for drawing later.
        public List<BezierPath> Path
        {
            get
            {
                // Each read clears and refills the same list S, so a list returned earlier changes
                // too.
                updateSplines(); // update spline before drawing
                return S;
            }
        }

        private List<BezierPath> S = new List<BezierPath>(); // for storing spline path;

        public BezierMath()
        {
            // initialize the points
            capturedPoints = new List<Point>
            {
                new Point(60,60),
                new Point(220,300),
                new Point(420, 300),
                new Point(700, 240),
                new Point(500, 120),
                new Point(300, 220),
                new Point(200, 60)
            };

            numPoint = capturedPoints.Count;
        }


        public void updateSplines()
        {
            S.Clear();

            List<double> xPoint = new List<double>();
            List<double> yPoint = new List<double>();

            // separate the points into x and y coordinates
            for (int i = 0; i < numPoint; i++)
            {
                xPoint.Add(capturedPoints[i].X);
                yPoint.Add(capturedPoints[i].Y);
            }

            Data returnXData = computeControlPoints(xPoint);
            Data returnYData = computeControlPoints(yPoint);

            // group path in order for use later
            for (int i = 0; i < numPoint - 1; i++)
            {
                // Segment i runs from point i to point i+1 with control points P1[i] and P2[i] of
                // each axis, so seven points give six segments.
                S.Add(new BezierPath()
                {
                    StartPoint = new BezierPoint(xPoint[i], yPoint[i]),
                    ControlPoint1 = new BezierPoint(returnXData.P1[i], returnYData.P1[i]),
                    ControlPoint2 = new BezierPoint(returnXData.P2[i], returnYData.P2[i]),
                    EndPoint = new BezierPoint(xPoint[i + 1], yPoint[i + 1])
                });
            }


        }

        public Data computeControlPoints(List<double> K) // equation: P1+4P2+P3 = 4P2+2P3
        {
            // setting defaults
            var P2 = new List<double>();
            // n is the segment count, and K needs at least two values because K[1] is read.
            int n = K.Count() - 1;
            var solvedArr = new double[n];
            // coefficientArr, diagonalArr and sofeValue are the sub-, main and super-diagonals and
            // constantArr the right side; for the constructor's x values the first row is 2·P1[0]
            // + P1[1] = 60 + 2·220 = 500 and the last is 2·P1[4] + 7·P1[5] = 8·300 + 200 = 2600.
            List<double> coefficientArr = new List<double>();
            List<double> diagonalArr = new List<double>();
            List<double> sofeValue = new List<double>();
            List<double> constantArr = new List<double>();

            coefficientArr.Add(0.0);
            diagonalArr.Add(2.0);
            sofeValue.Add(1.0);
            constantArr.Add(K[0] + 2.0 * K[1]);

            //create solution vector for point(n), expect first point
            for (var i = 1; i < n - 1; i++)
            {
                coefficientArr.Add(1.0);
                diagonalArr.Add(4.0);
                sofeValue.Add(1.0);
                constantArr.Add(4.0 * K[i] + 2.0 * K[i + 1]);
            }

            //last point
            coefficientArr.Add(2.0);
            diagonalArr.Add(7.0);
            sofeValue.Add(0.0);
            constantArr.Add(8.0 * K[n - 1] + K[n]);

            // solve and substitute
            for (var i = 1; i < n; i++)
            {
                // Forward elimination (Thomas algorithm) clears the sub-diagonal: for row 1, m =
                // 1/2, its diagonal becomes 4 − 0.5 = 3.5 and its constant 1720 − 0.5·500 = 1470.
                var m = coefficientArr[i] / diagonalArr[i - 1];
                diagonalArr[i] = diagonalArr[i] - m * sofeValue[i - 1];
                constantArr[i] = constantArr[i] - m * constantArr[i - 1];
            }



            // Back substitution from the last row gives every segment's first control point.
            solvedArr[n - 1] = constantArr[n - 1] / diagonalArr[n - 1];
            for (var i = n - 2; i >= 0; --i)
            {
                solvedArr[i] = (constantArr[i] - sofeValue[i] * solvedArr[i + 1]) / diagonalArr[i];
            }

            // now we can compute our P2 array
            for (var i = 0; i < n - 1; i++)
            {
                // Mirrors the next segment's first control point about their shared knot, keeping
                // the joint smooth.
                P2.Add(2.0 * K[i + 1] - solvedArr[i + 1]);
            }

            // The last segment has no successor, so its second control point averages the end knot
            // and its first control point.
            P2.Add(0.5 * (K[n] + solvedArr[n - 1]));

            return new Data() { P1 = solvedArr.ToList(), P2 = P2 };
        }
        // calculate curve points
        public BezierPoint CurrentPoint(double t, BezierPoint p0, BezierPoint p1, BezierPoint p2, BezierPoint p3)
        {
            // Evaluates a·t³ + b·t² + c·t + p0 per axis, so t = 0 returns p0.
            double tInc = t * t * t;
            double tSqr = t * t;

            BezierPoint c = new BezierPoint(3 * (p1.X - p0.X), 3 * (p1.Y - p0.Y));
            BezierPoint b = new BezierPoint(3 * (p2.X - p0.X), 3 * (p2.Y - p0.Y));
            BezierPoint a = new BezierPoint(p3.X - p0.X - c.X - b.X, p3.Y - p0.Y - c.Y - b.Y);

            return new BezierPoint((a.X * tInc) + (b.X * tSqr) + (c.X * t) + p0.X, (a.Y * tInc) + (b.Y * tSqr) + (c.Y * t) + p0.Y);
        }
        //CalculateBezierPoint
        public Vector CalculateBezierPoint(double t, Vector p0, Vector p1, Vector p2, Vector p3)
        {
            // Bernstein form: t = 0 gives p0, t = 1 gives p3, and t = 0.5 weights the points
            // 0.125, 0.375, 0.375, 0.125.
            double u = 1 - t;
            double tt = t * t;
            double uu = u * u;
            double uuu = uu * u;
            double ttt = tt * t;
            return uuu * p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + ttt * p3;
        }

        // plot points
        public List<BezierPoint> GetPlotPoint(double t)
        {
            // t is the sample count per segment: t = 4 steps through 0, 0.25, 0.5 and 0.75, so a
            // segment's end point comes only from the next segment's start.
            double tInc = 1 / t;
            var PlotPoints = new List<BezierPoint>();
            BezierPoint point;

            foreach (BezierPath spline in Path)
            {
                double tCounter = 0;
                while (tCounter < 1)
                {
                    point = CurrentPoint(tCounter, spline.StartPoint, spline.ControlPoint1, spline.ControlPoint2, spline.EndPoint);
                    var p0 = new Vector(spline.StartPoint.X, spline.StartPoint.Y);
                    var p1 = new Vector(spline.ControlPoint1.X, spline.ControlPoint1.Y);
                    var p2 = new Vector(spline.ControlPoint2.X, spline.ControlPoint2.Y);
                    var p3 = new Vector(spline.EndPoint.X, spline.EndPoint.Y);
                    // This Bernstein-form result is the one added to PlotPoints.
                    var tmp = CalculateBezierPoint(tCounter, p0, p1, p2, p3);
                    point = new BezierPoint(tmp.X, tmp.Y);
                    PlotPoints.Add(point);
                    tCounter += tInc;
                }
            }
            return PlotPoints;
        }
    }
}
