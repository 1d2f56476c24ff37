/*
 * Edits a DerivativeFunction through one referent argument at index 0 that holds the base
 * function. CreateFromArguments turns it back into a new DerivativeFunction.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-8007-4a14-9d4c-0cce8aac2d59")]
internal sealed class DerivativeFunctionUi : FunctionUi<DerivativeFunction>
  {
  //***************************************************************************
  public DerivativeFunctionUi(DerivativeFunction function)
    : base(function,AbstractIcon.FromName("DerivativeFunction"))
    {
    // Index 0 must match the Arguments[0] read in CreateFromArguments.
    Arguments.AddReferent(
      0,
      int.MinValue,
      new("F","Base function"),
      UiNumber.Standard(-10.0M,10.0M),
      function.F);
    }

  //***************************************************************************
  public DerivativeFunctionUi(IReader reader)
    : base(reader)
    { }

  //***************************************************************************
  protected override DerivativeFunction CreateFromArguments()
    => new(Arguments[0].ToFunction());
  }
