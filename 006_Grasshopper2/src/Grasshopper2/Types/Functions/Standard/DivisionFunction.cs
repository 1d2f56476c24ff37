/*
 * Divides one function by another point by point, returning NaN where the divisor is exactly zero.
 * The derivative is composed symbolically from both operands and their derivatives with the
 * quotient rule. When all four are approximate derivatives, a numeric ApproximateDerivative of the
 * quotient itself is used instead.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-EF48-4785-92FB-1EB16FC2FF9A")]
public sealed class DivisionFunction : FunctionFG<Function,Function>
  {
  //***************************************************************************
  public DivisionFunction()
    : this(new CosineFunction(),new LinearFunction(0.2,0.0))
    { }

  //***************************************************************************
  public DivisionFunction(Function f,Function g)
    : base(_nomen,f,g)
    { }

  //***************************************************************************
  public DivisionFunction(IReader reader)
    : base(reader)
    { }

  //***************************************************************************
  static readonly Nomen _nomen = new("Division","Ratio of two functions: $f(x) / g(x)$",chapter:"Operators",section:"Arithmetic",slot:1);

  //***************************************************************************
  public override FunctionUi Ui => new DivisionFunctionUi(this);

  //***************************************************************************
  public override string Notation => $"({F.Notation})/({G.Notation})";

  //***************************************************************************
  public override double Y(double x)
    {
    var g = G.Y(x);
    // A zero divisor yields NaN rather than an infinity; e.g. the default cos(x)/(0.2x) is NaN at
    // x=0.
    if(g.Equals(0.0)) return double.NaN;
    return F.Y(x)/g;
    }

  //***************************************************************************
  protected override Function EmitDerivative()
    {
    var df = F.Derivative;
    var dg = G.Derivative;

    if(df is ApproximateDerivative && dg is ApproximateDerivative && F is ApproximateDerivative && G is ApproximateDerivative)
      return new ApproximateDerivative(this,1);

    // Quotient rule (fʹg−fgʹ)/g², built from Function operators so the result is itself a
    // function.
    return (df*G-F*dg)/(G*G);
    }
  }
