/*
 * Fits a function of a chosen kind through 2D samples under a chosen error metric, can discard
 * badly fitted samples, and reports the function, per-sample deviations, the kept sample indices
 * and an error figure. The trimming inputs and the index output are hidden parameters grouped
 * under "Trimming". Process reads the inputs and, when trimming is on but no threshold was given,
 * derives one from the samples. It then runs FunctionFitter.Fit, computes residuals for every
 * sample and computes the error only over the inliers the fitter returned. Warnings follow when a
 * trimming goal was not met.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathsComponents.Functions
{
    using AuthorAttribute = Grasshopper2.AuthorAttribute;

    [GrasshopperIO.IoId("00000000-398f-47b7-9c11-f1506d391335")]
    [Author("ObleDor")]
    public sealed class FitFunction : ModularComponent
    {
        public FitFunction() : base(new Grasshopper2.UI.Nomen("Fit Function", "Fit a function of a specific type through a set of $(x,y)$ samples.", "Maths", "Function", 2)) { }
        public FitFunction(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            (inputs.RegularAdder.AddUvPoint("Samples", "Sm", "Two-dimensional samples to fit.", Access.Twig, Requirement.MustExist) as Parameter<Point2d>).Set(new[] { new Point2d(0, 1), new Point2d(1, 0), new Point2d(2, 2), new Point2d(3, 1), new Point2d(4, 4) });
            inputs.RegularAdder.AddEnum("Type", "Tp", "Type of function to fit.", FitKind.Quadratic);
            inputs.RegularAdder.AddEnum("Metric", "Mt", "Error metric to minimise during fitting.", FitMetric.LeastSquares);
            inputs.AddHiddenEnum("Trimming", "Tr", "Mechanism for discarding badly fitted samples between fitting rounds.", "Trimming", OpenColor.Red8, FitTrimming.None);
            inputs.AddHiddenNumber("Threshold", "Th", "Optional trimming threshold, interpreted by the trimming mechanism. A percentage of samples to discard for `Percentage` trimming, a deviation limit for `Deviation` trimming, a multiple of the standard deviation for `Sigma` trimming, or an error value to reach for `Error Target` trimming.", "Trimming", OpenColor.Red6, Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddFunction("Function", "Fn", "Function of the chosen type which best fits the samples.");
            outputs.RegularAdder.AddNumber("Deviations", "Dv", "Signed vertical deviation of the fitted function from each sample.", Access.Twig);
            outputs.AddHiddenInteger("Indices", "Ix", "Indices of the samples used in the final fit.", "Trimming", OpenColor.Red8, Access.Twig);
            outputs.RegularAdder.AddNumber("Error", "Er", "Total deviation of the samples used in the final fit, according to the chosen metric. `Root Mean Square` for least squares, `Mean Absolute Deviation` for least deviations, and `Largest Absolute Deviation` for minimax.");
        }

        /// <summary>
        /// Supplies a fallback threshold, plus a tag for the warning text. Percentage and Sigma get
        /// the fixed values 10 and 3 without any fitting. Deviation gets three times the noise
        /// estimate. Any other mode scales the noise by metric: 1× for least squares, 0.8× for
        /// least deviations and 3× otherwise.
        /// </summary>
        private static double AutomaticThreshold(FitTrimming trimming, FitMetric metric, FitKind kind, Point2d[] points, out string tag)
        {
            if (trimming == FitTrimming.Percentage) { tag = "10%"; return 10.0; }
            if (trimming == FitTrimming.Sigma) { tag = "3 sigma"; return 3.0; }

            double noise = NoiseEstimate(kind, points);

            if (trimming == FitTrimming.Deviation) { tag = "3 sigma"; return 3.0 * noise; }
            switch (metric)
            {
                case FitMetric.LeastSquares: tag = "1 sigma"; return noise;
                case FitMetric.LeastDeviations: tag = "0.8 sigma"; return 0.8 * noise;
                default: tag = "3 sigma"; return 3.0 * noise;
            }
        }

        /// <summary>
        /// Estimates sample noise robustly. It fits once with least deviations and no trimming,
        /// takes the absolute residuals of the returned inliers, and returns 1.4826 times their
        /// median, the usual factor that turns a median absolute deviation into a normal standard
        /// deviation. For example, magnitudes 0.1, 0.2 and 0.4 give 1.4826 × 0.2 ≈ 0.297.
        /// </summary>
        private static double NoiseEstimate(FitKind kind, Point2d[] points)
        {
            var fn = FunctionFitter.Fit(points, kind, FitMetric.LeastDeviations, FitTrimming.None, 0.0, out var inliers);
            // A failed fit, like residuals that are all NaN below, gives an estimate of 0, so any
            // threshold scaled from it is also 0.
            if (fn == null) return 0.0;

            var magnitudes = new List<double>(inliers.Length);
            foreach (int ix in inliers)
            {
                double deviation = Math.Abs(fn.Y(points[ix].X) - points[ix].Y);
                if (!double.IsNaN(deviation)) magnitudes.Add(deviation);
            }
            if (magnitudes.Count == 0) return 0.0;

            return 1.4826 * Maths.Median(magnitudes);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point2d> twig);
            access.GetItem(1, out FitKind kind);
            access.GetItem(2, out FitMetric metric);
            access.GetItem(3, out FitTrimming trimming);
            var points = twig.ToItemArray(ToArrayMethod.Always);

            // A false return means the optional threshold is absent. Only then, and only with
            // trimming on, is a substitute derived and the warning raised.
            if (!access.GetItem(4, out double threshold) && trimming != FitTrimming.None)
            {
                threshold = AutomaticThreshold(trimming, metric, kind, points, out string tag);
                access.AddWarning("Unspecified Threshold", $"Trimming requires a threshold value. A substitute of {tag} was derived from the samples, but a deliberate value specified by the user is almost certainly to be preferred.");
            }

            var fn = FunctionFitter.Fit(points, kind, metric, trimming, threshold, out var inliers);
            if (fn == null)
            {
                access.AddError("Failed Fit", "The samples do not contain sufficient distinct x-coordinates for this type of function, or no fit could be computed.");
                return;
            }

            // Residuals cover every sample, trimmed ones included, as fitted minus sampled y, so
            // the Deviations output lines up index for index with the input samples.
            var residuals = new double[points.Length];
            for (int ix = 0; ix < points.Length; ix++)
            {
                residuals[ix] = fn.Y(points[ix].X) - points[ix].Y;
            }

            // The first pass accumulates a sum of squares, a sum of absolute values or a running
            // maximum. The second pass turns the first two into an RMS and a mean. For example,
            // deviations 1, −1 and 2 give √(6/3) ≈ 1.414 for least squares, 4/3 ≈ 1.333 for least
            // deviations and 2 for minimax.
            double error = 0.0;
            foreach (int ix in inliers)
            {
                double dev = residuals[ix];
                switch (metric)
                {
                    case FitMetric.LeastSquares: error += dev * dev; break;
                    case FitMetric.LeastDeviations: error += Math.Abs(dev); break;
                    case FitMetric.Minimax: error = Math.Max(error, Math.Abs(dev)); break;
                }
            }
            // The length check avoids dividing by zero; with no inliers the error stays 0.
            if (inliers.Length > 0)
            {
                switch (metric)
                {
                    case FitMetric.LeastSquares: error = Math.Sqrt(error / inliers.Length); break;
                    case FitMetric.LeastDeviations: error /= inliers.Length; break;
                }
            }

            if (trimming == FitTrimming.Target && error > threshold)
            {
                access.AddWarning("Unobtainable Error Target", "After discarding as many samples as the function type allows, the fitting error still exceeds the threshold.");
            }
            if (trimming == FitTrimming.Deviation)
            {
                foreach (int ix in inliers)
                {
                    // A negative threshold counts as 0 here, so any nonzero inlier residual
                    // triggers the warning. The loop stops at the first such sample, so the
                    // warning is added once.
                    if (Math.Abs(residuals[ix]) > Math.Max(threshold, 0.0))
                    {
                        access.AddWarning("Unobtainable Deviation Limit", "After discarding as many samples as the function type allows, some remaining samples still deviate beyond the threshold.");
                        break;
                    }
                }
            }

            access.SetItem(0, fn);
            access.SetTwig(1, Garden.TwigFromList(residuals, default(IEnumerable<MetaData>), default(IEnumerable<bool>)));
            access.SetTwig(2, Garden.TwigFromList(inliers, default(IEnumerable<MetaData>), default(IEnumerable<bool>)));
            access.SetItem(3, error);
        }
    }
}
