/*
 * Builds f(x)=ax+b from two numbers and emits it as a Function. When the slope is zero it returns
 * the library ConstantFunction instead of LinearFunction.
 */
#pragma warning disable CA1812

using System;

using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using System.Drawing;
using Eto.Drawing;
using System.Numerics;
using Grasshopper2.Types;

namespace MathsComponents.Functions;

[IoId("00000000-d5fe-40bc-ad0a-44ad5361fe41")]
[Author("ObleDor")]
public sealed class LinearFunction : Component
{
    public LinearFunction()
      : base(new Nomen("Linear Function", "Create a linear function in the form $f(x) = ax+b$.", "Maths", "Function", 1, Rank.Normal))
    {
    }

    public LinearFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // Defaults a=1, b=0 produce the identity f(x)=x.
        inputs.AddNumber("Linear Argument", "a", "Linear argument, or 'slope' of function.").Set(1.0);
        inputs.AddNumber("Constant Argument", "b", "Constabt argument, or 'intercept' of function.").Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Linear function in the form $f(x) = ax+b$.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.LinearFunction));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double a);
        access.GetItem(1, out double b);

        // Equals treats 0.0 and -0.0 alike, so either slope gives a constant. For a=0, b=3 the
        // output is the constant 3, while a=2, b=3 yields 2x+3. NaN never equals 0.0, so it takes
        // the linear branch.
        if (a.Equals(0.0))
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.ConstantFunction(b));
        else
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.LinearFunction(a, b));
    }
}
