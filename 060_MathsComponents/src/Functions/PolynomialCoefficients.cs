/*
 * Reads the coefficient list from a Function that implements IPolynomial and outputs it as a whole
 * list. Any other kind of function leaves the output unset and raises an error that names the
 * function.
 */
#pragma warning disable CA1812

using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Functions.Standard;

namespace MathsComponents.Functions;

[IoId("00000000-9ee7-4653-9e8e-5b30811d4f61")]
[Author("ObleDor")]
public sealed class PolynomialCoefficients : Component
{
    public PolynomialCoefficients()
      : base(new Nomen("Polynomial Coefficients", "Find the coefficients of a polynomial function in the form $ax⁵ + bx⁴ + … + c$.", "Maths", "Function", 1, Rank.Vital))
    {
    }

    public PolynomialCoefficients(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // A default parabola lets the component produce coefficients with nothing connected.
        inputs.AddFunction("Polynomial Function", "Fp", "Polynomial function.").Set(new Grasshopper2.Types.Functions.Standard.ParabolaFunction());
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Coefficients", "Cf", "Coefficients for the given polynomial from lowest to highest degree.", Grasshopper2.Parameters.Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Function poly);

        // The pattern match both tests and casts. The Coefficients go out through SetTwig because
        // the output was declared with twig access.
        if (poly is IPolynomial polynomial)
            access.SetTwig(0, polynomial.Coefficients);
        else
            access.AddError("Invalid function type.", "Function '" + poly.Nomen.Name + "' is not a kind of polynomial.");
    }
}
