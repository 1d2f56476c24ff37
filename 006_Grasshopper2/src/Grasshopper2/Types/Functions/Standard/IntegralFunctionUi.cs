/*
 * Gives the integral operator one referent argument holding its base function. Each rebuild wraps
 * whatever function argument 0 then yields in a new IntegralFunction.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-24bf-4b33-8d3e-9a8bccaa17f5")]
  sealed class IntegralFunctionUi : FunctionUi<IntegralFunction>
  {
    public IntegralFunctionUi(IntegralFunction function) : base(function, AbstractIcon.FromName(nameof(IntegralFunction)))
    {
      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function"),
        UiNumber.Standard(-10, 10, 0, 2), function.F);
    }

    public IntegralFunctionUi(IReader reader) : base(reader) { }

    protected override IntegralFunction CreateFromArguments() => new(Arguments[0].ToFunction());
  }
}
