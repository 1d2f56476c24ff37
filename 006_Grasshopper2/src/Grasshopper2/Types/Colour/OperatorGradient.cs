/*
 * Combines two gradients colour by colour with one arithmetic operation, keeping both operands and
 * the operator so the result can be stored, read back and remapped. The public constructor derives
 * a mapping that spans both operands' apparent domains, while Remap keeps the same operands and
 * swaps only the mapping.
 */
using GrasshopperIO;
using System;
using System.Linq;

namespace Grasshopper2.Types.Colour
{
  [IoId("00000000-75d2-42d3-b907-4ae1bdf993ec")]
  sealed class OperatorGradient : Gradient
  {
    public OperatorGradient(Gradient a, Gradient b, Arithmetic.Operation operation) : this(a, b, operation, CombinedMapping(a, b))
    {
    }
    private static GradientMapping CombinedMapping(Gradient a, Gradient b)
    {
      // The mapping covers the union of both apparent domains; for example, A at (0, 1) and B at
      // (0.5, 2) give a mapping of (0, 2).
      return new GradientMapping(Math.Min(a.ApparentDomain.Item1, b.ApparentDomain.Item1), Math.Max(a.ApparentDomain.Item2, b.ApparentDomain.Item2));
    }
    /// <summary>
    /// Both the public constructor and Remap go through here, so a null operand is rejected on
    /// either path.
    /// </summary>
    private OperatorGradient(Gradient a, Gradient b, Arithmetic.Operation operation, GradientMapping mapping) : base(mapping)
    {
      this.A = a ?? throw new ArgumentNullException(nameof(a));
      this.B = b ?? throw new ArgumentNullException(nameof(b));
      this.Operator = operation;
    }


    #region IO
    public OperatorGradient(IReader reader) : base(reader)
    {
      A = reader.Storable<Gradient>("A");
      B = reader.Storable<Gradient>("B");
      // These keys match the ones Store writes, and the operator travels as its integer value.
      Operator = (Arithmetic.Operation)reader.Integer32("Operator");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("A", A);
      writer.Storable("B", B);
      writer.Integer32("Operator", (int)Operator);
    }

    #endregion

    public Arithmetic.Operation Operator { get; }
    public Gradient A { get; }
    public Gradient B { get; }

    public override (double lower, double upper) IntrinsicDomain
    {
      get
      {
        var domainA = A.IntrinsicDomain;
        var domainB = B.IntrinsicDomain;
        // For example, intrinsic domains (0, 1) and (-1, 0.5) combine to (-1, 1).
        return (Math.Min(domainA.lower, domainB.lower), Math.Max(domainA.upper, domainB.upper));
      }
    }

    protected override Colour? ColourAtInternal(double gradientParameter)
    {
      // The combined mapping spans both apparent domains, so the parameter is a world value of
      // both operands and each is sampled there through its own mapping.
      if (!A.ColourAt(gradientParameter, out Colour? a)) { return null; }
      if (!B.ColourAt(gradientParameter, out Colour? b)) { return null; }
      // If either gradient has no colour there, or the operator is not one of the four listed, the
      // result is null.
      switch (Operator)
      {
        case Arithmetic.Operation.Add: return a + b;
        case Arithmetic.Operation.Sub: return a - b;
        case Arithmetic.Operation.Mul: return a * b;
        case Arithmetic.Operation.Div: return a / b;
      }
      return null;
    }

    public override Gradient? Remap(GradientMapping newMapping)
    {
      // The new gradient shares the same operand instances and replaces only the mapping.
      return new OperatorGradient(A, B, Operator, newMapping);
    }
  }
}
