/*
 * Editor for PositiveFunction that shows the wrapped function as one referent argument in slot 0.
 * It rebuilds a PositiveFunction from that slot when the arguments change.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-a560-46f9-93e9-533d3152234a")]
  internal sealed class PositiveFunctionUi : FunctionUi<PositiveFunction>
  {
    public PositiveFunctionUi(PositiveFunction function) : base(function, AbstractIcon.FromName("PositiveFunction"))
    {
      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Positive argument"),
        UiNumber.Standard(-10.0M, 10.0M, 0.0M, 2), function.F);
    }

    public PositiveFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override PositiveFunction CreateFromArguments()
    {
      // Slot 0 is the index the constructor registered the referent under.
      return new PositiveFunction(Arguments[0].ToFunction());
    }
  }
}
