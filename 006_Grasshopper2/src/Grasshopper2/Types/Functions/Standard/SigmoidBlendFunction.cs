using System;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// A sigmoid blend between two functions: it starts at <see cref="Minimum"/>, ends at <see cref="Maximum"/> and
/// transitions between them about <see cref="Midpoint"/>.<br/>
/// The transition is <c>F(x) + (G(x) − F(x)) · s(u)</c>,
/// where <c>s</c> runs from 0 to 1 and <c>u</c> is the signed distance from the midpoint,
/// scaled by <see cref="Speed"/> so that the blend's slope at the midpoint equals that speed.<br/>
/// In contrast to <see cref="SigmoidFunction"/>, the limits are functions rather than constants.
/// </summary>
[IoId("00000000-8505-4f45-990f-021819b29bfe")]
public sealed class SigmoidBlendFunction : FunctionFG<Function, Function>
{
    private static readonly Nomen _nomen = new("Sigmoid Blend", "An S-shaped transition between a minimum and a maximum function.",
      "Operators", "Calculus", 2);

    /// <summary>
    /// Initializes a new instance of the <see cref="SigmoidBlendFunction"/> class.
    /// On x(0, 1) with a midpoint of 0 and a speed of 1 (a logistic curve between <c>0</c> and <c>1</c>).
    /// </summary>
    public SigmoidBlendFunction() : this(new ScalarFunction(0.0), new ScalarFunction(1.0), 0.0, 1.0, SigmoidKind.Logistic) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="SigmoidBlendFunction"/> class.
    /// </summary>
    /// <param name="minimum">The function approached at the start of the transition.</param>
    /// <param name="maximum">The function approached at the end of the transition.</param>
    /// <param name="midpoint">Where the transition takes place.</param>
    /// <param name="speed">The slope of the blend at <paramref name="midpoint"/>.</param>
    /// <param name="kind">Which of the four functions to use.</param>
    public SigmoidBlendFunction(Function minimum, Function maximum, double midpoint, double speed, SigmoidKind kind)
      : base(_nomen, minimum, maximum)
    {
        // Midpoint, Speed and Kind are not validated. A speed of zero makes U, and so the weight,
        // constant.
        Midpoint = midpoint;
        Speed = speed;
        Kind = kind;
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    public SigmoidBlendFunction(IReader reader)
      : base(reader)
    {
        // These keys must match the ones written by Store. Kind is stored as its integer value.
        Midpoint = reader.Number64("Midpoint");
        Speed = reader.Number64("Speed");
        Kind = (SigmoidKind)reader.Integer32("Kind");
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
        // The base class stores the two limit functions, and the base reader constructor restores
        // them.
        base.Store(writer);
        writer.Number64("Midpoint", Midpoint);
        writer.Number64("Speed", Speed);
        writer.Integer32("Kind", (int)Kind);
    }

    // ========================================
    // PROPERTIES
    // ========================================
    /// <summary>The function approached at the start of the transition.</summary>
    public Function Minimum => F;

    /// <summary>The function approached at the end of the transition.</summary>
    public Function Maximum => G;

    /// <summary>Where the transition takes place.</summary>
    public double Midpoint { get; }

    /// <summary>The slope of the blend at <see cref="Midpoint"/>.</summary>
    public double Speed { get; }

    /// <summary>Which of the four functions to use for the blend.</summary>
    public SigmoidKind Kind { get; }

    /// <inheritdoc/>
    public override FunctionUi Ui => new SigmoidBlendFunctionUi(this);

    // ========================================
    // FUNCTIONS
    // ========================================
    /// <summary>The signed distance from the midpoint, scaled so that the blend's slope there equals <see cref="Speed"/>.</summary>
    private double U(double x) => Speed * (x - Midpoint) / SigmoidFunction.Slope0(Kind);

    /// <summary>
    /// The weight of the maximum function at a parameter: 0 at the start, 1 at the end.<br/>
    /// The minimum function has weight <c>1 − <see cref="Weight"/></c>.
    /// </summary>
    internal double Weight(double x) => SigmoidFunction.Profile(U(x), Kind);

    /// <summary>The slope of <see cref="Weight"/> at a parameter.</summary>
    internal double WeightSlope(double x) => SigmoidFunction.ProfileSlope(U(x), Kind) * Speed / SigmoidFunction.Slope0(Kind);

    /// <inheritdoc/>
    public override double Y(double x)
    {
        var f = F.Y(x);
        var g = G.Y(x);
        // At the midpoint the weight is ½, so Y is the average of the two limits there.
        return f + (g - f) * Weight(x);
    }

    /// <inheritdoc/>
    protected override Function EmitDerivative() => new SigmoidBlendDerivative(this);

    /// <inheritdoc/>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
        // About six characteristic widths either side of the midpoint, at most 1000 units; 10 units for a (nearly) flat blend.
        var d = Math.Abs(Speed) > 1e-3
                ? Math.Min(6.0 * SigmoidFunction.Slope0(Kind) / Math.Abs(Speed), 1000.0)
                : 10.0;
        // For the logistic kind with speed 1, d = 6·0.25/1 = 1.5, so the estimated domain is
        // Midpoint ± 1.5.
        x0 = Midpoint - d;
        x1 = Midpoint + d;
        // The y range is sampled from the actual blend, because the limits are functions and not
        // constant levels.
        AutoCoDomain(x0, x1, out y0, out y1, 100);

        // Nudge the viewport limits for a margin.
        var m = 0.15 * Math.Max(y1 - y0, 1.0);
        // For a range of 0 to 1 the margin is 0.15, giving −0.15 to 1.15. Ranges narrower than 1
        // still get a margin of at least 0.15.
        y0 -= m;
        y1 += m;
    }
}

/// <summary>
/// The derivative <c>Fʹ + (Gʹ − Fʹ)·w + (G − F)·wʹ</c> of a <see cref="SigmoidBlendFunction"/>.
/// </summary>
[IoId("00000000-13bf-422e-a764-7aa6a7b58a94")]
internal sealed class SigmoidBlendDerivative : FunctionF<SigmoidBlendFunction>
{
    public SigmoidBlendDerivative(SigmoidBlendFunction f)
        : base(new Nomen("Sigmoid Blendʹ", "Derivative of a Sigmoid Blend function."), f)
    { }

    public SigmoidBlendDerivative(IReader reader) : base(reader) { }

    /// <inheritdoc/>
    public override double Y(double x)
    {
        var blend = F;
        // This is the product rule applied to f + (g − f)·w. It relies on WeightSlope already
        // containing the chain factor Speed / Slope0.
        var weight = blend.Weight(x);
        var f = blend.F.Y(x);
        var g = blend.G.Y(x);
        var fʹ = blend.F.Derivative.Y(x);
        var gʹ = blend.G.Derivative.Y(x);
        return fʹ + (gʹ - fʹ) * weight + (g - f) * blend.WeightSlope(x);
    }
}
