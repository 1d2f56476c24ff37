/*
 * Adds a third parameter, C, stored under "C" after A and B. IsUndefined is fixed at construction
 * as the inherited flag or C being NaN, so any NaN among A, B and C marks the function undefined.
 */
using System.ComponentModel;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class FunctionABC : FunctionAB
  {
    protected FunctionABC(Nomen nomen, double a, double b, double c) : base(nomen, a, b)
    {
      C = c;
      IsUndefined = base.IsUndefined || double.IsNaN(C);
    }

    protected FunctionABC(IReader reader) : base(reader)
    {
      C = reader.Number64("C");
      IsUndefined = base.IsUndefined || double.IsNaN(C);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Number64("C", C);
    }

    public override bool IsUndefined { get; }

    public double C { get; }
  }
}
