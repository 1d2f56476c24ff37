/*
 * Edits a CrossRatioFunction through four function referents, one per child and each ranged −10 to
 * 10. The function is rebuilt from them in F, G, H, J order.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-ca7d-45ae-b5fb-fa2f6abc7d85")]
sealed class CrossRatioFunctionUi : FunctionUi<CrossRatioFunction>
{
  public CrossRatioFunctionUi(CrossRatioFunction function) : base(function, AbstractIcon.FromName(nameof(CrossRatioFunction)))
  {
    Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First function."), UiNumber.Standard(-10, 10), function.F);
    Arguments.AddReferent(1, 0, new Nomen("G", "Second function."), UiNumber.Standard(-10, 10), function.G);
    Arguments.AddReferent(2, 1, new Nomen("H", "Third function."), UiNumber.Standard(-10, 10), function.H);
    Arguments.AddReferent(3, 2, new Nomen("J", "Fourth function."), UiNumber.Standard(-10, 10), function.J);
  }

  public CrossRatioFunctionUi(IReader reader) : base(reader)
  {
  }

  protected override CrossRatioFunction CreateFromArguments()
  {
    // Indices 0 to 3 must match the order in which the referents were added, otherwise the
    // children would be passed in a different order.
    return new CrossRatioFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction(), 
      Arguments[2].ToFunction(), Arguments[3].ToFunction());
  }
}
