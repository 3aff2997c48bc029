/*
 * Turns a polynomial of degree up to three over [x1, x2] into a polyline by adaptive splitting.
 * DeviationPolynomial gives the gap between the curve and the chord through its endpoints.
 * Approximate finds where that gap peaks and keeps only the endpoints when every peak is within
 * tolerance. Otherwise it recurses on the pieces between peaks and joins them, skipping each later
 * piece's first point because it repeats the previous piece's last point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Windows;

namespace DalreMex
{
	public static class CubicPolynomialPolylineApproximation
	{
		public static Collection<Point> Approximate(Polynomial polynomial, double x1, double x2, double tolerance)
		{
			Collection<Point> list = new Collection<Point>();
			Polynomial deviationPolynomial = DeviationPolynomial(polynomial, x1, x2);
			if (deviationPolynomial[0] == 0d && deviationPolynomial[1] == 0d && deviationPolynomial[2] == 0d && deviationPolynomial[3] == 0d)
			{
				list.Add(new Point(x1, polynomial.GetValue(x1)));
				list.Add(new Point(x2, polynomial.GetValue(x2)));
				return list;
			}

			// This is the derivative of the deviation, with coefficients from the constant term
			// up. Example: x³ on [-1, 1] has deviation x³ − x and derivative 3x² − 1, with roots
			// ±0.577, where the gap is 0.385; with tolerance 0.1 the range splits at both roots.
			Polynomial part = new Polynomial(new[] { deviationPolynomial[1], 2 * deviationPolynomial[2], 3 * deviationPolynomial[3] });
			Complex[] roots = part.Solve();
			List<double> nodes = new List<double>();

			foreach (Complex root in roots)
			{
				if (root.Imaginary == 0)
				{
					double value = root.Real;
					if (value > x1 && value < x2)
						nodes.Add(value);
				}
			}
			// With no interior peaks this stays true, so the chord alone is returned.
			bool linear = true;
			foreach (double node in nodes)
			{
				if (Math.Abs(deviationPolynomial.GetValue(node)) > tolerance)
				{
					linear = false;
					break;
				}
			}
			if (linear)
			{
				list.Add(new Point(x1, polynomial.GetValue(x1)));
				list.Add(new Point(x2, polynomial.GetValue(x2)));
				return list;
			}
			if (nodes.Count == 2)
			{
				// Roots are sorted so the pieces run left to right, and a double root is kept
				// once.
				if (nodes[0] == nodes[1])
					nodes.RemoveAt(1);
				else if (nodes[0] > nodes[1])
				{
					double value = nodes[0];
					nodes[0] = nodes[1];
					nodes[1] = value;
				}
			}
			nodes.Add(x2);

			Collection<Point> result = Approximate(polynomial, x1, nodes[0], tolerance);
			foreach (Point point in result)
			{
				list.Add(point);
			}
			for (int i = 0; i < nodes.Count - 1; i++)
			{
				result = Approximate(polynomial, nodes[i], nodes[i + 1], tolerance);
				for (int j = 1; j < result.Count; j++)
				{
					list.Add(result[j]);
				}
			}
			return list;
		}

		private static Polynomial DeviationPolynomial(Polynomial polynomial, double x1, double x2)
		{
			double y1 = polynomial.GetValue(x1);
			double y2 = polynomial.GetValue(x2);
			double m = (y2 - y1) / (x2 - x1);
			double b = y1 - m * x1;
			// Coefficients run from the constant term up, so this subtracts b + m·x.
			if (m != 0)
				return polynomial.Subtract(new Polynomial(new[] { b, m }));
			if (b != 0)
				return polynomial.Subtract(new Polynomial(new[] { b }));
			return polynomial;
		}
	}
}
