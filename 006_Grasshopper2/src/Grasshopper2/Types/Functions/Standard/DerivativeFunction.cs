/*
 * Wraps a base function F and evaluates its derivative, which is fetched once at construction and
 * reused for values, poles and holes. Integration undoes the differentiation: the definite
 * integral is F(x1)−F(x0), and the antiderivative is F shifted to read zero at x=0. The default
 * instance differentiates a parabola.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-E7EF-4CA4-BA45-593FB17B0A3A")]
public sealed class DerivativeFunction : FunctionF<Function>
  {
  //***************************************************************************
  public DerivativeFunction()
    : this(new ParabolaFunction(0.2,0.0,0.0))
    { }

  //***************************************************************************
  public DerivativeFunction(Function f)
    : base(_nomen,f)
    {
    // A missing derivative is replaced by constant zero, so Y, Poles and Holes always have a
    // function to ask.
    CachedDerivative = f.Derivative ?? new ConstantFunction(0.0);
    }

  //***************************************************************************
  public DerivativeFunction(IReader reader)
    : base(reader)
    {
    // Only F is restored from storage; its derivative is requested again.
    CachedDerivative = F.Derivative ?? new ConstantFunction(0.0);
    }

  //***************************************************************************
  static readonly Nomen _nomen = new("Derivative","Returns the derivative of a function: $fʹ(x)$",chapter:"Operators",section:"Calculus",0,Rank.Important);

  //***************************************************************************
  public override FunctionUi Ui => new DerivativeFunctionUi(this);

  //***************************************************************************
  Function CachedDerivative { get; }

  //***************************************************************************
  public override double Y(double x)
    => CachedDerivative?.Y(x) ?? 0.0;

  //***************************************************************************
  public override Pole[] Poles(double x0,double x1)
    => CachedDerivative?.Poles(x0,x1);

  //***************************************************************************
  public override Interval[] Holes(double x0,double x1)
    => CachedDerivative?.Holes(x0,x1);

  //***************************************************************************
  public override double Integrate(double x0,double x1)
    {
    // By the fundamental theorem of calculus, integrating fʹ gives F(x1)−F(x0); e.g. F(x)=x² on
    // 1..3 gives 9−1=8.
    var y0 = F.Y(x0);
    var y1 = F.Y(x1);
    return y1-y0;
    }

  //***************************************************************************
  protected override Function EmitIntegral()
    {
    var f = F;
    // F is shifted so the antiderivative is zero at the origin; e.g. F(x)=x²+3 gives x². If F(0)
    // is NaN or already zero, F is returned unchanged.
    var cDelta = f.Y(0.0);
    if(double.IsNaN(cDelta)||cDelta==0.0) return f;
    return f-(Function)cDelta;
    }
  }
