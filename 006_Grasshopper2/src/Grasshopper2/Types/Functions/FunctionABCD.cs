/*
 * Adds parameter D, stored under "D" after A, B and C. IsUndefined becomes true at construction
 * when the inherited flag is set or D is NaN, so a single NaN among the four parameters is enough.
 */
using System.ComponentModel;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class FunctionABCD : FunctionABC
  {
    protected FunctionABCD(Nomen nomen, double a, double b, double c, double d) : base(nomen, a, b, c)
    {
      D = d;
      IsUndefined = base.IsUndefined || double.IsNaN(D);
    }

    protected FunctionABCD(IReader reader) : base(reader)
    {
      D = reader.Number64("D");
      IsUndefined = base.IsUndefined || double.IsNaN(D);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Number64("D", D);
    }

    public override bool IsUndefined { get; }

    public double D { get; }
  }
}
