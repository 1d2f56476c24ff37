/*
 * Reduces isovist ray vectors to coverage and distance statistics. Each ray must carry the factor
 * and fraction metadata set by the isovist components. A ray counts as a hit when its factor is
 * below 1, and hits add their fraction to the coverage and their length to the running min, max,
 * sum and sum of squares. A single pass gives the count, the extremes, the mean and the population
 * standard deviation, which are rounded before output; with no hits every output is zero.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// Compute coverage and visibility statistics for a collection of isovist rays.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-c0e2-4a18-8b3c-7d4f9a6e15b0")]
    public sealed class IsovistCoverage : Component
    {
        /// <summary>
        /// Create a new instance of this component.
        /// </summary>
        public IsovistCoverage()
          : base(new Nomen("Isovist Coverage",
              "Compute coverage and visibility statistics for a collection of isovist rays.",
              "Intersect", "Relation", 4))
        { }

        /// <summary>
        /// Constructor used while reading the component from IO.
        /// </summary>
        /// <param name="reader">Reader that was used to construct the component.</param>
        public IsovistCoverage(IReader reader) : base(reader) { }

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        /// <param name="inputs">Input parameter container to use.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddVector("Rays", "Ry",
              "Isovist rays. Use the Rays output of an Isovist 2D or Isovist 3D component.", Access.Twig);
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        /// <param name="outputs">Output parameter container to use.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            // Outputs are written in this order, at indices 0 to 5, by both exits of Process.
            outputs.AddNumber("Coverage", "Cv",
              "Fraction of the original sampling dome occupied by rays that hit an obstacle.", Access.Item);
            outputs.AddInteger("Hits", "Ht",
              "Number of rays that hit an obstacle.", Access.Item);
            outputs.AddNumber("Mininum Distance", "D↓",
              "Smallest visible distance among hit rays, or zero if there were no hits.", Access.Item);
            outputs.AddNumber("Mean Distance", "D•",
              "Average visible distance among hit rays, or zero if there were no hits.", Access.Item);
            outputs.AddNumber("Maximum Distance", "D↑",
              "Largest visible distance among hit rays, or zero if there were no hits.", Access.Item);
            outputs.AddNumber("Distance Deviation", "Sd",
              "Standard deviation of visible distance among hit rays, or zero if there were no hits.", Access.Item);
        }

        /// <summary>
        /// This is where all the fun happens.
        /// </summary>
        /// <param name="access">Access object that can be used to retrieve data from input parameters and
        /// to store data in output parameters.</param>
        protected override void Process(IDataAccess access)
        {
            // An empty rays twig is reported here. The loop below still handles a twig with no
            // usable items by falling through to the zero outputs.
            access.GetITwig(0, out ITwig rays);
            access.VerifyTwigItemCount(rays, 1, int.MaxValue, "rays");

            double coverageSum = 0.0;
            int hits = 0;

            // Min starts at positive infinity so that the first hit always replaces it. The no-hit
            // branch keeps this value from being output.
            double minDist = double.PositiveInfinity;
            double maxDist = 0.0;
            double sumDist = 0.0;
            double sumSqDist = 0.0;

            double factor = 0.0;
            double fraction = 0.0;

            // Null leaves and items that are not vectors are skipped without a message.
            for (int i = 0; i < rays.LeafCount; i++)
            {
                if (rays.NullAt(i))
                    continue;

                if (rays.ItemAt(i) is not Vector3d vector)
                    continue;

                MetaData meta = rays.MetaAt(i);
                // The non-short-circuiting & means both lookups run for every ray, and the ray is
                // skipped with a warning only when neither key is found.
                if (!meta.TryGet(Isovist.MetaFactor, out factor)
                  & !meta.TryGet(Isovist.MetaFraction, out fraction))
                {
                    access.AddWarning("Missing Meta Data", $"Isovist rays that do not contain {Isovist.MetaFactor} and {Isovist.MetaFraction} meta data are skipped.");
                    continue;
                }

                // A factor of 1 or more means the ray reached the sample horizon without hitting
                // anything, so it adds nothing to any statistic.
                if (factor >= 1.0)
                    continue;

                // Each hit adds its share of the sampling dome. With 200 rays at 0.005 each, 50
                // hits give a coverage of 0.25.
                coverageSum += fraction;
                hits++;

                double dist = vector.Length;
                if (dist < minDist)
                    minDist = dist;
                if (dist > maxDist)
                    maxDist = dist;
                sumDist += dist;
                // Keeping the sum of squares lets the variance be computed after the loop without
                // a second pass.
                sumSqDist += dist * dist;
            }

            if (hits == 0)
            {
                access.SetItem(0, 0.0);
                access.SetItem(1, hits);
                access.SetItem(2, 0.0);
                access.SetItem(3, 0.0);
                access.SetItem(4, 0.0);
                access.SetItem(5, 0.0);
                return;
            }

            double mean = hits > 0 ? sumDist / hits : 0;
            // This is the population variance, E[d squared] minus the squared mean, clamped at
            // zero against rounding. For distances 3 and 5: mean 4, mean square 17, variance 1 and
            // deviation 1.
            double variance = hits > 0 ? Math.Max(0, sumSqDist / hits - mean * mean) : 0;
            double deviation = Math.Sqrt(variance);

            // Coverage and deviation are rounded to 3 decimals, and the distances to 5.
            access.SetItem(0, Math.Round(coverageSum, 3));
            access.SetItem(1, hits);
            access.SetItem(2, Math.Round(minDist, 5));
            access.SetItem(3, Math.Round(mean, 5));
            access.SetItem(4, Math.Round(maxDist, 5));
            access.SetItem(5, Math.Round(deviation, 3));
        }
    }
}
