/*
 * Creates a logarithm Function from a base, a lower domain limit and an optional x-intercept.
 * Process fills in the intercept when it is missing, then passes both the base and the intercept
 * through RectifyPositive. It finally constructs the library LogarithmFunction with base, limit
 * and intercept in that order.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace MathsComponents.Functions;

[IoId("00000000-ff01-40d4-a15d-133244132644")]
[Author("ObleDor")]
public sealed class LogarithmFunction : Component
{
    public LogarithmFunction()
      : base(new Nomen("Logarithm Function", "Create a logarithm out of a custom base and a lower limit.", "Maths", "Function", 1, Rank.Vital))
    {
    }

    public LogarithmFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Base", "B", "Logarithm base. Must be a positive number which is not extremely close to zero.", new UiNumber(2, 2.71828182845904m, 2, 10));
        inputs.AddNumber("Limit", "L", "Lower limit of logarithm domain. Logarithms typically have a lower limit at zero, but this can adjusted by moving the entire function left or right.").Set(0.0);
        inputs.AddNumber("Zero", "Z", "Optional x-intercept of the function. When omitted, the limit+1 is used.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Logarithm function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("LogarithmFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double a);
        access.GetItem(1, out double L);

        // GetItem returns false when the optional Zero input is empty. The fallback sits one unit
        // past the limit, so L=0 gives Z=1.
        if (!access.GetItem(2, out double Z))
            Z = (L + 1);

        // The base is checked against 1e-12 and the intercept against L + 1e-4. Both go by ref, so
        // RectifyPositive may replace them. The defaulted intercept is checked too, because the
        // default is set before this step.
        access.RectifyPositive(ref a, 1e-12, "logarithm base");
        access.RectifyPositive(ref Z, L + 1e-4, "logarithm zero");

        Function log = new Grasshopper2.Types.Functions.Standard.LogarithmFunction(a, L, Z);
        access.SetItem(0, log);
    }
}
