// Stand-in for the host SDK: Rhino.Geometry.TextDot, a text label at a point.
namespace Rhino.Geometry
{
  public class TextDot : GeometryBase
  {
    public TextDot(string text, Point3d location) { Text = text; Point = location; }

    public Point3d Point { get; set; }
    public string Text { get; set; }
    public string SecondaryText { get; set; }
    public int FontHeight { get; set; } = 14;
    public string FontFace { get; set; } = "Arial";

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.TextDot;

    public override bool Transform(Transform xform)
    {
      var p = Point;
      p.Transform(xform);
      Point = p;
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);

    public override GeometryBase Duplicate()
    {
      var dup = new TextDot(Text, Point) { SecondaryText = SecondaryText, FontHeight = FontHeight, FontFace = FontFace };
      CopyUserStrings(dup);
      return dup;
    }
  }
}
