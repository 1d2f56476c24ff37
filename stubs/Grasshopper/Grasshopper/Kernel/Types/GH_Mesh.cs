// Stand-in for the older node editor's SDK: a data item holding a polygon mesh.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Mesh : GH_GeometryBaseGoo<Mesh>
  {
    public GH_Mesh() { }
    public GH_Mesh(Mesh internal_data) : base(internal_data) { }

    public override string TypeName => "Mesh";
    public override string TypeDescription => "a polygon mesh";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh(DuplicateValue());
  }
}
