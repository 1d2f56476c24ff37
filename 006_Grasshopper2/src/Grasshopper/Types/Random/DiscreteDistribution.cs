using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.Types.Random {
    /// <summary>
    /// The IoId identifies this type in stored files; changing it leaves earlier saved data
    /// unreadable.
    /// </summary>
    [IoId ("00000000-35D9-4AC9-B5EA-A9AA2235396A")]
    public struct DiscreteDistribution : IStorable {

        #region Distribution Constructors

        /// <summary>
        /// Get a new discrete uniform distribution with the specified bounds.
        /// </summary>
        /// <param name="minimum">The minimum valid value.</param>
        /// <param name="maximum">The maximum valid value.</param>
        public static DiscreteDistribution CreateUniform (int minimum, int maximum) {
            // Swapped bounds are accepted and put in order, so CreateUniform(5, 1) equals
            // CreateUniform(1, 5).
            Maths.Sort (ref minimum, ref maximum);
            return new DiscreteDistribution (DistributionType.UniformDiscreet, minimum, maximum);
        }

        /// <summary>
        /// Get a new discrete Bernoulli distribution with the specified probability.
        /// </summary>
        /// <param name="p">The probability of successfully yielding 1, used by this distribution.</param>
        public static DiscreteDistribution CreateBernoulli (double p) {
            return new DiscreteDistribution (DistributionType.Bernoulli, p);
        }

        /// <summary>
        /// Get a new discrete binomial distribution with the specified properties.
        /// </summary>
        /// <param name="p">The probability, used by this binomial distribution.</param>
        /// <param name="n">The number of samples taken from this distribution.</param>
        public static DiscreteDistribution CreateBinomial (double p, int n) {
            return new DiscreteDistribution (DistributionType.Binomial, p, 0, n);
        }

        /// <summary>
        /// Get a new discrete geometric distribution with the specified success probability.
        /// </summary>
        /// <param name="p">The probability of success on a single Bernoulli trial.</param>
        public static DiscreteDistribution CreateGeometric (double p) {
            return new DiscreteDistribution (DistributionType.Geometric, p);
        }

        /// <summary>
        /// Get a new hyper-geometric distribution with the specified properties.
        /// </summary>
        /// <param name="population">The size of the population.</param>
        /// <param name="success">The number of successful trials, that is the number of objects in the population that have the required property.</param>
        /// <param name="draws">The number of samples drawn from this distribution, that is, the number of draws in which the objects are not returned.</param>
        public static DiscreteDistribution CreateHyperGeometric (int population, int success, int draws) {
            // The parameter order matters: A holds success, B holds draws and K holds population,
            // matching the Hypergeometric(K, A, B) call in Create.
            return new DiscreteDistribution (DistributionType.HyperGeometric, success, draws, population);
        }

        /// <summary>
        /// Get a new discrete Zipf distribution with the specified properties.
        /// </summary>
        /// <param name="shape">The shape parameter.</param>
        /// <param name="n">The integer population parameter.</param>
        public static DiscreteDistribution CreateZipf (double shape, int n) {
            return new DiscreteDistribution (DistributionType.Zipf, shape, 0, n);
        }

        /// <summary>
        /// Get a new discrete Poisson distribution with the specified properties.
        /// </summary>
        /// <param name="lambda">The Lambda parameter.</param>
        public static DiscreteDistribution CreatePoisson (double lambda) {
            return new DiscreteDistribution (DistributionType.Poisson, lambda);
        }

        /// <summary>
        /// Get a new discrete Conway-Maxwell discrete Poisson distribution with the specified properties.
        /// </summary>
        /// <param name="lambda">The Lambda parameter.</param>
        /// <param name="nu">The nu parameter.</param>
        public static DiscreteDistribution CreateConwayMaxwell (double lambda, double nu) {
            return new DiscreteDistribution (DistributionType.ConwayMaxwell, lambda, nu);
        }

        /// <summary>
        /// A, B and K mean different things per type; see Create for the mapping. Every property is
        /// assigned before HarvestProperties because a struct constructor must set them all first.
        /// </summary>
        private DiscreteDistribution (DistributionType type, double a = 0, double b = 0, int k = 0) {
            // If the distribution type is not discreet, raise an exception.
            if ((int) type % 2 != 1) throw new System.ArgumentException ("Distribution type must be a discrete one.");

            Type = type;

            A = a;
            B = b;
            K = k;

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

            // Invalid parameters throw here, from the MathNet constructor, so a bad distribution
            // is never built.
            HarvestProperties (Create ());
        }

        public DistributionType Type { get; }

        private double A { get; }
        private double B { get; }
        private int K { get; }

        private MathNet.Numerics.Distributions.IDiscreteDistribution Create (System.Random random = null) {
            // A fixed seed of 0 keeps statistics and previews deterministic; sampling passes its
            // own generator.
            random ??= new System.Random (0);
            switch (Type) {
                case DistributionType.UniformDiscreet: return new MathNet.Numerics.Distributions.DiscreteUniform ((int) A, (int) B, random);
                case DistributionType.Bernoulli: return new MathNet.Numerics.Distributions.Bernoulli (A, random);
                case DistributionType.Binomial: return new MathNet.Numerics.Distributions.Binomial (A, K, random);
                case DistributionType.ConwayMaxwell: return new MathNet.Numerics.Distributions.ConwayMaxwellPoisson (A, B, random);
                case DistributionType.Geometric: return new MathNet.Numerics.Distributions.Geometric (A, random);
                // Casts truncate A and B, so fractional counts are rounded toward zero.
                case DistributionType.HyperGeometric: return new MathNet.Numerics.Distributions.Hypergeometric (K, (int) A, (int) B, random);
                case DistributionType.Poisson: return new MathNet.Numerics.Distributions.Poisson (A, random);
                case DistributionType.Zipf: return new MathNet.Numerics.Distributions.Zipf (A, K, random);
                default: throw new System.InvalidOperationException ($"'{Type}' is not a known discrete distribution.");
            }
        }

        /// <summary>
        /// Statistics that MathNet does not support throw; each one falls back separately so one
        /// failure does not lose the others.
        /// </summary>
        private void HarvestProperties (MathNet.Numerics.Distributions.IDiscreteDistribution distribution) {
            try { Minimum = distribution.Minimum; } catch { Minimum = 0; }
            try { Maximum = distribution.Maximum; } catch { Maximum = int.MaxValue; }
            // An unsupported mode falls back to Minimum, so it must be read after Minimum is set.
            try { Mode = distribution.Mode; } catch { Mode = Minimum; }

            try { Mean = distribution.Mean; } catch { Mean = double.NaN; }
            try { Median = distribution.Median; } catch { Median = double.NaN; }
            try { Entropy = distribution.Entropy; } catch { Entropy = double.NaN; }
            try { Variance = distribution.Variance; } catch { Variance = double.NaN; }
            try { Deviation = distribution.StdDev; } catch { Deviation = double.NaN; }
            try { Skewness = distribution.Skewness; } catch { Skewness = double.NaN; }

            // PDF and CDF keep delegates bound to the harvested instance, seeded with 0.
            try { PDF = distribution.Probability; } catch { PDF = null; }
            try { CDF = distribution.CumulativeDistribution; } catch { PDF = null; }
        }

        /// <summary>
        /// Tries to find the smallest viable nu inside an interval.
        /// </summary>
        /// <param name="lambda">The lambda in the Conway-Maxwell discrete Poisson distribution.</param>
        /// <param name="nu">The starting nu guess.</param>
        public static double ValidateConwayMaxwellNuParameter (double lambda, double nu) {

            // Ask whether the distribution is valid.
            bool IsValid (MathNet.Numerics.Distributions.ConwayMaxwellPoisson d) {
                // Only every tenth value from 0 to 500 is probed; a distribution whose mass falls
                // entirely between probes counts as invalid.
                const int maxRange = 500; // Max value in the range
                const int stepSize = 10; // Step size for optimisation
                // Optimised loop to check for any non-zero probability
                for (int i = 0; i <= maxRange; i += stepSize)
                    if (d.Probability (i) > 0) return true;

                return false; // All values are zero
            }

            // Now we need to perform a binary search.
            // First the trivial case.
            if (IsValid (new MathNet.Numerics.Distributions.ConwayMaxwellPoisson (lambda, nu))) return nu;

            // Bisection between the guess and 2 assumes nu = 2 is valid; it narrows to within 1e-8
            // of the smallest valid nu.
            double min = nu;
            double max = 2;
            do {
                nu = 0.5 * min + 0.5 * max;
                if (IsValid (new MathNet.Numerics.Distributions.ConwayMaxwellPoisson (lambda, nu))) max = nu;
                else min = nu;
            } while (max - min >= 1e-8);

            // Rounding to 5 decimals could move below the valid threshold, so one step of 0.00001
            // is added back when it does.
            double ceiled = System.Math.Round (nu, 5);
            if (ceiled < nu) ceiled += 0.00001;

            return ceiled;
        }
        #endregion

        /// <summary>
        /// These are filled by HarvestProperties from MathNet; NaN means the statistic is
        /// unavailable.
        /// </summary>
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }

        public int Mode { get; private set; }
        public double Mean { get; private set; }
        public double Median { get; private set; }
        public double Variance { get; private set; }
        public double Deviation { get; private set; }
        public double Entropy { get; private set; }
        public double Skewness { get; private set; }


        private System.Func<int, double> PDF { get; set; }
        private System.Func<double, double> CDF { get; set; }

        public override string ToString () {
            string name, paras;
            switch (Type) {
                case DistributionType.UniformDiscreet:
                    name = "Uniform";
                    paras = $"a:{A:0}, b:{B:0}";
                    break;
                case DistributionType.Bernoulli:
                    name = "Bernoulli";
                    paras = $"p:{A:0.0000}";
                    break;
                case DistributionType.Binomial:
                    name = "Binomial";
                    paras = $"p:{A:0.00}, n:{K}";
                    break;
                case DistributionType.Geometric:
                    name = "Geometric";
                    paras = $"p:{A:0.00}";
                    break;
                case DistributionType.HyperGeometric:
                    name = "Hyper-Geometric";
                    paras = $"pop:{K}, suc:{A:0}, draws:{B:0}";
                    break;
                case DistributionType.Zipf:
                    name = "Zipf";
                    paras = $"shape:{A:0.00}, n:{K}";
                    break;
                case DistributionType.Poisson:
                    name = "Poisson";
                    paras = $"λ:{A:0.00}";
                    break;
                case DistributionType.ConwayMaxwell:
                    name = "Conway-Maxwell";
                    paras = $"λ:{A:0.00}, ν:{B:0.00}";
                    break;
                default:
                    name = Type.ToString ();
                    paras = "???";
                    break;
            }
            return $"{name}({paras})";
        }

        /// <summary>
        /// Find the value of the commulative distribution function (CDF) aka. integral
        /// of the density function (PDF) over the interval [-Infinity, x]. The integral
        /// itself is non-continuous.
        /// </summary>
        /// <param name="x">The integration upper bound, bounless.</param>
        public double CumulativeAt (double x) {
            // NaN signals no cumulative function rather than throwing.
            if (CDF is null) return double.NaN;
            else return CDF (x);
        }

        public double ProbabilityAt (int i) {
            if (PDF is null) return double.NaN;
            return PDF (i);
        }

        /// <summary>
        /// Sampling builds a fresh MathNet instance with the caller's generator, so samples do not
        /// use the fixed-seed instance.
        /// </summary>
        public int[] CreateSampling (System.Random random, int count) {
            if (count < 0) throw new System.ArgumentOutOfRangeException ("count");
            if (count == 0) return new int[0];

            // Prepare.
            var dda = Create (random);
            int[] sampling = new int[count];
            dda.Samples (sampling);
            return sampling;
        }

        /// <summary>
        /// Limits previews to at most 101 integers starting no lower than -10, so unbounded
        /// supports stay drawable.
        /// </summary>
        public (int minimum, int maximum) GetRelevantInterval () {
            int low = Minimum;
            int right = Maximum;
            low = low.Clip (-10, int.MaxValue);
            right = right.Clip (low + 1, low + 100);
            return (low, right);
        }



        public void GetPreview (out int[] i, out double[] pdf, out double[] cdf) {
            var bounds = GetRelevantInterval ();
            i = bounds.minimum.ArrayTo (bounds.maximum + 1);
            pdf = new double[i.Length];
            cdf = new double[i.Length];

            for (int j = 0; j < i.Length; j++) {
                // PDF can be null, but we don't want to fail here.
                try { pdf[j] = ProbabilityAt (i[j]); } catch { pdf[j] = 0; }
                // Same here.
                try { cdf[j] = CumulativeAt (i[j]); } catch { cdf[j] = 0; }
            }
        }

        // SERIALISATION

        private const string IoTypeKey = "type";
        /// <summary>
        /// Keys are the lowercased property names; renaming A, B or K changes the stored keys.
        /// </summary>
        public void Store (IWriter writer) {
            writer.Integer32 (IoTypeKey, (int) Type);
            writer.Number64 (nameof (A).ToLower (), A);
            writer.Number64 (nameof (B).ToLower (), B);
            writer.Integer32 (nameof (K).ToLower (), K);
        }

        /// <summary>
        /// Reading goes through the validating constructor, so corrupt stored parameters throw.
        /// </summary>
        public DiscreteDistribution (IReader reader)
            : this ((DistributionType) reader.Integer32 (IoTypeKey), reader.Number64 (nameof (A).ToLower ()),
                    reader.Number64 (nameof (B).ToLower ()), reader.Integer32 (nameof (K).ToLower ()) ) { }
    }
}
