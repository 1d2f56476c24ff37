using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using GrasshopperIO;
using MathNet.Numerics.Distributions;

namespace Grasshopper2.Types.Random
{
    #region declaration

    /// <summary>
    /// A defined discrete distribution.
    /// </summary>
    [IoId("00000000-35D9-4AC9-B5EA-A9AA2235396A")]
    public struct DiscreteDistribution : IStorable
    {
        private const string IoTypeKey = "type";

        #endregion

        #region factory methods

        /// <summary>
        /// Create a discrete uniform distribution.
        /// </summary>
        /// <param name="minimum">Minimum value.</param>
        /// <param name="maximum">Maximum value.</param>
        public static DiscreteDistribution CreateUniform(int minimum, int maximum)
        {
            Maths.Sort(ref minimum, ref maximum);
            return new DiscreteDistribution(DistributionType.UniformDiscreet, minimum, maximum);
        }

        /// <summary>
        /// Create a bernoulli distribution.
        /// </summary>
        /// <param name="p">Success (1) probability between 0.0 and 1.0.</param>
        public static DiscreteDistribution CreateBernoulli(double p)
        {
            return new DiscreteDistribution(DistributionType.Bernoulli, p);
        }

        /// <summary>
        /// Create a binomial distribution.
        /// </summary>
        /// <param name="p">Success (1) probability between 0.0 and 1.0</param>
        /// <param name="n">Number of trials.</param>
        public static DiscreteDistribution CreateBinomial(double p, int n)
        {
            return new DiscreteDistribution(DistributionType.Binomial, p, k: n);
        }

        /// <summary>
        /// Create a geometric distribution.
        /// </summary>
        /// <param name="p">Success (1) probability between 0.0 and 1.0</param>
        public static DiscreteDistribution CreateGeometric(double p)
        {
            return new DiscreteDistribution(DistributionType.Geometric, p);
        }

        /// <summary>
        /// Create a hypergeometric distribution.
        /// </summary>
        /// <param name="population">The population size. Non-negative.</param>
        /// <param name="success">Number of successes. Between zero and the population size.</param>
        /// <param name="draws">Number of draws. Between zero and the population size.</param>
        public static DiscreteDistribution CreateHyperGeometric(int population, int success, int draws)
        {
            return new DiscreteDistribution(DistributionType.HyperGeometric, success, draws, k: population);
        }

        /// <summary>
        /// Create a zipf distribution.
        /// </summary>
        /// <param name="shape">The zipf exponent (1 &gt; s &lt; 12).</param>
        /// <param name="n">The number of elements in the population (n &gt; 0).</param>
        public static DiscreteDistribution CreateZipf(double shape, int n)
        {
            return new DiscreteDistribution(DistributionType.Zipf, shape, k: n);
        }

        /// <summary>
        /// Create a poisson distribution.
        /// </summary>
        /// <param name="lambda">A positive mean and variance.</param>
        public static DiscreteDistribution CreatePoisson(double lambda)
        {
            return new DiscreteDistribution(DistributionType.Poisson, lambda);
        }

        /// <summary>
        /// Create a conway-maxwell-poisson distribution.
        /// </summary>
        /// <param name="lambda">A positive mean and variance.</param>
        /// <param name="nu">Normalizing constant parameter of the distribution (nu &gt;= 0).</param>
        public static DiscreteDistribution CreateConwayMaxwell(double lambda, double nu)
        {
            return new DiscreteDistribution(DistributionType.ConwayMaxwell, lambda, nu);
        }

        #endregion

        /// <summary>
        /// This is an implementation struct, users should use any of the factory methods.
        /// </summary>
        private DiscreteDistribution(
            DistributionType type,
            double a = 0, double b = 0, int k = 0)
        {
            // Discrete distribution types are the odd DistributionType values; any even value is
            // rejected here, including when a stored type is read back in.
            if ((int)type % 2 != 1)
                throw new ArgumentException("Distribution type must be a discrete one.");

            Type = type;
            A = a;
            B = b;
            K = k;

            // A struct must have every member assigned before it can call an instance method, so
            // these placeholders must stay ahead of HarvestProperties.
            Minimum = 0;
            Maximum = int.MaxValue;
            Mode = 0;
            Mean = double.NaN;
            Median = double.NaN;
            Variance = double.NaN;
            Deviation = double.NaN;
            Entropy = double.NaN;
            Skewness = double.NaN;

            PDF = null;
            CDF = null;

            // Statistics are read once, here. Nothing catches an exception thrown while Create
            // builds the distribution, so parameters it refuses make this constructor throw.
            HarvestProperties(Create());
        }

        #region properties

        /// <summary>
        /// The distribution's <see cref="DistributionType"/>.
        /// </summary>
        public DistributionType Type { get; }
        internal double A { get; }
        internal double B { get; }
        internal int K { get; }

        private IDiscreteDistribution Create(System.Random? random = null)
        {
            // The generator only matters for drawing samples. A fixed seed keeps the statistics
            // and probability delegates independent of any caller state.
            if (random is null)
                random = new System.Random(0);

            return Type switch
            {
                DistributionType.UniformDiscreet => new DiscreteUniform((int)A, (int)B, random),
                DistributionType.Bernoulli => new Bernoulli(A, random),
                DistributionType.Binomial => new Binomial(A, K, random),
                DistributionType.ConwayMaxwell => new ConwayMaxwellPoisson(A, B, random),
                DistributionType.Geometric => new Geometric(A, random),
                DistributionType.HyperGeometric => new Hypergeometric(K, (int)A, (int)B, random),
                DistributionType.Poisson => new Poisson(A, random),
                DistributionType.Zipf => new Zipf(A, K, random),
                _ => throw new InvalidOperationException(
                    $"'{Type}' is not a known discrete distribution.")
            };
        }

        private void HarvestProperties(IDiscreteDistribution distribution)
        {
            // Each statistic is guarded on its own, so one that throws does not lose the others.
            // Minimum and Maximum fall back to the full non-negative range.
            try { Minimum = distribution.Minimum; } catch { Minimum = 0; }
            try { Maximum = distribution.Maximum; } catch { Maximum = int.MaxValue; }
            // This relies on Minimum having been set on the line above.
            try { Mode = distribution.Mode; } catch { Mode = Minimum; }

            try { Mean = distribution.Mean; } catch { Mean = double.NaN; }
            try { Median = distribution.Median; } catch { Median = double.NaN; }
            try { Entropy = distribution.Entropy; } catch { Entropy = double.NaN; }
            try { Variance = distribution.Variance; } catch { Variance = double.NaN; }
            try { Deviation = distribution.StdDev; } catch { Deviation = double.NaN; }
            try { Skewness = distribution.Skewness; } catch { Skewness = double.NaN; }

            // These delegates keep the seed-0 distribution alive. ProbabilityAt and CumulativeAt
            // evaluate through it.
            try { PDF = distribution.Probability; } catch { PDF = null; }
            try { CDF = distribution.CumulativeDistribution; } catch { CDF = null; }
        }

        #region [conway maxwell]

        /// <summary>
        /// Validates Conway-Maxwell-Poisson nu parameter.
        /// </summary>
        /// <remarks>
        /// Returns the supplied if valid, selects valid nu value otherwise.
        /// It is not possible to have a closed form solution, the nu parameter is calculated using a binary search method.
        /// The selected nu can have at most 5 decimal places.
        /// </remarks>
        public static double ValidateConwayMaxwellNuParameter(double lambda, double nu)
        {
            // A distribution counts as usable if any of 0, 10, 20 … 500 has a probability above
            // zero. Only those 51 points are tested.
            static bool IsValid(ConwayMaxwellPoisson d)
            {
                for (int i = 0; i <= 500; i += 10)
                    if (d.Probability(i) > 0.0)
                        return true;

                return false;
            }

            if (IsValid(new ConwayMaxwellPoisson(lambda, nu)))
                return nu;

            // This bisects between the rejected nu and 2. Each usable midpoint lowers the upper
            // end, so the search moves towards the smallest usable nu.
            double nuMin = nu;
            double nuMax = 2;

            do
            {
                // The loop exits once the bracket is narrower than 1e-8. The returned value is the
                // last midpoint, which may sit on either side.
                nu = (nuMin + nuMax) * 0.5;
                if (IsValid(new ConwayMaxwellPoisson(lambda, nu)))
                    nuMax = nu;
                else
                    nuMin = nu;
            }
            while ((nuMax - nuMin) >= 0.00000001);

            // Round to 5 digits and make sure the value is not smaller than what we had before.
            var roundedNu = Math.Round(nu, 5);
            // Rounding down is undone by one step. For example, 0.123454 rounds to 0.12345, which
            // is below nu, so it becomes 0.12346.
            if (roundedNu < nu)
                roundedNu += 0.00001;

            return roundedNu;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Minimum possible integer value.
        /// </summary>
        public int Minimum { get; private set; }

        /// <summary>
        /// Maximum possible integer value.
        /// </summary>
        public int Maximum { get; private set; }

        /// <summary>
        /// Most likely value.
        /// </summary>
        public int Mode { get; private set; }

        /// <summary>
        /// Average value.
        /// </summary>
        public double Mean { get; private set; }

        /// <summary>
        /// Value in the middle of the distribution.
        /// </summary>
        public double Median { get; private set; }

        /// <summary>
        /// Variance of the distribution.
        /// </summary>
        public double Variance { get; private set; }

        /// <summary>
        /// Standard deviation (square-root of the variance).
        /// </summary>
        public double Deviation { get; private set; }

        /// <summary>
        /// Non-linear disorder measure.
        /// A higher value means that there is more randomness in the distribution.
        /// </summary>
        public double Entropy { get; private set; }

        /// <summary>
        /// Measure of asymmetry.
        /// </summary>
        public double Skewness { get; private set; }

        private Func<int, double>? PDF { get; set; }
        private Func<double, double>? CDF { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Returns the string representation of this distribution.
        /// </summary>
        public override string ToString()
            => DistributionNotation.Format(DistributionNotation.Discrete, Type, this, DistributionNotation.Display);

        /// <summary>
        /// Returns the cumulative probability at x.
        /// </summary>
        public double CumulativeAt(double x)
        {
            if (CDF is null)
                return double.NaN;

            return CDF(x);
        }

        /// <summary>
        /// Returns the probability of a value i.
        /// </summary>
        public double ProbabilityAt(int i)
        {
            if (PDF is null)
                return double.NaN;

            return PDF(i);
        }

        /// <summary>
        /// Create a numeric sampling.
        /// </summary>
        /// <remarks>
        /// Using a system random always guarantees a best-effort random state.
        /// </remarks>
        public int[] CreateSampling(System.Random random, int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (count == 0)
                return Array.Empty<int>();

            // The caller's generator drives the draws, so repeated calls with the same instance
            // keep advancing it.
            var distribution = Create(random);
            var sampling = new int[count];
            distribution.Samples(sampling);
            return sampling;
        }

        /// <summary>
        /// Create a numeric sampling which consistently produces the same sample values, given
        /// the same seed value as in the <see cref="RandomEngine"/>.
        /// </summary>
        public int[] CreateSamplingConsistent(RandomEngine engine, int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (count == 0)
                return Array.Empty<int>();

            var all = new List<int>(count);

            // Samples are always drawn in fixed blocks of 100. For a given seed, a request for 150
            // values therefore returns the first 150 of a request for 250. Changing the block size
            // would change every sequence.
            var step = Create(engine.CreateInstance());
            var samples = new int[100];

            while (all.Count < count)
            {
                step.Samples(samples);
                // Only the last block is trimmed. Its unused draws are discarded.
                var take = Math.Min(samples.Length, count - all.Count);
                all.AddRange(samples.Take(take));
            }

            return all.ToArray();
        }

        /// <summary>
        /// Return interval for displays.
        /// </summary>
        public (int min, int max) GetRelevantInterval()
        {
            var min = Minimum;
            var max = Maximum;
            // The lower end is raised to at least -10. A default range of 0 to int.MaxValue
            // becomes 0 to 100.
            min = min.Clip(-10, int.MaxValue);
            // The upper end stays between min+1 and min+100, so a preview covers 2 to 101
            // integers. Bernoulli keeps 0 to 1.
            max = max.Clip(min + 1, min + 100);

            return (min, max);
        }

        /// <summary>
        /// Returns a convenient representation for this distribution.
        /// </summary>
        public void GetPreview(out int[] i, out double[] pdf, out double[] cdf)
        {
            var interval = GetRelevantInterval();
            i = interval.min.ArrayTo(interval.max + 1);
            pdf = new double[i.Length];
            cdf = new double[i.Length];

            for (int k = 0; k < i.Length; k++)
            {
                // A throwing evaluation shows as 0, but a missing delegate still yields NaN
                // through ProbabilityAt and CumulativeAt.
                try { pdf[k] = ProbabilityAt(i[k]); } catch { pdf[k] = 0.0; }
                try { cdf[k] = CumulativeAt(i[k]); } catch { cdf[k] = 0.0; }
            }
        }

        #region IIoModel

        public void Store(IWriter writer)
        {
            // The keys and their order must match the reading constructor below. Renaming a key
            // breaks files already saved.
            writer.Integer32(IoTypeKey, (int)Type);
            writer.Number64("a", A);
            writer.Number64("b", B);
            writer.Integer32("k", K);
        }

        /// <summary>
        /// Loading goes through the same constructor, so a stored non-discrete type throws and the
        /// statistics are recomputed rather than read.
        /// </summary>
        public DiscreteDistribution(IReader reader)
            : this((DistributionType)reader.Integer32(IoTypeKey), reader.Number64("a"), reader.Number64("b"), reader.Integer32("k"))
        { }

        #endregion
    }
}
