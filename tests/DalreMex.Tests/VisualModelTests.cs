using System.Linq;
using Xunit;

namespace DalreMex.Tests
{
    public class VisualModelTests
    {
        [Fact]
        public void Polynomial_SolveGivesExactlyRealRootsOrAConjugatePair()
        {
            // (x - 1)(x - 3) = x² - 4x + 3, lowest order first
            var real = new Polynomial(3, -4, 1).Solve();
            Assert.Equal(new[] { 1d, 3d }, real.Select(p => p.Real).OrderBy(p => p));
            Assert.All(real, p => Assert.Equal(0d, p.Imaginary));

            // x² + 2x + 5 has roots -1 ± 2i
            var complex = new Polynomial(5, 2, 1).Solve();
            Assert.All(complex, p => Assert.Equal(-1d, p.Real));
            Assert.Equal(new[] { -2d, 2d }, complex.Select(p => p.Imaginary).OrderBy(p => p));

            // a trailing zero coefficient lowers the degree: 2x - 4
            Assert.Equal(2d, Assert.Single(new Polynomial(-4, 2, 0).Solve()).Real);
        }

        [Fact]
        public void Polynomial_SubtractKeepsTheLongerPolynomialsTerms()
        {
            var cubic = new Polynomial(1, 2, 0, 1);
            var deviation = cubic.Subtract(new Polynomial(1, 2));

            Assert.Equal(0d, deviation[0]);
            Assert.Equal(0d, deviation[1]);
            Assert.Equal(1d, deviation[3]);
            Assert.Equal(8d, deviation.GetValue(2));
            Assert.Equal(3, deviation.Degree);
        }
    }
}
