/*
 * Creates a quadratic Function f(x)=a(x−h)²+v from three numbers and outputs it as a library
 * ParabolaFunction.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;

namespace MathsComponents.Functions;

[IoId("00000000-6de9-496f-9eb7-aca1ebb7adfe")]
[Author("ObleDor")]
public sealed class ParabolaFunction : Component
{
    public ParabolaFunction()
      : base(new Nomen("Parabola Function", "Create a parabola in the form $f(x) = a(x-h)²+v$.", "Maths", "Function", 1, Rank.Normal))
    {
    }

    public ParabolaFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // The defaults a=1, h=0, v=0 give f(x)=x². By the formula, h and v place the vertex, so
        // h=2, v=-1 moves it to (2,-1).
        inputs.AddNumber("Quadratic Argument", "a", "Quadratic argument.").Set(1.0);
        inputs.AddNumber("Horizontal Offset", "h", "Horizontal offset argument.").Set(0.0);
        inputs.AddNumber("Vertical Offset", "v", "Vertical offset argument.").Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Second degree polynomial in the form $f(x) = a(x-h)²+v$.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.ParabolaFunction));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double a);
        access.GetItem(1, out double h);
        access.GetItem(2, out double v);

        // The constructor receives the arguments in input order a, h, v, with no checks; a=0 is
        // passed through as is.
        Function parabola = new Grasshopper2.Types.Functions.Standard.ParabolaFunction(a, h, v);
        access.SetItem(0, parabola);
    }
}
