/*
 * Builds a standard hyperbola Function from four numeric inputs and emits it as a single function
 * output. Process reads the inputs by index and hands them to the library HyperbolaFunction. This
 * component class has the same name inside its own namespace, so the library type is written out
 * in full.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using System.Numerics;
using Grasshopper2.Types.Numeric;

namespace MathsComponents.Functions;

[IoId("00000000-7d92-4df7-852f-c61bd8263c20")]
[Author("ObleDor")]
public sealed class HyperbolaFunction : Component
{
    public HyperbolaFunction()
      : base(new Nomen("Hyperbola Function", "Create a hyperbola in the form $f(x) = (ax+b) + d/(x-c)$.", "Maths", "Function", 1, Rank.Vital))
    {
    }

    public HyperbolaFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // With the defaults a=0.5, b=2, c=2, d=1, the description's formula gives f(x) = 0.5x + 2
        // + 1/(x−2), with its pole at x=2.
        inputs.AddNumber("Asymptote Slope", "a", "Linear argument for the slope of the asymptote.").Set(0.5);
        inputs.AddNumber("Asymptote Intercept", "b", "Constant argument for the intercept of the asymptote.").Set(2.0);
        inputs.AddNumber("Pole Offset", "c", "Horizontal offset for pole location.").Set(2.0);
        inputs.AddNumber("Vertical Scale", "d", "Vertical scaling factor.").Set(1.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "First degree hyperbola in the form $f(x) = (ax+b) + d/(x-c)$.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.HyperbolaFunction));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double a);
        access.GetItem(1, out double b);
        access.GetItem(2, out double c);
        access.GetItem(3, out double d);

        // The constructor receives the arguments in a, b, d, c order, not in input index order;
        // keep that order when changing the inputs.
        Function HyperbolaFunc = new Grasshopper2.Types.Functions.Standard.HyperbolaFunction(a, b, d, c);
        access.SetItem(0, HyperbolaFunc);
    }
}
