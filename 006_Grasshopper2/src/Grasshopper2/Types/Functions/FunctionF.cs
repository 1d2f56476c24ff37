using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Base class for a function which has a function as a field
  /// </summary>
  /// <typeparam name="T1">The type of the inner function</typeparam>
  public abstract class FunctionF<T1> : FunctionWithCaching
    where T1 : Function
  {
    protected FunctionF(Nomen nomen, T1 f) : base(nomen)
    {
      F = f;
    }

    protected FunctionF(IReader reader) : base(reader)
    {
      F = reader.Storable<T1>("F");
    }

    public override void Store(IWriter writer)
    {
      // Writes F before the base Nomen. Keys are named, so the order differs from the
      // constructor's reads without harm.
      writer.Storable("F", F);
      base.Store(writer);
    }

    /// <summary>
    /// Takes the x range from F, then samples this function over it to get the y range.
    /// </summary>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      F.DomainEstimate(out x0, out x1, out double _, out double _);
      AutoCoDomain(x0, x1, out y0, out y1);
    }

    /// <summary>
    /// Holes and poles are passed through from the inner function unchanged.
    /// </summary>
    public override Interval[] Holes(double x0, double x1)
    {
      return F.Holes(x0, x1);
    }

    public override Pole[] Poles(double x0, double x1)
    {
      return F.Poles(x0, x1);
    }

    public T1 F { get; }
  }
}
