/*
 * Edits a DivisionFunction through two referent arguments: dividend F at index 0 and divisor G at
 * index 1. CreateFromArguments reads both back by those indices to build a new DivisionFunction.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-8cdc-4c8d-be11-0124089faf4f")]
internal sealed class DivisionFunctionUi : FunctionUi<DivisionFunction>
  {
  //***************************************************************************
  public DivisionFunctionUi(DivisionFunction function)
    : base(function,AbstractIcon.FromName("Division"))
    {
    Arguments.AddReferent(
      0,
      int.MinValue,
      new("F","Dividend."),
      UiNumber.Standard(-10.0M,10.0M),
      function.F);

    // The divisor is the second argument at index 1, matching Arguments[1] in CreateFromArguments.
    Arguments.AddReferent(
      1,
      0,
      new("G","Divisor."),
      UiNumber.Standard(-10.0M,10.0M,1.0M),
      function.G);
    }

  //***************************************************************************
  public DivisionFunctionUi(IReader reader)
    : base(reader)
    { }

  //***************************************************************************
  protected override DivisionFunction CreateFromArguments()
    => new(Arguments[0].ToFunction(),Arguments[1].ToFunction());

  //***************************************************************************
  protected override bool AssumeContinuous => false;
  }
