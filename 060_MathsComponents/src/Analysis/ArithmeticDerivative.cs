/*
 * Reads an integer numerator and denominator and rejects a zero denominator with an error.
 * Otherwise it passes the fraction to Maths.ArithmeticDerivative. The resulting fraction is
 * written three ways: as a double, and as separate numerator and denominator outputs.
 */
using Grasshopper2;
using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Analysis;

[IoId("00000000-5fb8-44a6-813f-2306f4836f33")]
[Author("ObleDor")]
public sealed class ArithmeticDerivative: Component
{
    /// <inheritdoc />
    public ArithmeticDerivative()
        : base(
            new Nomen(
                "Arithmetic Derivative",
                "Compute the arithmetic derivative of a fraction.",
                "Maths",
                "Special",
                10,
                (Rank)(-1)))
    {
    }

    /// <inheritdoc />
    public ArithmeticDerivative(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddInteger("Numerator", "A", "Numerator of fraction.")
            .Set(2);

        inputs.AddInteger("Denominator", "B", "Denominator of fraction.")
            .Set(1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Derivative.", "dx", "Derivative as a number.");
        // The BigInteger filter on both part outputs lets them carry the derivative's numerator
        // and denominator as they come, with no narrowing to int.
        outputs.AddNumeric("Numerator", "Aʹ", "Numerator of derivative.")
            .ExoticFilter = NumericFilter.BigInteger;
        outputs.AddNumeric("Denominator", "Bʹ", "Denominator of derivative.")
            .ExoticFilter = NumericFilter.BigInteger;
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out int a);
        access.GetItem(1, out int b);

        // This check has to come before the Fraction is built, and it returns before any SetItem,
        // so all three outputs stay empty for a zero denominator.
        if (b == 0)
        {
            access.AddError("Invalid fraction.", "The denominator may not be zero.");
            return;
        }

        var derivative = Maths.ArithmeticDerivative(new Fraction(a, b));

        access.SetItem(0, derivative.ToDouble());
        access.SetItem(1, derivative.Numerator);
        access.SetItem(2, derivative.Denominator);
    }
}
