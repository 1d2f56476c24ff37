/*
 * Wraps another gradient and passes each lookup parameter through a unary arithmetic function
 * before sampling it. Domain comes from A, and storage writes A plus the function as an integer.
 */
using GrasshopperIO;

namespace Grasshopper.Types.Colour
{
  using Functions;

  [IoId("00000000-f02c-4f0b-b1ba-d98142d21876")]
  internal sealed
    class UnaryGradient : Gradient
  {
    public UnaryGradient(Gradient a, Functions.Arithmetic.Unary function)
    {
      A = a ?? throw new System.ArgumentNullException(nameof(a));
      Function = function;
    }

    public UnaryGradient(IReader reader)
    {
      A = reader.Storable<Gradient>("A");
      Function = (Functions.Arithmetic.Unary)reader.Integer32("Function");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("A", A);
      writer.Integer32("Function", (int)Function);
    }

    public Functions.Arithmetic.Unary Function { get; }
    public Gradient A { get; }

    public override (double, double) Domain => A.Domain;

    public override bool ColourAt(double parameter, out Colour colour)
    {
      // Because Apply's result is dynamic, the ColourAt overload on A is picked at run time.
      dynamic value = Functions.Arithmetic.Apply(Function, parameter);
      return A.ColourAt(value, out colour);
    }

    public override Gradient Remap(double s0, double s1, double t0, double t1)
    {
      // The inner gradient is remapped, and the function still runs before it.
      return new UnaryGradient(A.Remap(s0, s1, t0, t1), Function);
    }
  }
}
