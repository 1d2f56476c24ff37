/*
 * Holds the function's Nomen and builds Derivative and Integral lazily, caching each on first
 * access so later reads return the same object. Unless a subclass overrides the Emit methods,
 * these are an ApproximateDerivative and an ApproximateIntegral of this function.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions
{
  public abstract class FunctionWithCaching : Function
  {
    protected FunctionWithCaching(Nomen nomen)
    {
      Nomen =  nomen ?? throw new ArgumentNullException(nameof(nomen));
    }

    protected FunctionWithCaching(IReader reader)
    {
      Nomen = reader.Storable<Nomen>("Nomen");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("Nomen", Nomen);
    }

    public sealed override Nomen Nomen { get; }

    /// <summary>
    /// Example: a Nomen named f gives "f(x)".
    /// </summary>
    public override string Notation => Nomen.Name + "(" + X+ ")";

    private Function _derivative = null;
    private Function _integral = null;

    public sealed override Function Derivative => _derivative ?? (_derivative = EmitDerivative());
    protected virtual Function EmitDerivative() => new ApproximateDerivative(this, 1);

    public sealed override Function Integral => _integral ?? (_integral = EmitIntegral());
    protected virtual Function EmitIntegral() => new ApproximateIntegral(this, 0.0001);
  }
}
