// Stand-in for the older node editor's SDK: a text entity as data (TextEntity of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_TextEntity : GH_GeometryBaseGoo<TextEntity>
  {
    public GH_TextEntity() { }
    public GH_TextEntity(TextEntity internal_data) : base(internal_data) { }

    public override string TypeName => "Text";
    public override string TypeDescription => "a text entity";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_TextEntity(DuplicateValue());
  }
}
