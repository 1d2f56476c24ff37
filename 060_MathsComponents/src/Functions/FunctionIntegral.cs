/*
 * Exposes the Integral property of an incoming Function as a component and reports whether that
 * integral is an approximation. Process reads the single function input and writes its Integral to
 * output 0. It then derives output 1 from the runtime type name of that result.
 */
#pragma warning disable CA1812

using System;
using System.Linq;

using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types.Functions.Standard;

namespace MathsComponents.Functions;

[IoId("00000000-746a-4e46-9563-3671897a97d1")]
[Author("ObleDor")]
public sealed class FunctionIntegral : Component
{
    public FunctionIntegral()
      : base(new Nomen("Function Integral", "Find the indefinite integral of a function.", "Maths", "Function", 0, Rank.Vital))
    {
    }

    public FunctionIntegral(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // The input defaults to a cosine function, so the component yields a result before
        // anything is connected.
        inputs.AddFunction("Function", "f", "Function to evaluate.").Set(new Grasshopper2.Types.Functions.Standard.CosineFunction());
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Integral", "F", "Indefinite integral function of $f(x)$.");
        outputs.AddBoolean("Approximate", "~", "Indicates the integral function is an approximation.");
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(IntegralFunction));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Function f);

        Function result = f.Integral;
        access.SetItem(0, result);
        // True only when the result's type name contains "ApproximateIntegral"; every other
        // integral type reports false.
        access.SetItem(1, result.GetType().Name.Contains("ApproximateIntegral"));
    }
}
