/*
 * Describes one draggable control point of a shape: its index, location, look and labels, plus a
 * parent index that defaults to -1. A null name or info gets default text. Move and MoveTo return
 * new grips and do not carry over HitRegion.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Canvas.Shapes
{
  public sealed class Grip
  {
    public Grip(int index, PointF location, GripShape shape, string name, string info, int parentGrip = -1)
    {
      Index = index;
      Shape = shape;
      Location = location;
      Name = name ?? "Control Point";
      Info = info ?? "A shape control point.";
      ParentIndex = parentGrip;
    }

    public int Index { get; }
    public string Name { get; }
    public string Info { get; }
    public GripShape Shape { get; }

    public PointF Location { get; }
    public int ParentIndex { get; }

    internal CircleF HitRegion { get; set; }

    public Grip Move(float dx, float dy)
      => new Grip(Index, Location.Move(dx, dy), Shape, Name, Info, ParentIndex);
    public Grip MoveTo(PointF point)
      => new Grip(Index, point, Shape, Name, Info, ParentIndex);
  }
}
