/*
 * Five concrete continuous distributions built on AbstractContinuousDistribution: Wigner
 * semicircle, Gompertz, U-power, Irwin–Hall and folded normal. Each one supplies a closed-form
 * density and CDF, and inherits its sampling from the base class's inverse-CDF table. Statistics
 * that have simple formulas go straight to the base constructor. The remaining ones are computed
 * as overrides: the folded normal calculates its mean and variance on each access, and finds its
 * mode by a search whose result is cached.
 */
using System;
using System.Threading;
using Grasshopper2.Extensions;
using MathNet.Numerics;

#pragma warning disable 1591

namespace Grasshopper2.Types.Random
{
    /// <summary>
    /// Continuous distribution "Wigner semi-circle distribution". Also known as "circular distribution".
    /// <para>See <a href="http://en.wikipedia.org/wiki/Wigner_semicircle_distribution">Wigner semi-circle distribution</a>.</para>
    /// </summary>
    internal class DistributionWigner : AbstractContinuousDistribution
    {
        /// <summary>
        /// Bounds are sorted before being handed on, and the midpoint is passed as the mean, mode
        /// and median. Variance and entropy are left at their defaults and then overridden below.
        /// </summary>
        public DistributionWigner(double lower, double upper, System.Random? random = null) :
            base(random, Math.Min(lower, upper), Math.Max(lower, upper), 0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper)
        {
            if (lower.Equals(upper)) throw new ArgumentException("Lower and upper limit may not be coincident.");
            Radius = 0.5 * Math.Abs(upper - lower);
            // Stores 1/(πR²) so it is not recomputed per call. For lower = -1 and upper = 1, R = 1
            // and this value is 1/π.
            PiR2ʹ = 1.0 / (Math.PI * Radius * Radius);
        }

        public override double Variance => 0.25 * Radius * Radius;

        public override double StdDev => 0.5 * Radius;

        public override double Entropy => Math.Log(Math.PI * Radius) - 0.5;

        public double Radius { get; }

        private double PiR2ʹ { get; }

        public override double Density(double x)
        {
            if (x <= Minimum) return 0.0;
            if (x >= Maximum) return 0.0;

            x -= Mean;
            double sqrt = Math.Sqrt(Radius * Radius - (x * x));
            // The density is 2/(πR²)·√(R²−x²), measured from the centre. For R = 1 the peak at the
            // centre is 2/π ≈ 0.637.
            return 2.0 * PiR2ʹ * sqrt;
        }

        public override double CumulativeDistribution(double x)
        {
            if (x <= Minimum) return 0.0;
            if (x >= Maximum) return 1.0;

            x -= Mean;
            var chordTerm = x * Math.Sqrt(Radius * Radius - (x * x)) * PiR2ʹ;
            var angleTerm = Math.Asin(x / Radius) * Constants.InvPi;
            // The CDF is 0.5 + x√(R²−x²)/(πR²) + asin(x/R)/π. At the centre both terms vanish and
            // it returns 0.5. At x = R it reaches 1.
            return 0.5 + chordTerm + angleTerm;
        }
    }


    internal class DistributionGompertz : AbstractContinuousDistribution
    {
        /// <summary>
        /// Base-constructor arguments are evaluated before this body runs, so the statistics
        /// helpers run before the zero-scale check below.
        /// </summary>
        public DistributionGompertz(double shape, double scale, System.Random? random = null) :
            base(random, 0.0, double.PositiveInfinity,
                GompertzMean(shape, scale), GompertzMode(shape, scale), GompertzMedian(shape, scale), GompertzVariance(shape, scale))
        {
            if (scale.Equals(0.0)) throw new ArgumentException("Scale may not be zero.");

            RandomSource = random ?? new System.Random(0);
            Shape = shape;
            Scale = scale;
        }

        private static double GompertzMedian(double shape, double scale)
        {
            double a = shape;
            // This solves CDF(x) = 0.5 for x. With shape 1 and scale 1 it gives ln(1 + ln 2) ≈
            // 0.527.
            return scale * Math.Log(1.0 + Math.Log(2.0) / a);
        }

        private static double GompertzMean(double shape, double scale)
        {
            double a = shape;
            double b = scale;

            return b * Math.Exp(a) * MathNet.Numerics.SpecialFunctions.ExponentialIntegral(a, 1);
        }

        private static double GompertzMode(double shape, double scale)
        {
            double a = shape;
            double b = scale;
            if (a >= 1.0) return 0.0;
            // When shape is 1 or more, the density peaks at 0. Otherwise the peak is at
            // scale·ln(1/shape); for example, shape 0.5 and scale 2 give 2·ln 2 ≈ 1.386.
            return b * Math.Log(1.0 / a);
        }

        private static double GompertzVariance(double shape, double scale)
        {
            return (Math.PI * Math.PI) / (6.0 * scale * scale) - 2.0 * (shape / (scale * scale * scale));
        }

        public double Scale { get; }

        public double Shape { get; }

        public override double Density(double x)
        {
            if (x < 0) return double.NaN;
            double a = Shape;
            double b = Scale;
            double c = Math.Exp(x / b);
            // With c = e^(x/b), the density is (a/b)·c·e^(−a(c−1)).
            return (a / b) * c * Math.Exp(-a * (c - 1.0));
        }

        public override double CumulativeDistribution(double x)
        {
            double a = Shape;
            double b = Scale;
            // At x = 0 the inner exponential is 1, so the CDF is exactly 0.
            return 1.0 - Math.Exp(-a * (Math.Exp(x / b) - 1.0));
        }
    }

    /// <summary>
    /// Continuous distribution "U-power distribution". For any power k, there are 2k roots. The first
    /// derivative (PDF) is infinite at these points. The infinite derivative singularity disappears
    /// for k = 0. At k = 0, the U-power distribution is the uniform distribution.
    /// </summary>
    internal class DistributionUPower : AbstractContinuousDistribution
    {
        public DistributionUPower(double lower, double upper, int k, System.Random? random = null) :
            base(random, Math.Min(lower, upper), Math.Max(lower, upper),
                0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper,
                Math.Pow(0.5 * (upper - lower), 2.0) * (2 * k + 1) / (2 * k + 3))
        {
            if (lower.Equals(upper)) throw new ArgumentException("Lower and upper limit may not be coincident.");
            if (k < 0) throw new ArgumentException("k-power may not be negative.");
            Power = k;
        }

        public int Power { get; }

        // https://en.wikipedia.org/wiki/Power_distribution
        public override double Density(double x)
        {
            double lower = Minimum;
            double upper = Maximum;
            int k = Power;
            double r = 0.5 * (upper - lower);
            double u = Mode;

            if (x < lower) return 0.0;
            if (x > upper) return 0.0;

            double A = (2 * k + 1) / (2.0 * r);
            double B = (x - u) / r;
            // Mode holds the centre u. For k = 0 the power term is 1, which leaves the uniform
            // density 1/(2r).
            return A * Math.Pow(B, 2.0 * k);
        }

        public override double CumulativeDistribution(double x)
        {
            double lower = Minimum;
            double upper = Maximum;
            int k = Power;
            double r = 0.5 * (upper - lower);
            double u = Mode;

            if (x <= lower) return 0.0;
            if (x >= upper) return 1.0;

            // The odd exponent keeps the sign of (x−u)/r, because Math.Pow with a negative base
            // and an integral exponent returns a signed result. For k = 1 on [−1, 1] at x = −0.5
            // this gives 0.5·(1 − 0.125) = 0.4375.
            double f = 1.0 + Math.Pow((x - u) / r, 2.0 * k + 1.0);
            return 0.5 * f;
        }
    }


    internal class DistributionIrwinHall : AbstractContinuousDistribution
    {
        /// <summary>
        /// Support is [0, n], with mean, mode and median n/2 and variance n/12.
        /// </summary>
        public DistributionIrwinHall(int n, System.Random? random = null) :
            base(random, 0.0, n, 0.5 * n, 0.5 * n, 0.5 * n, n / 12.0)
        {
            if (n <= 0) throw new ArgumentException("k argument must be positive.");
            Valence = n;
        }

        public int Valence { get; }

        public override double Density(double x)
        {
            int n = Valence;

            if (x <= 0) return 0.0;
            if (x >= n) return 0.0;

            switch (n)
            {
                case 1:
                    return (x >= 0 && x <= 1 ? 1 : 0);

                case 2:
                    if (x <= 1) return x;
                    // For x above 1 this simplifies to 2 − x, the falling side of the triangle.
                    return x - 2 * (x - 1);

                case 3:
                    if (x <= 1) return 0.5 * x * x;
                    if (x <= 2) return 0.5 * x * x - 1.5 * (x - 1) * (x - 1);
                    // For example, n = 3 at x = 1.5 gives 1.125 − 0.375 = 0.75.
                    return 0.5 * x * x - 1.5 * (x - 1) * (x - 1) + 1.5 * (x - 2) * (x - 2);

                default:
                    {
                        double σ = 0.0;
                        // This is an alternating sum of C(n,i)(x−i)^(n−1) over i from 0 to ⌊x⌋.
                        // Because x is positive here, the cast truncates the same way as floor.
                        for (int i = 0; i <= (int)x; i++)
                        {
                            double C_k_i = (double)Maths.BinomialCoefficient(n, i, CancellationToken.None);
                            double j = Math.Pow(x - i, n - 1);
                            if (i % 2 == 0)
                                σ += C_k_i * j; // even slice
                            else
                                σ -= C_k_i * j; // odd slice
                        }
                        // The sum is scaled by 1/(n−1)!.
                        return Maths.FactorialInverse(n - 1) * σ;
                    }
            }
        }

        public override double CumulativeDistribution(double x)
        {
            int n = Valence;

            if (x <= 0) return 0.0;
            if (x >= n) return 1.0;
            if (n == 1) return x;

            double σ = 0.0;
            int ftX = (int)Math.Floor(x);
            for (int i = 0; i <= ftX; i++)
            {
                double C_k_i = Maths.Binomial(n, i);
                double j = Math.Pow(x - i, n);
                if (i % 2 == 0)
                    σ += C_k_i * j; // even slice
                else
                    σ -= C_k_i * j; // odd slice
            }

            // The sum is scaled by 1/n! and clipped to [0, 1] to absorb rounding. For example, n =
            // 2 at x = 1.5 gives (2.25 − 0.5)/2 = 0.875.
            return (Maths.FactorialInverse(n) * σ).Clip(0, 1);
        }
    }


    /// <summary>
    /// Continuous distribution "Folded normal distribution" or "Half normal distribution" (for mean 0).
    /// <para>In fact, this is the normal distribution mirror above the vertical axis in case mean = 0.</para>
    /// <para>See <a href="http://en.wikipedia.org/wiki/Folded_normal_distribution">Folded normal distribution</a>.</para>
    /// </summary>
    internal class DistributionFoldedNormal : AbstractContinuousDistribution
    {
        private readonly MathNet.Numerics.Distributions.Normal _normal;
        /// <summary>
        /// NaN marks the mode as not yet computed. The Mode getter fills it on first access.
        /// </summary>
        private double _mode = double.NaN;

        public DistributionFoldedNormal(double mean, double deviation, System.Random? random = null) :
            base(random, 0.0, double.PositiveInfinity, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN)
        {
            _normal = new MathNet.Numerics.Distributions.Normal(mean, deviation);
        }

        public override double Mode
        {
            get
            {
                double mode = _mode;
                if (!double.IsNaN(mode)) return mode;

                double μ = Math.Abs(_normal.Mean);
                double sigma = Math.Abs(_normal.StdDev);

                // When |μ| ≤ σ, the folded density is highest at zero.
                if (μ <= sigma)
                {
                    _mode = 0.0;
                    return 0.0;
                }

                const ulong epsilon = 100;
                const int safety = 100;

                // Searches (1e-64, 2|μ|). At each step the midpoint's density is compared with the
                // densities at mode2.Prev(100) and mode2.Next(100), and the bracket moves toward
                // whichever neighbour is higher.
                double mode1 = 1e-64;
                double mode3 = 2 * μ;
                double mode2;
                while (true)
                {
                    mode2 = 0.5 * mode1 + 0.5 * mode3;
                    if (FloatingPointExtensionMethods.NumbersBetween(mode1, mode3) < epsilon)
                    {
                        _mode = mode2;
                        return mode2;
                    }

                    double x1 = mode2.Prev(safety);
                    double x3 = mode2.Next(safety);

                    double d2 = Density(mode2);
                    double d1 = Density(x1);
                    double d3 = Density(x3);

                    // If neither neighbour is higher, the midpoint is taken as the peak, the loop
                    // stops, and the result is cached.
                    if (d2 < d1)
                        mode3 = mode2;
                    else if (d2 < d3)
                        mode1 = mode2;
                    else break;
                }
                _mode = mode2;
                return mode2;
            }
        }

        public override double Mean
        {
            get
            {
                double μ = _normal.Mean;
                double σ = _normal.StdDev;
                double sqrt2pi = Math.Sqrt(2.0 / Math.PI);
                double expt = Math.Exp(-(μ * μ) / (2.0 * σ * σ));
                // Computes μ(1 - 2Φ(-μ/σ)) with Φ the standard normal CDF.
                double ccdf = μ * (1.0 - 2.0 * (MathNet.Numerics.Distributions.Normal.CDF(0.0, 1.0, -μ / σ)));
                // For μ = 0 and σ = 1 the second term vanishes, and the mean is √(2/π) ≈ 0.798.
                return σ * sqrt2pi * expt + ccdf;
            }
        }

        public override double Variance
        {
            get
            {
                double μ = _normal.Mean;
                double m = Mean;
                double σ = _normal.StdDev;
                // Equals μ² + σ² minus the squared folded mean. For μ = 0 and σ = 1 this is 1 −
                // 2/π ≈ 0.363.
                return μ * μ + σ * σ - m * m;
            }
        }

        public override double StdDev => Math.Sqrt(Variance);

        public override double Density(double x)
        {
            if (x < 0.0) return 0.0;
            double absval = _normal.Density(x);
            // Folding adds the normal density at x and at −x. Negative inputs return 0.
            return _normal.Density(-x) + absval;
        }

        public override double CumulativeDistribution(double x)
        {
            if (x < 0.0) return 0.0;
            double eX = (x + _normal.Mean) / (Constants.Sqrt2 * _normal.StdDev);
            double oX = (x - _normal.Mean) / (Constants.Sqrt2 * _normal.StdDev);
            // At x = 0 the two erf terms cancel, so the CDF starts at 0.
            double σ = 0.5 * (Maths.Erf(eX) + Maths.Erf(oX));
            return σ;
        }
    }
}
