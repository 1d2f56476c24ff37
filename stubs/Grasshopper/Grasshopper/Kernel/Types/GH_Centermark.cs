// Stand-in for the older node editor's SDK: a center mark as data (Centermark of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Centermark : GH_GeometryBaseGoo<Centermark>
  {
    public GH_Centermark() { }
    public GH_Centermark(Centermark internal_data) : base(internal_data) { }

    public override string TypeName => "Centermark";
    public override string TypeDescription => "a center mark";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Centermark(DuplicateValue());
  }
}
