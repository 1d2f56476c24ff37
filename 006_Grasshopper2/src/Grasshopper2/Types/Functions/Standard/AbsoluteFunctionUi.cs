/*
 * Editor for an AbsoluteFunction with two arguments, input F and baseline B. Each is seeded from
 * the function's current F and G, and a new AbsoluteFunction is rebuilt from their values.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-d920-4be7-93d4-56715ca9eba8")]
  internal sealed class AbsoluteFunctionUi : FunctionUi<AbsoluteFunction>
  {
    public AbsoluteFunctionUi(AbsoluteFunction function) : base(function, AbstractIcon.FromName("AbsoluteFunction"))
    {
      Arguments.AddReferent(0, int.MinValue,     new Nomen("F", "Absolute input"), UiNumber.Standard(-10, 10, 0, 2), function.F);
      Arguments.AddReferent(1, 0, new Nomen("B", "Absolute baseline"), UiNumber.Standard(-10, 10, 0, 2), function.G);
    }

    public AbsoluteFunctionUi(IReader reader)
      : base(reader)
    { }

    protected override AbsoluteFunction CreateFromArguments()
    {
      // Argument 0 feeds F and argument 1 feeds the baseline G, matching the order in which the
      // constructor registered them.
      return new AbsoluteFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
    }
  }
}
