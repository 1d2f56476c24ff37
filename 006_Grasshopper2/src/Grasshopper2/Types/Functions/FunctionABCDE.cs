/*
 * Adds a fifth parameter, E, stored under "E" after A through D. IsUndefined is computed once in
 * each constructor from the inherited flag and a NaN check on E, so any NaN among the five
 * parameters marks the function undefined.
 */
using System.ComponentModel;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class FunctionABCDE : FunctionABCD
  {
    protected FunctionABCDE(Nomen nomen, double a, double b, double c, double d, double e) : base(nomen, a, b, c, d)
    {
      E = e;
      IsUndefined = base.IsUndefined || double.IsNaN(E);
    }

    protected FunctionABCDE(IReader reader) : base(reader)
    {
      E = reader.Number64("E");
      IsUndefined = base.IsUndefined || double.IsNaN(E);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Number64("E", E);
    }

    public override bool IsUndefined { get; }

    public double E { get; }
  }
}
