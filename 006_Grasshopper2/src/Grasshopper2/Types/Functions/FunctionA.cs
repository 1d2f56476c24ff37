/*
 * Adds one stored parameter, A, to FunctionWithCaching: Store writes it under "A" after the base
 * data, and the reader constructor reads that key back. IsUndefined is true exactly when A is NaN,
 * and is fixed at construction.
 */
using System.ComponentModel;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class FunctionA : FunctionWithCaching
  {
    protected FunctionA(Nomen nomen, double a) : base(nomen)
    {
      A = a;
      IsUndefined = double.IsNaN(A);
    }

    protected FunctionA(IReader reader) : base(reader)
    {
      A = reader.Number64("A");
      IsUndefined = double.IsNaN(A);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Number64("A", A);
    }

    public virtual bool IsUndefined { get; }

    public double A { get; }
  }
}
