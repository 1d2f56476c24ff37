using System;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// The sign of a function.
/// </summary>
[IoId("00000000-e804-481e-a54b-f0f0ce270709")]
public sealed class SignFunction : FunctionF<Function>
{
    private static readonly Nomen _nomen = new("Sign", "Returns the sign of a function.", "Operators", "Map", 1, Rank.Hidden);

    /// <inheritdoc cref="SignFunction"/>
    public SignFunction(Function f) : base(_nomen, f) { }

    /// <summary>
    /// Constructor for deserialization.
    /// </summary>
    public SignFunction(IReader reader) : base(reader) { }

    /// <inheritdoc/>
    protected override Function EmitDerivative()
    {
        // The sign of a function is piecewise constant, so the derivative is zero everywhere. The
        // jumps at roots are not represented.
        return 0;
    }

    /// <inheritdoc/>
    public override string Notation => $"Sign({F.Notation})";

    /// <inheritdoc/>
    public override double Y(double x)
    {
        // Math.Sign throws on NaN, so a NaN value is passed on as NaN.
        double y = F.Y(x);
        return double.IsNaN(y) ? double.NaN : Math.Sign(y);
    }

    /// <inheritdoc/>
    public override Pole[]? Poles(double x0, double x1)
    {
        // No poles are reported, because the sign only ever takes the values −1, 0 and 1.
        return null;
    }
}
