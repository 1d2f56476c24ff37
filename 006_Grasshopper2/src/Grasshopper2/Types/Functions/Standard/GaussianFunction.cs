using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using MathNet.Numerics.Distributions;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard
{
    /// <summary>
    /// Provides access to the Gaussian or 'bell-shaped' distribution function.
    /// </summary>
    [IoId("00000000-0D98-47EA-8986-33E145EE017E")]
    public class GaussianFunction : FunctionWithCaching
    {
        private readonly Normal _normal;

        /// <summary>
        /// Initializes a standard Gaussian function.
        /// </summary>
        public GaussianFunction() : this(0.0, 1.0, 1.0) { }

        /// <summary>
        /// Creates a Gaussian function from a peak point and a point one deviation away.
        /// </summary>
        public static GaussianFunction FromPoints(Point2d p0, Point2d p1)
        {
            double mean = p0.X;
            // The distance in x from the peak point sets the deviation, and the sign of that
            // distance does not matter.
            double stdev = Math.Abs(p1.X - p0.X);

            // A zero peak height or a zero deviation gives a curve that is zero everywhere, with a
            // factor of 0 and a deviation of 1.
            if (Math.Abs(p0.Y) < 1e-128)
                return new GaussianFunction(mean, 1.0, 0.0);

            if (stdev < 1e-128)
                return new GaussianFunction(mean, 1.0, 0.0);

            // The density at the mean is 1/√(2πσ²), so the factor scales the peak to p0.Y. For
            // example, σ = 1 gives a peak density of about 0.3989.
            double ratio = NormalMeanElevation(stdev);
            double u = p0.Y / ratio;
            return new GaussianFunction(mean, stdev, u);
        }

        internal static double NormalMeanElevation(double deviation)
        {
            double den = Math.Sqrt(Maths.Tau * deviation * deviation);
            return 1.0 / den;
        }

        /// <summary>
        /// Initializes a Gaussian function.
        /// </summary>
        public GaussianFunction(double mean, double deviation, double factor) : base(_nomen)
        {
            // A NaN deviation or factor makes the mean and factor NaN as well, so the function is
            // consistently undefined.
            bool undefined = double.IsNaN(deviation) || double.IsNaN(factor);
            if (undefined)
            {
                mean = double.NaN;
                factor = double.NaN;
            }

            Mean = mean;
            Factor = factor;
            Deviation = deviation;
            _normal = undefined ? new Normal(0.0, 1.0) : new Normal(mean, deviation);
        }

        /// <inheritdoc/>
        public override void Store(IWriter writer)
        {
            writer.Number64("Mean", Mean);
            writer.Number64("Deviation", Deviation);
            writer.Number64("Factor", Factor);
        }

        /// <summary>
        /// Initializes a Gaussian function from serialised archive data.
        /// </summary>
        public GaussianFunction(IReader reader) : this(
            reader.Number64("Mean"),
            reader.Number64("Deviation"),
            reader.Number64("Factor"))
        {
        }

        /// <summary>
        /// Gets the <i>mean</i> or <i>location</i> of the distribution, μ.
        /// </summary>
        public double Mean { get; }

        /// <summary>
        /// Gets the <i>amplitude</i> of the distribution, usually always one.
        /// </summary>
        public double Factor { get; }

        /// <summary>
        /// Gets the <i>scale factor</i> of the distribution, δ.
        /// </summary>
        public double Deviation { get; }

        /// <inheritdoc/>
        public override FunctionUi Ui => new GaussianFunctionUi(this);

        /// <inheritdoc/>
        public override double Y(double x)
        {
            return Factor * _normal.Density(x);
        }

        /// <inheritdoc/>
        public override double Integrate(double x0, double x1)
        {
            // The integral is the factor times the difference of the normal CDF at the two ends.
            double c0 = Factor * _normal.CumulativeDistribution(x0);
            double c1 = Factor * _normal.CumulativeDistribution(x1);
            return (c1 - c0);
        }

        /// <inheritdoc/>
        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            // Five deviations on each side cover almost all of the curve's mass. Sort keeps the
            // bounds ordered when the deviation or the factor is negative.
            x0 = Mean - 5.0 * Deviation;
            x1 = Mean + 5.0 * Deviation;

            y0 = 0.0;
            y1 = Y(Mean);

            Maths.Sort(ref x0, ref x1);
            Maths.Sort(ref y0, ref y1);
        }

        private static readonly Nomen _nomen = new Nomen(
            "Gaussian",
            "The statistical Normal distribution, or 'bell curve'.",
            "Functions", "Statistics",
            1, Rank.Important);
    }
}
