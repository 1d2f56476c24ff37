/*
 * Adds a third inner function, H, stored under "H" after F and G. Poles and holes merge the
 * results of all three. DomainEstimate spans the smallest and largest finite x bounds of F, G and
 * H before sampling y over that span.
 */
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  public abstract class FunctionFGH<T1, T2, T3> : FunctionFG<T1, T2>
    where T1 : Function where T2 : Function where T3 : Function
  {
    protected FunctionFGH(Nomen nomen, T1 f, T2 g, T3 h) : base(nomen, f, g)
    {
      H = h;
    }

    protected FunctionFGH(IReader reader) : base(reader)
    {
      H = reader.Storable<T3>("H");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("H", H);
    }

    public override Pole[] Poles(double x0, double x1)
    {
      return Topology.MergePoles(
          F.Poles(x0, x1),
          G.Poles(x0, x1),
          H.Poles(x0, x1)
        );
    }

    public override Interval[] Holes(double x0, double x1)
    {
      return Topology.MergeHoles(
          F.Holes(x0, x1),
          G.Holes(x0, x1),
          H.Holes(x0, x1)
        );
    }

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // Only the x bounds are used: y11 just absorbs inner y estimates that are then overwritten,
      // so y comes solely from AutoCoDomain.
      F.DomainEstimate(out double x00, out double x11, out _, out double y11);
      G.DomainEstimate(out double x22, out double x33, out y11, out _);
      H.DomainEstimate(out double x44, out double x55, out y11, out _);
      x0 = AutoMinDomain(x00, x22, x44);
      x1 = AutoMaxDomain(x11, x33, x55);
      AutoCoDomain(x0, x1, out y0, out y1);
    }

    public T3 H { get; }
  }
}
