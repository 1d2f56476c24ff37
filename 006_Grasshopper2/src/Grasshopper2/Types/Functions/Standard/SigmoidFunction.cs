using System;
using MathNet.Numerics;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// A sigmoid is an S-shaped curve between two asymptotes, passing through (<see cref="Centre"/>, (<see cref="Low"/> + <see cref="High"/>) / 2):<br/>
/// <c>Low + (High − Low) · s(u)</c> with <c>u = (x − Centre) / Scale</c>, where <c>s</c> is the profile of the chosen <see cref="Kind"/>.<br/>
/// Changing the <see cref="Kind"/> changes the function the same way in and out of the middle, so the inflection point and asymptotes are the same for all four kinds.
/// </summary>
[IoId("00000000-51a0-4b10-9c31-0a1b2c3d5e01")]
public sealed class SigmoidFunction : FunctionWithCaching
{
    /// <summary>The profile of the centred sigmoid, rising from 0 to 1: <c>1 / (1 + exp(−u))</c> for the logistic curve,
    /// <c>½(1 + erf u)</c> for the error function, <c>½ + arctan(u) / π</c>, or <c>½ + u / (2(1 + |u|))</c>.</summary>
    internal static double Profile(double u, SigmoidKind kind) => kind switch
    {
        SigmoidKind.Arctangent => Math.Atan(u) / Math.PI + 0.5,
        SigmoidKind.ErrorFunction => 0.5 * (1.0 + Maths.Erf(u)),
        SigmoidKind.Algebraic => 0.5 + u / (2.0 * (1.0 + Math.Abs(u))),
        _ => 1.0 / (1.0 + Math.Exp(-u)),
    };

    /// <summary>The slope of <see cref="Profile"/>: <c>exp(−u) / (1 + exp(−u))²</c> for the logistic curve,
    /// <c>1 / (π(1 + u²))</c> for the arc-tangent, <c>exp(−u²) / √π</c> for the error function
    /// and <c>½ / (1 + |u|)²</c> for the algebraic curve.</summary>
    internal static double ProfileSlope(double u, SigmoidKind kind)
    {
        switch (kind)
        {
            case SigmoidKind.Arctangent:
                return 1.0 / (Math.PI * (1.0 + u * u));
            case SigmoidKind.ErrorFunction:
                // exp(−u²)/√π is the slope of ½(1 + erf u). √π appears because erf carries a
                // factor of 2/√π.
                return Math.Exp(-u * u) / RootPi;
            case SigmoidKind.Algebraic:
                // Math.Pow(…, 2) is the square of (1 + |u|). The slope at u = 0 is ½, matching
                // Slope0.
                return 0.5 / Math.Pow(1.0 + Math.Abs(u), 2);
            default:
                // The logistic slope is even in u, so |u| is used to keep exp from overflowing. At
                // u = −800, exp(800) would be infinite and the result NaN, whereas exp(−800) gives
                // 0.
                var e = Math.Exp(-Math.Abs(u));
                var d = 1.0 + e;
                return e / (d * d);
        }
    }

    /// <summary>The profile's slope at its inflection point: <c>¼</c> for the logistic curve, <c>1 / √π</c> for
    /// the error function, <c>1 / π</c> for the arc-tangent and <c>½</c> for the algebraic curve.<br/>
    /// A <see cref="SigmoidFunction"/> with a given <c>Scale</c> has a slope of <c>(High − Low) · Slope0(Kind) / Scale</c> there,
    /// and the same slope whichever <see cref="Kind"/> of sigmoid it is.</summary>
    internal static double Slope0(SigmoidKind kind) => kind switch
    {
        SigmoidKind.Arctangent => 1.0 / Math.PI,
        SigmoidKind.ErrorFunction => 1.0 / RootPi,
        SigmoidKind.Algebraic => 0.5,
        _ => 0.25,
    };

    /// <summary>
    /// RootPi is a static readonly field declared after the members that use it, so it is
    /// initialised before any call to them.
    /// </summary>
    private static readonly double RootPi = Math.Sqrt(Math.PI);
    /// <summary>
    /// MinScale guards against zero scales, equal limits and vanishing slopes alike.
    /// </summary>
    private const double MinScale = 1e-12;

    private static readonly Nomen _nomen = new("Sigmoid", "A smooth S-shaped transition between two levels.",
      "Functions", "Statistics", 2);

    /// <summary>
    /// Initializes a new instance of the <see cref="SigmoidFunction"/> class.
    /// With a centre of 0, limits of 0 and 1 and a scale of 0.5.
    /// </summary>
    public SigmoidFunction() : this(0.0, 0.0, 1.0, 0.5, SigmoidKind.Logistic) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="SigmoidFunction"/> class.
    /// </summary>
    /// <param name="centre">The inflection point.</param>
    /// <param name="low">The asymptote at -∞.</param>
    /// <param name="high">The asymptote at +∞.</param>
    /// <param name="scale">Horizontal width of the transition.</param>
    /// <param name="kind">Which of the four sigmoid functions to use.</param>
    public SigmoidFunction(double centre, double low, double high, double scale, SigmoidKind kind)
      : base(_nomen)
    {
        Centre = centre;
        Low = low;
        High = high;
        // A scale of (nearly) zero is a step function, which a sigmoid can only approach; clamp to a steep but finite transition.
        Scale = Math.Abs(scale) < MinScale ? scale < 0.0 ? -MinScale : MinScale : scale;
        Kind = kind;
    }

    /// <summary>
    /// Initializes a new instance from its slope at the inflection point rather than its scale.
    /// </summary>
    /// <param name="centre">The inflection point.</param>
    /// <param name="low">The asymptote at -∞.</param>
    /// <param name="high">The asymptote at +∞.</param>
    /// <param name="slope">The derivative at <paramref name="centre"/>.</param>
    /// <param name="kind">Which of the four sigmoid functions to use.</param>
    public static SigmoidFunction FromSlope(double centre, double low, double high, double slope, SigmoidKind kind)
    {
        // Inverts SlopeAtCentre = rise·Slope0/scale. For a logistic curve with rise 2 and slope 1,
        // scale = 2·0.25/1 = 0.5.
        var rise = high - low;
        // A flat rise or a flat slope falls back to the minimum scale and avoids division by zero.
        // A negative slope gives a negative scale.
        var scale = Math.Abs(rise) < MinScale || Math.Abs(slope) < MinScale
                    ? MinScale
                    : rise * Slope0(kind) / slope;
        return new SigmoidFunction(centre, low, high, scale, kind);
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
        // These keys must match the deserialization constructor. Scale is stored after clamping,
        // so it round-trips unchanged.
        writer.Number64("Centre", Centre);
        writer.Number64("Low", Low);
        writer.Number64("High", High);
        writer.Number64("Scale", Scale);
        writer.Integer32("Kind", (int)Kind);
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    public SigmoidFunction(IReader reader)
      : this(
          reader.Number64("Centre"),
          reader.Number64("Low"),
          reader.Number64("High"),
          reader.Number64("Scale"),
          (SigmoidKind)reader.Integer32("Kind"))
    { }

    // ========================================
    // PROPERTIES
    // ========================================
    /// <summary>
    /// Inflection point where the function crosses its midpoint ((<see cref="Low"/> + <see cref="High"/>)/2) and has <see cref="SlopeAtCentre"/>.
    /// </summary>
    public double Centre { get; }

    /// <summary>
    /// Asymptote at -∞.
    /// </summary>
    public double Low { get; }

    /// <summary>
    /// Asymptote at +∞.
    /// </summary>
    public double High { get; }

    /// <summary>
    /// Horizontal width of the transition.
    /// </summary>
    public double Scale { get; }

    /// <summary>
    /// The value at the center, 50% between the high and the low limits.
    /// </summary>
    public double MidLevel => 0.5 * (Low + High);

    /// <summary>
    /// Slope at the inflection point.<br/>
    /// <c>{<see cref="High"/> − <see cref="Low"/>}·{<see cref="Slope0"/>(Kind) / <see cref="Scale"/>}</c>.
    /// </summary>
    public double SlopeAtCentre => (High - Low) * Slope0(Kind) / Scale;

    /// <summary>
    /// Which function to use.
    /// </summary>
    public SigmoidKind Kind { get; }

    /// <inheritdoc/>
    public override FunctionUi Ui => new SigmoidFunctionUi(this);

    // ========================================
    // FUNCTIONS
    // ========================================
    /// <inheritdoc/>
    public override double Y(double x)
    {
        double range = High - Low;

        // If the two asymptotes are the same, the function is constant at their shared level.
        if (Math.Abs(range) < MinScale) return MidLevel;

        var u = (x - Centre) / Scale;
        return Low + range * Profile(u, Kind);
    }

    /// <summary>The slope of the sigmoid at a parameter, without differentiating.<br/>
    /// <c>(<see cref="High"/> − <see cref="Low"/>) · <see cref="ProfileSlope"/>((x − <see cref="Centre"/>) / <see cref="Scale"/>) / <see cref="Scale"/></c></summary>
    internal double Slope(double x)
    {
        var range = High - Low;
        if (Math.Abs(range) < MinScale)
            return 0.0;

        var u = (x - Centre) / Scale;
        // This is the chain rule on Profile((x − Centre)/Scale), which is why it divides by Scale.
        return range * ProfileSlope(u, Kind) / Scale;
    }

    /// <inheritdoc/>
    protected override Function EmitDerivative() => new SigmoidDerivative(this);

    /// <inheritdoc/>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
        // Six widths either side of the centre.
        var d = Math.Max(6.0 * Math.Abs(Scale), 1e-3);
        x0 = Centre - d;
        x1 = Centre + d;
        // The y range comes from the asymptotes directly, which keeps it correct when High is
        // below Low.
        y0 = Math.Min(Low, High);
        y1 = Math.Max(Low, High);

        // Nudge the viewport limits for a margin.
        var m = 0.15 * Math.Max(y1 - y0, 1.0);
        y0 -= m;
        y1 += m;
    }
}

/// <summary>
/// The derivative of a <see cref="SigmoidFunction"/>.
/// </summary>
[IoId("00000000-51a0-4b10-9c31-0a1b2c3d5e03")]
internal sealed class SigmoidDerivative : FunctionF<SigmoidFunction>
{
    public SigmoidDerivative(SigmoidFunction f)
        : base(new Nomen("Sigmoidʹ", "Derivative of a Sigmoid function."), f)
    { }

    public SigmoidDerivative(IReader reader) : base(reader) { }

    /// <inheritdoc/>
    public override double Y(double x) => F.Slope(x);
}
