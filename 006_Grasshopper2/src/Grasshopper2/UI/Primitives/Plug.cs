using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Primitives
{
  /// <summary>
  /// Plugs are associated with <see cref="Capsule"/> objects.
  /// They define input and output locations on the Canvas.
  /// </summary>
  public sealed class Plug
  {
    /// <summary>
    /// Plugs are immutable; placement and kind are fixed at construction.
    /// </summary>
    public Plug(global::Eto.Drawing.PointF location, PlugSide side, GripKind kind)
    {
      Location = location;
      Side = side;
      Kind = kind;
    }

    /// <summary>
    /// The representative location of this Plug.
    /// </summary>
    public global::Eto.Drawing.PointF Location { get; }

    /// <summary>
    /// Gets the side of the plug. This can either
    /// be input or output.
    /// </summary>
    public PlugSide Side { get; }

    /// <summary>
    /// Gets the <see cref="GripKind"/> of this <see cref="Plug"/>.
    /// </summary>
    public GripKind Kind { get; }

  }
}
