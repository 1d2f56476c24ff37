// Stand-in for the older node editor's SDK: a data item holding a single-face surface.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Surface : GH_GeometryBaseGoo<Brep>
  {
    public GH_Surface() { }
    public GH_Surface(Brep internal_data) : base(internal_data) { }
    public GH_Surface(Surface surface) : this(surface?.ToBrep()) { }

    public override string TypeName => "Surface";
    public override string TypeDescription => "a single-face surface";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Surface(DuplicateValue());

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        // Takes any Brep, unlike Grasshopper, which refuses multi-face Breps.
        case Brep value: m_value = value; return true;
        case Surface surface: m_value = Brep.CreateFromSurface(surface); return m_value is object;
        default: return false;
      }
    }
  }
}
