/*
 * Represents a real polynomial by its coefficient array and gives its value, its difference with
 * another polynomial and its complex roots. Solve works from Degree, so trailing zero coefficients
 * never count, and uses closed forms for degrees 1 and 2 and an iteration above that.
 */
using System;
using System.Linq;
using System.Numerics;

namespace DalreMex
{
    /// <summary>
    /// A polynomial with real coefficients, lowest order first.
    /// </summary>
    public class Polynomial
    {
        private readonly double[] _coefficients;

        public Polynomial(params double[] coefficients)
        {
            // The array is copied, so later changes to the caller's array don't alter the
            // polynomial.
            _coefficients = (double[])coefficients.Clone();
        }

        /// <summary>
        /// Indices past the end read as 0, which lets Subtract and Solve mix lengths.
        /// </summary>
        public double this[int i] => i < _coefficients.Length ? _coefficients[i] : 0d;

        public int Degree
        {
            get
            {
                var degree = _coefficients.Length - 1;
                // Trailing zero coefficients are skipped: (1, 2, 0) has degree 1, and all zeros
                // give 0.
                while (degree > 0 && _coefficients[degree] == 0d)
                    degree--;
                return Math.Max(degree, 0);
            }
        }

        public double GetValue(double x)
        {
            var value = 0d;
            // Horner's scheme from the highest coefficient: (1, 2, 3) at x = 2 steps through 3, 8
            // and then 17.
            for (var i = _coefficients.Length - 1; i >= 0; i--)
                value = value * x + _coefficients[i];
            return value;
        }

        public Polynomial Subtract(Polynomial other)
        {
            var length = Math.Max(_coefficients.Length, other._coefficients.Length);
            // (1, 2) minus (0, 0, 3) gives (1, 2, -3).
            return new Polynomial(Enumerable.Range(0, length).Select(i => this[i] - other[i]).ToArray());
        }

        /// <summary>
        /// All the roots; a real root has an imaginary part of exactly 0.
        /// </summary>
        public Complex[] Solve()
        {
            var degree = Degree;
            if (degree == 0)
                return new Complex[0];
            if (degree == 1)
                return new[] { new Complex(-this[0] / this[1], 0) };
            if (degree == 2)
            {
                double a = this[2], b = this[1], c = this[0];
                var discriminant = b * b - 4 * a * c;
                if (discriminant >= 0)
                {
                    var root = Math.Sqrt(discriminant);
                    // For x² − 3x + 2, coefficients (2, −3, 1): the discriminant is 1 and the
                    // roots are 2 and 1.
                    return new[] { new Complex((-b + root) / (2 * a), 0), new Complex((-b - root) / (2 * a), 0) };
                }
                var imaginary = Math.Sqrt(-discriminant) / (2 * a);
                return new[] { new Complex(-b / (2 * a), imaginary), new Complex(-b / (2 * a), -imaginary) };
            }

            // Durand-Kerner iteration on the monic polynomial.
            var roots = Enumerable.Range(0, degree).Select(i => Complex.Pow(new Complex(0.4, 0.9), i)).ToArray();
            for (var iteration = 0; iteration < 500; iteration++)
            {
                for (var i = 0; i < degree; i++)
                {
                    Complex value = 0, denominator = 1;
                    // Horner's scheme on the coefficients divided by the leading one, evaluated at
                    // the current guess.
                    for (var k = degree; k >= 0; k--)
                        value = value * roots[i] + this[k] / this[degree];
                    for (var j = 0; j < degree; j++)
                        if (j != i)
                            denominator *= roots[i] - roots[j];
                    // Later roots of the same pass use this updated guess at once; the loop always
                    // runs 500 passes.
                    roots[i] -= value / denominator;
                }
            }
            // Imaginary parts under 1e-9 become exactly 0, so callers can test for real roots by
            // equality.
            return roots.Select(p => Math.Abs(p.Imaginary) < 1e-9 ? new Complex(p.Real, 0) : p).ToArray();
        }
    }
}
