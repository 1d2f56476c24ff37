/*
 * Adds parameter B after A, written under "B" after the inherited data and read back by that key.
 * The IsUndefined override is set once per constructor and is true when the inherited flag is set
 * or B is NaN.
 */
using System.ComponentModel;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class FunctionAB : FunctionA
  {
    protected FunctionAB(Nomen nomen, double a, double b) : base(nomen, a)
    {
      B = b;
      IsUndefined = base.IsUndefined || double.IsNaN(B);
    }

    protected FunctionAB(IReader reader) : base(reader)
    {
      B = reader.Number64("B");
      IsUndefined = base.IsUndefined || double.IsNaN(B);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Number64("B", B);
    }

    public override bool IsUndefined { get; }

    public double B { get; }
  }
}
