/*
 * Edits a transition function through three function arguments: A feeds F, B feeds G and the
 * factor feeds H. The factor slider is limited to 0..1 and starts at 0.5.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using IReader = GrasshopperIO.IReader;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-6faa-4545-aa5d-d1b8dd35e5e7")]
internal sealed class TransitionFunctionUi : FunctionUi<TransitionFunction>
{
  public TransitionFunctionUi(TransitionFunction function)
    : base(function, AbstractIcon.FromResource(typeof(TransitionFunction)))
  {
    Arguments.AddReferent(0, int.MinValue, new Nomen("A", "First function."), UiNumber.Standard(-10m, 10m, decimals: 2), function.F);
    Arguments.AddReferent(1, 0, new Nomen("B", "Second function."), UiNumber.Standard(-10m, 10m, 2, decimals: 2), function.G);
    Arguments.AddReferent(2, 1, new Nomen("F", "Transition factor from A to B."), UiNumber.Standard(0, 1, 0.5m, decimals: 2), function.H);
  }

  public TransitionFunctionUi(IReader reader)
    : base(reader)
  {
  }

  protected override TransitionFunction CreateFromArguments()
  {
    // The indices must stay in the constructor's order, because swapping 0 and 1 would swap which
    // function h = 0 selects.
    return new(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Arguments[2].ToFunction());
  }
}
