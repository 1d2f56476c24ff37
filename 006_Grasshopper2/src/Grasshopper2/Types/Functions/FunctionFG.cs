/*
 * Extends the one-inner-function base with a second function, G, written under "G" after the
 * inherited data. Poles and holes are the inner functions' results merged through Topology.
 * DomainEstimate takes the widest finite x span of both inner estimates and then resamples y over
 * it.
 */
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Base class for a function which has two functions as fields
  /// </summary>
  /// <typeparam name="T1">The type of the first function</typeparam>
  /// <typeparam name="T2">The type of the second function</typeparam>
  public abstract class FunctionFG<T1, T2> : FunctionF<T1>
    where T1 : Function where T2 : Function
  {
    protected FunctionFG(Nomen nomen, T1 f, T2 g) : base(nomen, f)
    {
      G = g;
    }

    protected FunctionFG(IReader reader) : base(reader)
    {
      G = reader.Storable<T2>("G");
    }

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      F.DomainEstimate(out double x00, out double x11, out _, out double y11);
      G.DomainEstimate(out double x22, out double x33, out y11, out _);
      // Example: F estimating [-5, 5] and G estimating [0, 10] give x from -5 to 10. The inner y
      // estimates are discarded.
      x0 = AutoMinDomain(x00, x22);
      x1 = AutoMaxDomain(x11, x33);
      AutoCoDomain(x0, x1, out y0, out y1);
    }

    public override Pole[] Poles(double x0, double x1)
    {
      return Topology.MergePoles(
        F.Poles(x0, x1),
        G.Poles(x0, x1)
      );
    }

    public override Interval[] Holes(double x0, double x1)
    {
      return Topology.MergeHoles(
        F.Holes(x0, x1),
        G.Holes(x0, x1)
      );
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("G", G);
    }

    public T2 G { get; }
  }
}
