/*
 * Two continuous distributions built on AbstractContinuousDistribution: Irwin-Hall, the sum of n
 * uniform [0,1] values, and the folded normal, the absolute value of a normal variable. Irwin-Hall
 * hands fixed summary values to the base constructor and evaluates density and CDF as alternating
 * binomial sums. The folded normal wraps a MathNet Normal and derives mean, variance, density and
 * CDF from its mean and deviation, caching the mode found by a bisection search.
 */
using Grasshopper.Extensions;

namespace Grasshopper.Types.Random {
    internal class DistributionIrwinHall : AbstractContinuousDistribution {
        public int Valence { get; }

        public DistributionIrwinHall (int n, System.Random random = null)
            : base (random, 0, n, 0.5 * n, 0.5 * n, 0.5 * n, n / 12.0, double.NaN, 0) {
            if (n <= 0) throw new System.ArgumentException ("k argument must be positive.");
            Valence = n;
        }

        public override double Density (double x) {
            int n = Valence;

            // Some values simply cannot exist.
            if (x <= 0) return 0;
            if (x >= n) return 0;

            // Trivial cases: DIY
            switch (n) {
                case 1: return (0 <= x && x <= 1) ? 1 : 0;
                case 2:
                    if (x <= 1) return x;
                    // This equals 2 - x, the descending side of the triangle; x = 1.5 gives 0.5.
                    return x - 2 * (x - 1);
                case 3:
                    if (x <= 1) return 0.5 * x * x;
                    if (x <= 2) return 0.5 * x * x - 1.5 * (x - 1.0) * (x - 1.0);
                    else return 0.5 * x * x - 1.5 * (x - 1.0) * (x - 1.0) + 1.5 * (x - 2.0) * (x - 2.0);
            }

            double t = 0;
            // Terms are (-1)^k C(n,k)(x-k)^(n-1) for k up to floor(x). With n = 4 and x = 1.5: k=0
            // gives 3.375, k=1 gives -0.5, so t = 2.875, and dividing by 3! gives about 0.479.
            for (int k = 0; k <= (int) x; k++) {
                double c1 = Maths.BinomialCoefficient (n, k);
                double c2 = System.Math.Pow (x - k, n - 1);
                t += k % 2 == 0 ? c1 * c2 : -c1 * c2;
            }

            return Maths.FactorialInverse (n - 1) * t;
        }

        public override double CumulativeDistribution (double x) {
            int n = Valence;

            if (x <= 0) return 0;
            if (x >= n) return 1;

            // Trivial case: DIY.
            if (n == 1) return x;

            // Remember that Math.Floor(1.0) is 1.0; we need one term then.
            double t = 0;
            int k = (int) System.Math.Floor (x);
            for (int i = 0; i <= k; i++) {
                double c1 = Maths.Binomial (n, i);
                double c2 = System.Math.Pow (x - i, n);
                t += i % 2 == 0 ? c1 * c2 : -c1 * c2;
            }

            // The alternating sum can drift slightly outside [0,1] through rounding, so the result
            // is clipped.
            return (Maths.FactorialInverse (n) * t).Clip (0, 1);
        }
    }
}

namespace Grasshopper.Types.Random {
    internal class DistributionFoldedNormal : AbstractContinuousDistribution {
        private readonly MathNet.Numerics.Distributions.Normal _normal;

        public DistributionFoldedNormal (double mean, double deviation, System.Random random = null)
            : base (random, 0, double.PositiveInfinity, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, 0) {
            _normal = new MathNet.Numerics.Distributions.Normal (mean, deviation);
        }

        /// <summary>
        /// NaN marks the mode as not yet computed. Any other value is returned directly by the
        /// getter.
        /// </summary>
        private double _mode = double.NaN;
        public override double Mode {
            get {
                if (_mode is double result && !double.IsNaN (result)) return result;

                double u = System.Math.Abs (_normal.Mean);
                double d = System.Math.Abs (_normal.StdDev);
                // When |mean| <= deviation, the density peaks at zero, so no search is needed.
                if (u <= d) {
                    _mode = 0;
                    return 0;
                }

                // Quasi-golden search.
                double min = 1e-64;
                double max = 2 * u;
                double coin;
                while (true) {
                    coin = 0.5 * min + 0.5 * max;
                    // The search stops once fewer than 100 representable doubles lie between the
                    // bounds. It also stops early when the midpoint is at least as dense as both
                    // neighbours 100 steps away.
                    if (min.NumbersBetween (max) < 100) {
                        _mode = coin;
                        return coin;
                    }
                    double xl = coin.Prev (100);
                    double xr = coin.Next (100);
                    double c = Density (coin);
                    double l = Density (xl);
                    double r = Density (xr);
                    if (c < l) max = coin;
                    else if (c < r) min = coin;
                    else break;
                }

                _mode = coin ;
                return coin;
            }
        }

        public override double Mean {
            get {
                double u = _normal.Mean;
                double d = _normal.StdDev;

                // Discern left from right.
                double sp = System.Math.Sqrt (0.63661977236758138243); // √(2/π) = 2/√(2π)
                double t0 = System.Math.Exp (-(u * u) / (2 * d * d));
                // Uses the CDF of the standard normal evaluated at -u/d.
                double m0 = u * (1 - 2 * MathNet.Numerics.Distributions.Normal.CDF (0, 1, -u / d));

                // The result is σ·√(2/π)·exp(-μ²/2σ²) + μ(1 - 2Φ(-μ/σ)), with Φ the standard
                // normal CDF.
                return d * sp * t0 + m0;
            }
        }

        public override double Variance {
            get {
                double u = _normal.Mean;
                double v = Mean;
                double d = _normal.StdDev;

                // The second moment of |X| equals μ² + σ², so the variance subtracts the squared
                // folded mean.
                return u * u + d * d - v * v;
            }
        }

        public override double StdDev => System.Math.Sqrt (Variance);

        public override double Density (double x) {
            if (x < 0) return 0;

            // The mass of the underlying normal at -x folds onto x, so both densities are added.
            double t = _normal.Density (x);
            double d = _normal.Density (-x);
            return d + t;
        }

        public override double CumulativeDistribution (double x) {
            if (x < 0) return 0;

            // The CDF is ½[erf((x+μ)/(σ√2)) + erf((x-μ)/(σ√2))]. At x = 0 the two terms cancel,
            // giving 0.
            double superior = Maths.Erf ((x + _normal.Mean) / (System.Math.Sqrt (2) * _normal.StdDev));
            double inferior = Maths.Erf ((x - _normal.Mean) / (System.Math.Sqrt (2) * _normal.StdDev));

            return 0.5 * (superior + inferior);
        }
    }
}
