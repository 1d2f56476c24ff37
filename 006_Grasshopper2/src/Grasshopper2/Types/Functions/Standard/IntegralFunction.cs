/*
 * Wraps a function and evaluates its integral. The integral is fetched once from F.Integral when
 * the object is constructed or read, and is then reused for values, poles and holes.
 */
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-E2D0-4CFF-B8B5-7A5EC5D298E8")]
  public sealed class IntegralFunction : FunctionF<Function>
  {
    static readonly Nomen _nomen = new("Integral", "Returns the integral of a function: $F(x)$", "Operators", "Calculus");

    public IntegralFunction() : this(new ConstantFunction(0.2)) { }

    public IntegralFunction(Function f) : base(_nomen, f)
    {
      // A function without an integral falls back to the zero constant, so Y is then 0 everywhere.
      CachedIntegral = f.Integral ?? new ConstantFunction(0.0);
    }

    public IntegralFunction(IReader reader) : base(reader)
    {
      // On load, F comes from the base reader and the integral is derived from it again.
      CachedIntegral = F.Integral ?? new ConstantFunction(0.0);
    }

    public override FunctionUi Ui => new IntegralFunctionUi(this);

    public Function CachedIntegral { get; }

    public override double Y(double x)
    {
      if (CachedIntegral == null)
        return 0.0;
      return CachedIntegral.Y(x);
    }

    public override Pole[] Poles(double x0, double x1) => CachedIntegral?.Poles(x0, x1);

    public override Interval[] Holes(double x0, double x1) => CachedIntegral?.Holes(x0, x1);
  }
}
