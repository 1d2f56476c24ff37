// Stand-in for the host SDK: Rhino.DocObjects.Linetype, a named dash pattern. Index -1 is the built-in
// "Continuous" linetype.
namespace Rhino.DocObjects
{
  public class Linetype
  {
    public Linetype() { }

    public int Index { get; internal set; } = -1;
    public bool HasIndex => Index >= 0;
    public string Name { get; set; } = string.Empty;
    public bool IsDeleted { get; internal set; }
    public double Width { get; set; }
    public UnitSystem WidthUnits { get; set; } = UnitSystem.None;
    public LineJoinStyle LineJoinStyle { get; set; } = LineJoinStyle.Round;
    public LineCapStyle LineCapStyle { get; set; } = LineCapStyle.Round;

    public Linetype DuplicateLinetype() =>
      new Linetype { Name = Name, Width = Width, WidthUnits = WidthUnits, LineJoinStyle = LineJoinStyle, LineCapStyle = LineCapStyle };
  }
}
