/*
 * Applies a chosen unary arithmetic operation to another function's value at each x, and saves the
 * operation as an integer.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-123b-451a-81b7-d4149b264b93")]
public sealed class UnaryArithmeticFunction : FunctionF<Function>
{
  public UnaryArithmeticFunction(Function underlying, Arithmetic.Unary unary)
    : base(new Nomen("Arithmetic function", "Applied a standard unary function."), underlying)
  {
    Unary = unary;
  }

  public UnaryArithmeticFunction(IReader reader)
    : base(reader)
  {
    // The enum is read back from its integer value, so changing the enum's numbering would change
    // what saved files mean.
    Unary = (Arithmetic.Unary)reader.Integer32("Unary");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Integer32("Unary", (int)Unary);
  }

  public Arithmetic.Unary Unary { get; }

  /// <summary>
  /// The enum member's name becomes the operator text in front of F's notation.
  /// </summary>
  public override string Notation => $"{Unary}({F.Notation})";

  public override double Y(double x)
  {
    var a = F.Y(x);
    return (double)Arithmetic.Apply(Unary, a);
  }
}
