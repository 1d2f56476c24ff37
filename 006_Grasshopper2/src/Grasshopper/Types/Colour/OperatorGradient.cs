/*
 * Combines two gradients by sampling both at the same parameter and applying one arithmetic
 * operation to the two colours. The domain spans both inputs, Remap applies to both inputs, and
 * storage records A, B and the operation as an integer.
 */
using System;
using GrasshopperIO;

namespace Grasshopper.Types.Colour
{
  [IoId("00000000-75d2-42d3-b907-4ae1bdf993ec")]
  sealed class OperatorGradient : Gradient
  {
    public OperatorGradient(Gradient a, Gradient b, Arithmetic.Operation operation)
    {
      A = a ?? throw new ArgumentNullException(nameof(a));
      B = b ?? throw new ArgumentNullException(nameof(b));
      Operator = operation;
    }
    public OperatorGradient(IReader reader)
    {
      A = reader.Storable<Gradient>("A");
      B = reader.Storable<Gradient>("B");
      Operator = (Arithmetic.Operation)reader.Integer32("Operator");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("A", A);
      writer.Storable("B", B);
      writer.Integer32("Operator", (int)Operator);
    }

    public Arithmetic.Operation Operator { get; }
    
    public Gradient A { get; }
    public Gradient B { get; }

    /// <summary>
    /// Spans both domains: A (0,1) and B (0.5,2) give (0,2).
    /// </summary>
    public override (double Min, double Max) Domain
    {
      get
      {
        var aa = A.Domain;
        var bb = B.Domain;

        return (Math.Min(aa.Min, bb.Min), Math.Max(aa.Max, bb.Max));
      }
    }
    /// <summary>
    /// Operation values other than the four handled cases throw ArgumentException instead of
    /// returning false.
    /// </summary>
    public override bool ColourAt(double parameter, out Colour colour)
    {
      A.ColourAt(parameter, out Colour a);
      B.ColourAt(parameter, out Colour b);

      switch (Operator)
      {
        case Arithmetic.Operation.Add:
          colour = a + b;
          return true;
        case Arithmetic.Operation.Sub:
          colour = a - b;
          return true;
        case Arithmetic.Operation.Mul:
          colour = a * b;
          return true;
        case Arithmetic.Operation.Div:
          colour = a / b;
          return true;
      }

      throw new ArgumentException("Unknown operator: " + Operator.ToString());
    }
    public override Gradient Remap(double s0, double s1, double t0, double t1)
    {
      return new OperatorGradient(A.Remap(s0, s1, t0, t1), B?.Remap(s0, s1, t0, t1), Operator);
    }
  }
}
