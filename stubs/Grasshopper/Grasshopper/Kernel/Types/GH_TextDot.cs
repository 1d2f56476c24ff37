// Stand-in for the older node editor's SDK: a text dot as data (TextDot of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_TextDot : GH_GeometryBaseGoo<TextDot>
  {
    public GH_TextDot() { }
    public GH_TextDot(TextDot internal_data) : base(internal_data) { }

    public override string TypeName => "Text Dot";
    public override string TypeDescription => "a text dot";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_TextDot(DuplicateValue());
  }
}
