/*
 * Implements MathNet's IContinuousDistribution on top of two abstract members, Density and
 * CumulativeDistribution, which each subclass supplies. Summary statistics are given once to the
 * constructor, and subclasses may override them. Every sampling entry point goes through the
 * private Sample(Random), which draws from a piecewise-linear inverse-CDF table. That table is
 * built on the first draw by bisecting CumulativeDistribution over a support clamped to finite
 * bounds, and it is then cached for all later draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;
using Grasshopper2.Extensions;
using IContinuousDistribution = MathNet.Numerics.Distributions.IContinuousDistribution;

#nullable enable

namespace Grasshopper2.Types.Random
{
    abstract class AbstractContinuousDistribution : IContinuousDistribution
    {
        /// <summary>
        /// Resolution of the inverse-CDF table. A uniform draw is multiplied by this count to
        /// choose the table slot it falls in.
        /// </summary>
        const int CDFSamples = 512;
        const double CDFStep = 1.0 / CDFSamples;

        /// <summary>
        /// Null until the first draw, when CdfInverse fills it. After that, every later draw reuses
        /// the same array.
        /// </summary>
        private double[]? _cdfInverse;

        protected AbstractContinuousDistribution(System.Random? random,
            double minimum = 0.0, double maximum = double.PositiveInfinity,
            double mean = double.NaN, double mode = double.NaN, double median = double.NaN,
            double variance = double.NaN, double entropy = double.NaN, double skewness = 0.0)
        {
            // When no generator is given, a fixed seed of 0 is used, so separate instances built
            // without one produce the same sequence.
            RandomSource = random ?? new System.Random(0);

            Minimum = minimum;
            Maximum = maximum;

            Mean = mean;
            Mode = mode;
            Median = median;

            Variance = variance;
            // The square root of a NaN variance is NaN, so subclasses that pass no variance must
            // override StdDev to report a real value.
            StdDev = Math.Sqrt(variance);
            Entropy = entropy;
            Skewness = skewness;
        }

        public virtual double Mean { get; }
        public virtual double Mode { get; }
        public virtual double Median { get; }
        public virtual double Minimum { get; }
        public virtual double Maximum { get; }
        public virtual double Variance { get; }
        public virtual double StdDev { get; }
        public virtual double Entropy { get; }
        public virtual double Skewness { get; }

        public System.Random RandomSource { get; set; }

        /// <inheritdoc />
        public virtual double DensityLn(double x) => Math.Log(Density(x));

        /// <inheritdoc />
        public abstract double Density(double x);

        /// <inheritdoc />
        public abstract double CumulativeDistribution(double x);
        
        /// <inheritdoc />
        public double Sample()
        {
            return Sample(RandomSource);
        }

        /// <inheritdoc />
        public void Samples(double[] array)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = Sample(RandomSource);
        }

        /// <inheritdoc />
        public IEnumerable<double> Samples()
        {
            while (true) yield return Sample(RandomSource);
        }

        private double Sample(System.Random random)
        {
            var cdfInv = CdfInverse;

            // Sample the buffered, piece-wise linear approximation of the
            // inverse CDF. The error is bounded by the sample size.

            double rnd = random.NextDouble();
            // NextDouble lies in [0, 1), so imin ranges from 0 to 511. For example, rnd = 0.3
            // gives 153.6, which truncates to slot 153.
            int imin = (int)(rnd * CDFSamples);
            int imax = cdfInv.Length - 1;

            // Near both ends of the table, the code does not interpolate. It bisects the true CDF
            // inside a bracket two table slots wide, aiming at rnd itself.
            if (imin < 2)
            {
                return ReverseCDF(cdfInv[0], cdfInv[2], rnd);
            }
            else if (imin > imax - 2)
            {
                return ReverseCDF(cdfInv[imax - 2], cdfInv[imax], rnd);
            }
            else
            {
                const double epsilon = 1e-32;

                // Piecewise-linear interpolation.
                double η = rnd * CDFSamples - imin;
                // η is the fractional part of the scaled draw. For rnd = 0.3, η ≈ 0.6, and the
                // result is 0.4·cdfInv[153] + 0.6·cdfInv[154]. A draw exactly on a slot returns
                // that table entry directly.
                if (η < epsilon)
                    return cdfInv[imin];
                else
                {
                    double f1 = cdfInv[imin];
                    double f2 = cdfInv[imin + 1];
                    return (1.0 - η) * f1 + η * f2;
                }
            }
        }

        private double[] CdfInverse
        {
            get
            {
                var cdfInverse = _cdfInverse;
                if (cdfInverse is not null) return cdfInverse;

                // The table stores CDF levels spaced between CDF(min) and CDF(max), with the end
                // entries pinned to min and max. Each interior level is replaced by the x at which
                // the CDF reaches it, found by bisection over the whole interval.
                ResolveSamplingInterval(out double min, out double max);
                double cdfMin = CumulativeDistribution(min);
                double cdfMax = CumulativeDistribution(max);

                double[] array = cdfMin.ArrayTo(cdfMax, CDFSamples);
                array[0] = min;
                array[array.Length - 1] = max;
                for (int i = 1; i < array.Length - 1; i++)
                    array[i] = ReverseCDF(min, max, array[i]);
                _cdfInverse = array;

                return array;
            }
        }

        /// <summary>
        /// Bisects [x0, x1] for the point where the CDF equals y. This requires
        /// CumulativeDistribution to be non-decreasing on the bracket.
        /// </summary>
        private double ReverseCDF(double x0, double x1, double y)
        {
            double x;
            while (true)
            {
                double φ = x0 / 2.0 + x1 / 2.0;
                // Stops once the bracket holds fewer than 32 representable doubles according to
                // NumbersBetween, and returns the midpoint.
                if (x0.NumbersBetween(x1) < 32UL) return φ;

                double f = CumulativeDistribution(φ);
                // If the CDF returns NaN, neither comparison holds, so the loop ends and returns
                // the current midpoint.
                if (f < y)
                    x0 = φ;
                else if (f > y)
                    x1 = φ;
                else
                {
                    x = φ;
                    break;
                }
            }
            return x;
        }

        private void ResolveSamplingInterval(out double min, out double max)
        {
            // Some distributions might have infinite support. We need
            // to reduce those cases to finite intervals.
            min = Minimum;
            max = Maximum;

            // Infinite or huge bounds are clamped to ±1e9. For example, a support of [0, +∞) is
            // sampled over [0, 1e9].
            min = Math.Max(min, -1e9);
            max = Math.Min(max, +1e9);
        }
    }
}
