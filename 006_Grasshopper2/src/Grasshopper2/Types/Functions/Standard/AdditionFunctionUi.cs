/*
 * Provides the graph-editing counterpart of AdditionFunction: the constructor registers two
 * referent number arguments seeded from the function's F and G summands, and CreateFromArguments
 * rebuilds a new AdditionFunction from those two arguments after they are edited.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-1b54-4481-a8e4-debe583b54c9")]
sealed class AdditionFunctionUi : FunctionUi<AdditionFunction>
{
  public AdditionFunctionUi(AdditionFunction function)
    : base(function, AbstractIcon.FromName("Addition"))
  {
    Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First summand."), UiNumber.Standard(-10, 10, 0, 2), function.F);
    Arguments.AddReferent(1, 0, new Nomen("G", "Second summand."), UiNumber.Standard(-10, 10, 0, 2), function.G);
  }

  public AdditionFunctionUi(IReader reader)
    : base(reader)
  { }

  protected override AdditionFunction CreateFromArguments() => new(Arguments[0].ToFunction(), Arguments[1].ToFunction());
}
