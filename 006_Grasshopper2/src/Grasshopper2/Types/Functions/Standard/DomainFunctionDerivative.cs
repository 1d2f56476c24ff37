/*
 * Differentiates a DomainFunction by evaluating the base function's derivative inside the same
 * region and returning NaN outside it, so the derivative shares the function's domain.
 */
using System;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-C4F0-4E34-9EC0-6B2789394AD8")]
internal sealed class DomainFunctionDerivative : FunctionF<DomainFunction>
  {
  //***************************************************************************
  public DomainFunctionDerivative(DomainFunction f)
    : base(new("Negʹ","Derivative of the Negative function."),f)
    { }

  //***************************************************************************
  public DomainFunctionDerivative(IReader reader)
    : base(reader)
    { }

  //***************************************************************************
  public override double Y(double x)
    {
    // The check uses the outer DomainFunction's region, while the slope comes from its wrapped
    // function F.F.
    if(F.Region.Contains(x,true))
      return
        F.F.Derivative.Y(x);
    return double.NaN;
    }
  }
