// Stand-in for the older node editor's SDK: a leader as data (Leader of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Leader : GH_GeometryBaseGoo<Leader>
  {
    public GH_Leader() { }
    public GH_Leader(Leader internal_data) : base(internal_data) { }

    public override string TypeName => "Leader";
    public override string TypeDescription => "a leader";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Leader(DuplicateValue());
  }
}
