using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Base class for a function which has four functions as fields
  /// </summary>
  /// <typeparam name="T1">The type of the first function</typeparam>
  /// <typeparam name="T2">The type of the second function</typeparam>
  /// <typeparam name="T3">The type of the third function</typeparam>
  /// <typeparam name="T4">The type of the fourth function</typeparam>
  public abstract class FunctionFGHJ<T1, T2, T3, T4> : FunctionFGH<T1, T2, T3>
    where T1 : Function where T2 : Function where T3 : Function where T4 : Function
  {
    /// <summary>
    /// J is stored after F, G and H, under its own key.
    /// </summary>
    protected FunctionFGHJ(Nomen nomen, T1 f, T2 g, T3 h, T4 j) : base(nomen, f, g, h)
    {
      J = j;
    }

    protected FunctionFGHJ(IReader reader) : base(reader)
    {
      J = reader.Storable<T4>("J");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("J", J);
    }

    public override Pole[] Poles(double x0, double x1)
    {
      // Merges the poles of all four inner functions into one set for this function.
      return Topology.MergePoles(
        F.Poles(x0, x1),
        G.Poles(x0, x1),
        H.Poles(x0, x1),
        J.Poles(x0, x1)
      );
    }

    public override Interval[] Holes(double x0, double x1)
    {
      return Topology.MergeHoles(
        F.Holes(x0, x1),
        G.Holes(x0, x1),
        H.Holes(x0, x1),
        J.Holes(x0, x1)
      );
    }

    /// <summary>
    /// Merges the x extents of all four inner functions, then samples this function for y.
    /// </summary>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      F.DomainEstimate(out double x00, out double x11, out _, out double y11);
      G.DomainEstimate(out double x22, out double x33, out y11, out _);
      H.DomainEstimate(out double x44, out double x55, out y11, out _);
      J.DomainEstimate(out double x66, out double x77, out y11, out _);
      // Non-finite inner bounds are skipped; with none finite, the range falls back to [-1, 1].
      x0 = AutoMinDomain(x00, x22, x44, x66);
      x1 = AutoMaxDomain(x11, x33, x55, x77);
      AutoCoDomain(x0, x1, out y0, out y1);
    }

    public T4 J { get; }
  }
}
