/*
 * An immutable value holding a location, a side and a grip kind, all set once at construction.
 */
namespace Grasshopper.UI.Primitives;

public sealed class Plug
{
  public Plug(PointF location, PlugSide side, GripKind kind)
  {
    Location = location;
    Side = side;
    Kind = kind;
  }

  public PointF Location { get; }
  public PlugSide Side { get; }
  public GripKind Kind { get; }
}
