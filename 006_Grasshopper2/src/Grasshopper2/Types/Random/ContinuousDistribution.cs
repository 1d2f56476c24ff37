using MathNet.Numerics.Distributions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GrasshopperIO;
using Grasshopper2.Extensions;
using Rhino.Geometry;

using IContinuousDistribution = MathNet.Numerics.Distributions.IContinuousDistribution;

namespace Grasshopper2.Types.Random
{
    /// <summary>
    /// Models a continuous distribution.
    /// </summary>
    [IoId("00000000-B4A7-4E81-8C71-899D55D0E8AD")]
    public struct ContinuousDistribution : IStorable
    {
        /// <summary>
        /// Defines the minimum interval size for which the <see cref="CreateSampling"/>
        /// method is guaranteed to work.
        /// <para>Any interval smaller than this is likely to result in values
        /// that are always a single value, no matter how many samples are taken.</para>
        /// </summary>
        public const double MinimumSuggestedInterval = 1e-12;

        /// <summary>
        /// <para>Adjusts the given interval to ensure the size is at least the 
        /// <see cref="MinimumSuggestedInterval"/>.</para>
        /// <para>If the interval is larger than the
        /// <see cref="MinimumSuggestedInterval"/>, no adjustment is applied.</para>
        /// <para>This method is handy to use before using a <see cref="CreateSampling"/>.</para>
        /// </summary>
        /// <param name="x0">Left (minimum x) point of interval.</param>
        /// <param name="x1">Right (maximum x) point of interval.</param>
        /// <returns>True if the interval was modified; false otherwise.</returns>
        public static bool AdjustInterval(ref double x0, ref double x1)
        {
            // A reversed interval throws instead of being swapped, so callers must order the
            // endpoints first.
            if (x0 > x1)
                throw new ArgumentException("The 'ContinuousDistribution.AdjustInterval' " +
                "method may only be invoked with a non-decreasing interval.");

            // delta is how much the width falls short of the minimum; zero or negative means the
            // interval is already wide enough and is left untouched.
            double delta = MinimumSuggestedInterval - (x1 - x0);
            if (delta <= 0.0)
                return false;

            // The shortfall is split evenly on both sides, so the midpoint stays put. Example: x0
            // = x1 = 5 gives delta 1e-12 and the interval becomes 5 - 5e-13 to 5 + 5e-13.
            x0 -= 0.5 * delta;
            x1 += 0.5 * delta;
            return true;
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Uniform"/> continuous distribution with range [0, 1].
        /// </summary>
        public static ContinuousDistribution UnitInterval =>  CreateUniform(0, 1);

        /// <summary>
        /// Create a <see cref="DistributionType.Uniform"/> continuous distribution.
        /// </summary>
        /// <param name="lower">Minimum allowed value.</param>
        /// <param name="upper">Maximum allowed value.</param>
        public static ContinuousDistribution CreateUniform(double lower, double upper)
        {
            // Bounds are swapped into order here, so CreateUniform(3, 1) gives the same
            // distribution as CreateUniform(1, 3).
            Maths.Sort(ref lower, ref upper);
            return new ContinuousDistribution(DistributionType.Uniform, lower, upper);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Triangular"/> continuous distribution.
        /// </summary>
        /// <param name="lower">Minimum allowed value.</param>
        /// <param name="mode">Mode of distribution.</param>
        /// <param name="upper">Maximum allowed value.</param>
        public static ContinuousDistribution CreateTriangular(double lower, double mode, double upper)
        {
            Maths.Sort(ref lower, ref upper);
            // The mode is clamped into the sorted range, so a mode outside the bounds lands on the
            // nearer bound instead of throwing.
            mode = mode.Clip(lower, upper);
            return new ContinuousDistribution(DistributionType.Triangular, lower, mode, upper);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Wigner"/> continuous distribution.
        /// </summary>
        /// <param name="lower">Minimum allowed value.</param>
        /// <param name="upper">Maximum allowed value.</param>
        public static ContinuousDistribution CreateWignerSemiCircle(double lower, double upper)
        {
            Maths.Sort(ref lower, ref upper);
            return new ContinuousDistribution(DistributionType.Wigner, lower, upper);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Normal"/> continuous distribution.
        /// </summary>
        /// <param name="mean">Mean (mean) value of distribution.</param>
        /// <param name="deviation">Standard deviation of distribution.</param>
        public static ContinuousDistribution CreateNormal(double mean, double deviation)
        {
            return new ContinuousDistribution(DistributionType.Normal, mean, deviation);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.FoldedNormal"/> continuous distribution.
        /// </summary>
        /// <param name="mean">Mean (mean) value of distribution prior to "folding", i.e. all negative values are
        /// repeated (mirrored) on the positive side after folding.</param>
        /// <param name="deviation">Standard deviation of distribution prior to "folding".</param>
        public static ContinuousDistribution CreateFoldedNormal(double mean, double deviation)
        {
            return new ContinuousDistribution(DistributionType.FoldedNormal, mean, deviation);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Chi"/> continuous distribution.
        /// </summary>
        /// <param name="degreesOfFreedom">Shape parameter.</param>
        public static ContinuousDistribution CreateChi(double degreesOfFreedom)
        {
            return new ContinuousDistribution(DistributionType.Chi, degreesOfFreedom);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.ChiSquare"/> continuous distribution.
        /// </summary>
        /// <param name="degreesOfFreedom">Shape parameter.</param>
        public static ContinuousDistribution CreateChiSquare(double degreesOfFreedom)
        {
            return new ContinuousDistribution(DistributionType.ChiSquare, degreesOfFreedom);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Cauchy"/> continuous distribution.
        /// </summary>
        /// <param name="location">Location (mode, median or <i>x</i>-position of maximum density) 
        /// of the distribution, i.e. "mean" of the distribution.</param>
        /// <param name="scale">Gamma / half width at half maximum.</param>
        public static ContinuousDistribution CreateCauchy(double location, double scale)
        {
            return new ContinuousDistribution(DistributionType.Cauchy, location, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Laplace"/> continuous distribution.
        /// </summary>
        /// <param name="location">Location (mode, median or <i>x</i>-position of maximum density) 
        /// of the distribution, i.e. "mean" of the distribution.</param>
        /// <param name="scale">Gamma / half width at half maximum.</param>
        public static ContinuousDistribution CreateLaplace(double location, double scale)
        {
            return new ContinuousDistribution(DistributionType.Laplace, location, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Weibull"/> continuous distribution.
        /// </summary>
        /// <param name="shape">Shape parameter of the distribution.</param>
        /// <param name="scale">Scale parameter of the distribution.</param>
        public static ContinuousDistribution CreateWeibull(double shape, double scale)
        {
            return new ContinuousDistribution(DistributionType.Weibull, shape, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Rayleigh"/> continuous distribution.
        /// </summary>
        /// <param name="scale">Scale parameter.</param>
        public static ContinuousDistribution CreateRayleigh(double scale)
        {
            return new ContinuousDistribution(DistributionType.Rayleigh, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.StudentT"/> continuous distribution.
        /// </summary>
        /// <param name="location">Location (shift) parameter. Also known as "mu". If set to 0 and <paramref name="scale"/>
        /// is set to 1 then this is a "central" Student's t distribution.</param>
        /// <param name="scale">Scale (stretch) parameter. Also known as "sigma". If set to 1 and <paramref name="location"/>
        /// is set to 0 then this is a "central" Student's t distribution.</param>
        /// <param name="degreesOfFreedom">Degrees of freedom. Also known as "nu".</param>
        public static ContinuousDistribution CreateStudentT(double location, double scale, double degreesOfFreedom)
        {
            return new ContinuousDistribution(DistributionType.StudentT, location, scale, degreesOfFreedom);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Pareto"/> continuous distribution.
        /// </summary>
        /// <param name="shape">Shape parameter.</param>
        /// <param name="scale">Scale parameter.</param>
        public static ContinuousDistribution CreatePareto(double shape, double scale)
        {
            return new ContinuousDistribution(DistributionType.Pareto, shape, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Gompertz"/> continuous distribution.
        /// </summary>
        /// <param name="shape">Shape parameter.</param>
        /// <param name="scale">Scale parameter.</param>
        public static ContinuousDistribution CreateGompertz(double shape, double scale)
        {
            return new ContinuousDistribution(DistributionType.Gompertz, shape, scale);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Beta"/> continuous distribution.
        /// </summary>
        /// <param name="a">Alpha/a shape parameter. Range: 0 &lt; α &lt; ∞.</param>
        /// <param name="b">Beta/b shape parameter. Range: 0 &lt; β &lt; ∞.</param>
        public static ContinuousDistribution CreateBeta(double a, double b)
        {
            return new ContinuousDistribution(DistributionType.Beta, a, b);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Gamma"/> continuous distribution.
        /// </summary>
        /// <param name="shape">Shape parameter. Range: 0 &lt; α &lt; ∞.</param>
        /// <param name="rate">Rate parameter. Range: 0 &lt; β &lt; ∞.</param>
        public static ContinuousDistribution CreateGamma(double shape, double rate)
        {
            return new ContinuousDistribution(DistributionType.Gamma, shape, rate);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.UPower"/> continuous distribution.
        /// </summary>
        /// <param name="lower">Minimum allowed value.</param>
        /// <param name="upper">Maximum allowed value.</param>
        /// <param name="power">Power of distribution.</param>
        public static ContinuousDistribution CreateUPower(double lower, double upper, int power)
        {
            // UPower keeps its integer power in K, and C is unused. Create reads A, B and K back
            // in that order.
            return new ContinuousDistribution(DistributionType.UPower, lower, upper, 0, power);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.IrwinHall"/> continuous distribution.
        /// </summary>
        /// <param name="valence">Valence of distribution.</param>
        public static ContinuousDistribution CreateIrwinHall(int valence)
        {
            // Only K holds a value for Irwin-Hall; A, B and C stay zero and are still stored.
            return new ContinuousDistribution(DistributionType.IrwinHall, 0, 0, 0, valence);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.Erlang"/> continuous distribution.
        /// </summary>
        /// <param name="shape">Shape parameter.</param>
        /// <param name="rate">Rate parameter.</param>
        public static ContinuousDistribution CreateErlang(int shape, double rate)
        {
            // Rate goes into A and the integer shape into K, the reverse of the parameter order.
            // Create passes (K, A) to Erlang to match.
            return new ContinuousDistribution(DistributionType.Erlang, rate, 0, 0, shape);
        }

        /// <summary>
        /// Create a <see cref="DistributionType.LogNormal"/> continuous distribution.
        /// </summary>
        /// <param name="mu">Mean of the associated underlying normal distribution.</param>
        /// <param name="sigma">Standard deviation of the associated underlying normal distribution.</param>
        public static ContinuousDistribution CreateLogNormal(double mu, double sigma)
        {
            return new ContinuousDistribution(DistributionType.LogNormal, mu, sigma);
        }

        /// <summary>
        /// Creates a 2D sampling from a symmetric Dirichlet distribution with three components.
        /// </summary>
        /// <param name="count">Number of sample elements to create.</param>
        /// <param name="alpha">Constant concentration parameter alpha for components 1, 2, and 3.</param>
        /// <param name="engine">Random sampling engine.</param>
        /// <returns>Enumeration of <see cref="Point2d"/> structs.</returns>
        public static Point2d[] CreateDirichlet2DSampling(int count, double alpha, System.Random engine)
        {
            return CreateDirichlet2DSampling(count, (alpha, alpha, alpha), engine);
        }

        /// <summary>
        /// Creates a 2D sampling from a symmetric Dirichlet distribution with three components.
        /// </summary>
        /// <param name="count">Number of sample elements to create.</param>
        /// <param name="alpha">Concentration parameters alpha for component 1, 2, and 3.</param>
        /// <param name="engine">Random sampling engine.</param>
        /// <returns>Enumeration of <see cref="Point2d"/> structs.</returns>
        public static Point2d[] CreateDirichlet2DSampling(int count,
            (double alpha1, double alpha2, double alpha3) alpha, System.Random engine)
        {
            // A negative count throws from the array allocation; zero returns an empty array.
            var sampling = new Point2d[count];
            for (int i = 0; i < count; i++)
            {
                // 1. Get log-of-gamma samples for each component
                double lΓ1 = SampleLogGamma(alpha.alpha1, engine);
                // The three draws happen in a fixed order on the one engine, so a seeded engine
                // always gives the same points.
                double lΓ2 = SampleLogGamma(alpha.alpha2, engine);
                double lΓ3 = SampleLogGamma(alpha.alpha3, engine);

                // 2. Normalize the exponents to avoid overflow/underflow
                // (finding the max and subtracting it before exponentiation)
                double max = Math.Max(lΓ1, Math.Max(lΓ2, lΓ3));

                // After subtracting the max the largest exponent is exactly 0, so at least one
                // term is 1 and the sum is at least 1 whenever the log-gamma values are finite.
                double exp1 = Math.Exp(lΓ1 - max);
                double exp2 = Math.Exp(lΓ2 - max);
                double exp3 = Math.Exp(lΓ3 - max);

                // 3. Normalize to get the simplex components
                double sum = exp1 + exp2 + exp3;

                // Safety check for extremely small alphas
                if (sum < 1e-64) sum = 1.0;

                // Only components 2 and 3 are kept; component 1 follows as 1 - x - y, so every
                // point lies on the triangle x >= 0, y >= 0, x + y <= 1.
                double x = exp2 / sum;
                double y = exp3 / sum;

                sampling[i] = new Point2d(x, y);
            }
            return sampling;
        }

        /// <summary>
        /// Returns a value used as the log of a gamma sample with shape a, so that very small
        /// shapes do not underflow when exponentiated directly.
        /// </summary>
        private static double SampleLogGamma(double a, System.Random random)
        {
            // For very small shape parameters, Log-Gamma tends toward -infinity.
            // We use a floor to prevent arithmetic underflow artifacts.
            if (a <= 1e-9) return -1000.0;

            // NextDouble can return 0, and Math.Log(0) is negative infinity, which passes through
            // as an extreme log-gamma value.
            var u = random.NextDouble();

            double logGammaA = Math.Log(Gamma.Sample(random, a + 1.0, 1.0));

            // Computes ln G + (ln u) / a with G a gamma(a+1) draw, which equals ln(G * u^(1/a)),
            // the log of a gamma(a) draw.
            return logGammaA + Math.Log(u) / a;
        }

        /// <summary>
        /// Creates a 3D sampling from a symmetric Dirichlet distribution with four components.
        /// </summary>
        /// <param name="count">Number of sample elements to create.</param>
        /// <param name="alpha">Constant concentration parameter α for components 1, 2, 3, and 4.</param>
        /// <param name="engine">Random sampling engine.</param>
        /// <returns>Enumeration of <see cref="Point3d"/> structs.</returns>
        public static Point3d[] CreateDirichlet3DSampling(int count, double alpha, System.Random engine)
        {
            return CreateDirichlet3DSampling(count, (alpha, alpha, alpha, alpha), engine);
        }

        /// <summary>
        /// Creates a 3D sampling from a symmetric Dirichlet distribution with four components.
        /// </summary>
        /// <param name="count">Number of sample elements to create.</param>
        /// <param name="alpha">Concentration parameters α for components 1, 2, 3, and 4.</param>
        /// <param name="engine">Random sampling engine.</param>
        /// <returns>Enumeration of <see cref="Point3d"/> structs.</returns>
        /// <remarks>Note: some Dirichlet distribution methods create points on <i>standard basis</i>
        /// (i.e. normalized relative to a unit vector), while others will create 
        /// points on <i>standard unit basis</i> (i.e. normalized relative to a unit coordinate 
        /// reference system). The grandfathered 2D Dirichlet distribution creates points on a 
        /// standard basis; so for sake of consistency this new 3D Dirichlet distribution creates
        /// points on a standard basis as well.</remarks>
        public static Point3d[] CreateDirichlet3DSampling(int count, (double alpha1, double alpha2, double alpha3, double alpha4) alpha, System.Random engine)
        {
            // Unlike the 2D overload, this one checks the engine for null before drawing anything.
            if (engine == null) throw new ArgumentNullException(nameof(engine));

            double[] alphas = { alpha.alpha1, alpha.alpha2, alpha.alpha3, alpha.alpha4 };
            var sampling = new Point3d[count];
            for (int i = 0; i < count; i++)
            {
                // Each Dirichlet sample has four components summing to 1; the fourth is dropped
                // because it follows from the other three.
                var samples = MathNet.Numerics.Distributions.Dirichlet.Sample(engine, alphas);
                sampling[i] = new Point3d(samples[0], samples[1], samples[2]);
            }
            return sampling;
        }

        private ContinuousDistribution(DistributionType type, double a = 0.0, double b = 0.0, double c = 0.0, int k = 0)
        {
            // Continuous types are expected to have even enum values, and any odd value is
            // rejected. This rule also applies to values read from storage.
            if (((int)type % 2) != 0) throw new ArgumentException("Distribution type must be a continuous one.");
            Type = type;
            A = a;
            B = b;
            C = c;
            K = k;

            // Every auto-property must be assigned before a struct constructor can call an
            // instance method, so defaults are set here and then overwritten by HarvestProperties.
            Minimum = double.NegativeInfinity;
            Maximum = double.PositiveInfinity;
            Mode = double.NaN;
            Mean = double.NaN;
            Median = double.NaN;

            Variance = double.NaN;
            Deviation = double.NaN;
            Entropy = double.NaN;
            Skewness = double.NaN;

            PDF = null;
            CDF = null;

            // A distribution is built once with a fixed-seed engine only to read its statistics
            // and to capture its Density and CumulativeDistribution delegates. Bad parameters
            // throw from the library constructor here.
            HarvestProperties(Create());
        }

        /// <summary>
        /// Name of distribution.
        /// </summary>
        public DistributionType Type { get; }

        internal double A { get; }
        internal double B { get; }
        internal double C { get; }
        internal int K { get; }
        
        /// <summary>
        /// When no engine is given, a Xoshiro256 engine seeded with 0 is used, so the result is
        /// repeatable.
        /// </summary>
        private IContinuousDistribution Create(System.Random? random = null)
        {
            if (random is null) random = Maths.PseudoRandom.CreateRandomEngine(Maths.Engine.Xoshiro256, 0);
            switch (Type)
            {
                // The parameter order differs by type: Pareto takes (B, A) and Triangular takes
                // (A, C, B), because the factories store the mode in the middle slot.
                case DistributionType.Beta: return new Beta(A, B, random);
                case DistributionType.Cauchy: return new Cauchy(A, B, random);
                case DistributionType.Chi: return new Chi(A, random);
                case DistributionType.ChiSquare: return new ChiSquared(A, random);
                case DistributionType.Erlang: return new Erlang(K, A, random);
                case DistributionType.FoldedNormal: return new DistributionFoldedNormal(A, B, random);
                case DistributionType.Gamma: return new Gamma(A, B, random);
                case DistributionType.Gompertz: return new DistributionGompertz(A, B, random);
                case DistributionType.IrwinHall: return new DistributionIrwinHall(K, random);
                case DistributionType.Laplace: return new Laplace(A, B, random);
                case DistributionType.LogNormal: return new LogNormal(A, B, random);
                case DistributionType.Normal: return new Normal(A, B, random);
                // A holds the shape and B the scale, but Pareto takes scale first, so they are
                // swapped here.
                case DistributionType.Pareto: return new Pareto(B, A, random);
                case DistributionType.Rayleigh: return new Rayleigh(A, random);
                case DistributionType.StudentT: return new StudentT(A, B, C, random);
                // CreateTriangular stores (lower, mode, upper) as (A, B, C), but Triangular wants
                // (lower, upper, mode).
                case DistributionType.Triangular: return new Triangular(A, C, B, random);
                case DistributionType.Uniform: return new ContinuousUniform(A, B, random);
                case DistributionType.UPower: return new DistributionUPower(A, B, K, random);
                case DistributionType.Weibull: return new Weibull(A, B, random);
                case DistributionType.Wigner: return new DistributionWigner(A, B, random);
                default: throw new InvalidOperationException($"'{Type}' is not a known continuous distribution.");
            }
        }

        /// <summary>
        /// Each statistic is read on its own so that one that throws (for example an undefined
        /// moment) becomes NaN or an infinite bound without losing the others.
        /// </summary>
        private void HarvestProperties(IContinuousDistribution distribution)
        {
            try { Minimum = distribution.Minimum; } catch { Minimum = double.NegativeInfinity; }
            try { Maximum = distribution.Maximum; } catch { Maximum = double.PositiveInfinity; }
            try { Mode = distribution.Mode; } catch { Mode = double.NaN; }
            try { Mean = distribution.Mean; } catch { Mean = double.NaN; }
            try { Median = distribution.Median; } catch { Median = double.NaN; }

            try { Entropy = distribution.Entropy; } catch { Entropy = double.NaN; }
            try { Variance = distribution.Variance; } catch { Variance = double.NaN; }
            try { Deviation = distribution.StdDev; } catch { Deviation = double.NaN; }
            try { Skewness = distribution.Skewness; } catch { Skewness = double.NaN; }

            // These keep the delegate bound to the library instance, so the struct holds onto that
            // object and evaluates through it later.
            try { PDF = distribution.Density; } catch { PDF = null; }
            try { CDF = distribution.CumulativeDistribution; } catch { CDF = null; }
        }

        /// <summary>
        /// Lowest value in the distribution's range of possible values.
        /// </summary>
        public double Minimum { get; private set; }

        /// <summary>
        /// Highest value in the distribution's range of possible values.
        /// </summary>
        public double Maximum { get; private set; }

        /// <summary>
        /// Mode of distribution.
        /// </summary>
        public double Mode { get; private set; }

        /// <summary>
        /// Mean of distribution.
        /// </summary>
        public double Mean { get; private set; }

        /// <summary>
        /// Median of distribution.
        /// </summary>
        public double Median { get; private set; }

        /// <summary>
        /// Variance dispersal of distribution.
        /// </summary>
        public double Variance { get; private set; }

        /// <summary>
        /// Standard deviation of distribution.
        /// </summary>
        public double Deviation { get; private set; }

        /// <summary>
        /// Entropy of distribution.
        /// </summary>
        public double Entropy { get; private set; }

        /// <summary>
        /// Skewness of distribution.
        /// </summary>
        public double Skewness { get; private set; }

        /// <summary>
        /// A null delegate makes ProbabilityAt and CumulativeAt return NaN instead of throwing.
        /// </summary>
        private Func<double, double>? PDF { get; set; }
        private Func<double, double>? CDF { get; set; }

        /// <inheritdoc/>
        /// <remarks>Returns a simple string describing the notation of the distribution.</remarks>
        public override string ToString()
        {
            return DistributionNotation.Format(DistributionNotation.Continuous, Type, this, DistributionNotation.Display);
        }

        /// <summary>
        /// Evaluates the cumulative distribution function x ↦ P(X ≤ x) at <paramref name="x"/>.
        /// <para>If this distribution cannot evaluate the cumulative at <paramref name="x"/>,
        /// <see cref="double.NaN"/> is returned.</para>
        /// <para>This method can also be invoked as a CDF.</para>
        /// </summary>
        /// <param name="x">Point to sample.</param>
        /// <returns>Cumulative of the distribution at <paramref name="x"/> or NaN.</returns>
        public double CumulativeAt(double x)
        {
            // This returns NaN only when no delegate was captured; NaN or out-of-range input goes
            // straight to the library function.
            if (CDF is null) return double.NaN;
            return CDF(x);
        }

        /// <summary>
        /// Evaluates the probability density function x ↦ P(X = x) at <paramref name="x"/>.
        /// <para>If this distribution cannot evaluate the probability at <paramref name="x"/>,
        /// <see cref="double.NaN"/> is returned.</para>
        /// <para>This method can also be invoked as a PDF">.</para>
        /// </summary>
        /// <param name="x">Point to sample.</param>
        /// <returns>Probability of the distribution at <paramref name="x"/> or NaN.</returns>
        public double ProbabilityAt(double x)
        {
            if (PDF is null) return double.NaN;
            return PDF(x);
        }

        /// <summary>
        /// Create number sampling drawn at random from the distribution.
        /// </summary>
        /// <param name="random">Instance of a pseudo-random number engine.</param>
        /// <param name="count">Size of sampling to create.</param>
        /// <remarks>No interval (x0, x1) parameter exists, because we can always infer a useful
        /// one based on the distribution type and parameters.</remarks>
        public double[] CreateSampling(System.Random random, int count)
        {
            // The engine passed in becomes the source for a new distribution instance on every
            // call, so draws continue from the engine's current state.
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            if (count == 0) return Array.Empty<double>();

            var distribution = Create(random);
            double[] samples = new double[count];
            distribution.Samples(samples);
            return samples;
        }

        /// <summary>
        /// Create number sampling drawn at random from the distribution.
        /// </summary>
        /// <param name="engine">Pseudo-random number engine.</param>
        /// <param name="count">Size of sampling to create.</param>
        /// <remarks>No interval (x0, x1) parameter exists, because we can always infer a useful
        /// one based on the distribution type and parameters.</remarks>
        public double[] CreateSamplingConsistent(RandomEngine engine, int count)
        {
            // NOTE: this fixes a bug whereby if we requested say 138 rnd samples, the 100 rnd
            // samples up to 136 would no longer stay the same.

            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            // Samples are drawn in fixed blocks of 100, and the surplus of the last block is
            // thrown away. This way the first N values are the same for any count of at least N.
            if (count == 0) return Array.Empty<double>();

            var samples = new List<double>(count);

            // A fresh instance comes from the engine on each call, so repeated calls with the same
            // engine give the same sequence.
            var distribution = Create(engine.CreateInstance());
            var buffer = new double[100];
            while (samples.Count < count)
            {
                distribution.Samples(buffer);
                int n = Math.Min(buffer.Length, count - samples.Count);
                // Example: count 138 draws two blocks and keeps 100 + 38; count 136 keeps 100 +
                // 36, and the first 136 values match.
                samples.AddRange(buffer.Take(n));
            }
            
            return samples.ToArray();
        }

        /// <summary>
        /// Provides a choice of relevant interval for PDF or CDF previews.
        /// </summary>
        public (double x0, double x1) GetRelevantInterval()
        {
            switch (Type)
            {
                case DistributionType.Beta:
                case DistributionType.Gamma:
                    return (0.0, 1.0);

                case DistributionType.Normal:
                case DistributionType.Cauchy:
                case DistributionType.Laplace:
                case DistributionType.StudentT:
                    // The window is 4 units wide and shifts left by a logistic share of the mode.
                    // Example: Mode 0 gives logistic 0.5, t = -2.0, and the interval -2 to 2.
                    double logistic = Maths.Logistic(0.25 * Mode);
                    double t = Mode - logistic * 3.5 - 0.25;
                    return (t, t + 4.0);
                    
                case DistributionType.FoldedNormal:
                    // The right end is |mean| + 3·|deviation|, which covers the folded mass around
                    // the mean.
                    return (0.0, Math.Abs(A) + 3.0 * Math.Abs(B));

                case DistributionType.IrwinHall:
                    // The window is centred on n/2, the Irwin-Hall mean, and spans 2 units on each
                    // side.
                    return (0.5 * K - 2, 0.5 * K + 2);
                    
                case DistributionType.LogNormal:
                case DistributionType.Chi:
                case DistributionType.ChiSquare:
                case DistributionType.Weibull:
                case DistributionType.Erlang:
                case DistributionType.Gompertz:
                case DistributionType.Rayleigh:
                    return (0.0, 3.0);

                case DistributionType.Pareto:
                    return (0.0, 1.5);

                case DistributionType.Uniform:
                case DistributionType.Triangular:
                case DistributionType.Wigner:
                case DistributionType.UPower:
                    // Bounded types use their own support plus a 5% margin on each side. Example:
                    // Uniform(0, 10) gives -0.5 to 10.5.
                    double width = Maximum - Minimum;
                    return (Minimum - 0.05 * width, Maximum + 0.05 * width);

                default:
                    return (-2.0, 2.0);
            }
        }

        /// <summary>
        /// Evaluates a distribution's "relevant" interval, producing <i>x</i> and <i>y</i> arrays of samples.
        /// <para>The results of this method can be used to plot a PDF of the distribution.</para>
        /// </summary>
        /// <param name="samples">Number of samples to take between <paramref name="interval"/>'s start and end.</param>
        /// <param name="x">Output parameter of length <paramref name="samples"/> representing x elements.</param>
        /// <param name="y">Output parameter of length <paramref name="samples"/> representing y elements.</param>
        public void GetPdfPreview(int samples, out double[] x, out double[] y)
        {
            GetPdfPreview(samples, GetRelevantInterval(), out x, out y);
        }

        /// <summary>
        /// Evaluates a distribution's specified <paramref name="interval"/>, producing <i>x</i> and <i>y</i> arrays of samples.
        /// <para>The results of this method can be used to plot a PDF of the distribution.</para>
        /// </summary>
        /// <param name="samples">Number of samples to take between <paramref name="interval"/>'s start and end.</param>
        /// <param name="interval">Interval to take <paramref name="samples"/> from. This is typically the interval
        /// containing the interesting parts of the distribution and will help avoid flat "unintersting" parts
        /// in the <i>x</i> output array.</param>
        /// <param name="x">Output parameter of length <paramref name="samples"/> representing x elements.</param>
        /// <param name="y">Output parameter of length <paramref name="samples"/> representing y elements.</param>
        public void GetPdfPreview(int samples, (double x0, double x1) interval, out double[] x, out double[] y)
        {
            var me = this;
            // Takes the interval and the sample count straight from the caller, and calls no
            // AdjustInterval here.
            x = interval.x0.ArrayTo(interval.x1, samples);
            // A local copy is needed because a lambda inside a struct method cannot capture this.
            y = x.Convert<double, double>(t => me.ProbabilityAt(t));

            for (int i = 0; i < y.Length; i++)
                y[i] = y[i].Clip(-100.0, +100.0);
        }

        /// <summary>
        /// Evaluates a distribution's "relevant" interval, producing <i>x</i> and <i>y</i> arrays of samples.
        /// <para>The results of this method can be used to plot a CDF of the distribution.</para>
        /// </summary>
        /// <param name="samples">Number of samples to take between <paramref name="interval"/>'s start and end.</param>
        /// <param name="x">Output parameter of length <paramref name="samples"/> representing x elements.</param>
        /// <param name="y">Output parameter of length <paramref name="samples"/> representing y elements.</param>
        public void GetCdfPreview(int samples, out double[] x, out double[] y)
        {
            GetCdfPreview(samples, GetRelevantInterval(), out x, out y);
        }

        /// <summary>
        /// Evaluates a distribution's specified <paramref name="interval"/>, producing <i>x</i> and <i>y</i> arrays of samples.
        /// <para>The results of this method can be used to plot a CDF of the distribution.</para>
        /// </summary>
        /// <param name="samples">Number of samples to take between <paramref name="interval"/>'s start and end.</param>
        /// <param name="interval">Interval to take <paramref name="samples"/> from. This is typically the interval
        /// containing the interesting parts of the distribution and will help avoid flat "unintersting" parts
        /// in the <i>x</i> output array.</param>
        /// <param name="x">Output parameter of length <paramref name="samples"/> representing x elements.</param>
        /// <param name="y">Output parameter of length <paramref name="samples"/> representing y elements.</param>
        public void GetCdfPreview(int samples, (double x0, double x1) interval, out double[] x, out double[] y)
        {
            var me = this;
            x = interval.x0.ArrayTo(interval.x1, samples);
            // CDF values need no clamping; NaN passes through when no delegate exists.
            y = x.Convert<double, double>(t => me.CumulativeAt(t));
        }

        /// <inheritdoc />
        public void Store(IWriter writer)
        {
            // Only the raw parameters are written; every statistic is rebuilt by the constructor
            // on load, so the keys must stay in step with the reader constructor below.
            writer.Integer32(IoTypeKey, (int)Type);
            writer.Number64("a", A);
            writer.Number64("b", B);
            writer.Number64("c", C);
            writer.Integer32("k", K);
        }
        private const string IoTypeKey = "type";
        
        /// <summary>
        /// IO construction.
        /// </summary>
        /// <param name="reader">Reader to build from.</param>
        public ContinuousDistribution(IReader reader) : this(
            (DistributionType)reader.Integer32("type"),
            reader.Number64("a"),
            reader.Number64("b"),
            reader.Number64("c"),
            reader.Integer32("k"))
        {
        }
    }
}
