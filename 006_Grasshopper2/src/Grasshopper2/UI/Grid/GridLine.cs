using System;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.UI.Grid
{
  /// <summary>
  /// A single grid line with its value, direction and fading.
  /// </summary>
  class GridLine : IComparable<GridLine>
  {
    public GridLine(PowerMultiple value, GridDirection direction, LineF line, float fade)
    {
      Value = value;
      Direction = direction;
      Line = line;
      // Fade is clamped to 0 to 2; values above 1 keep the geometry but hide the colour.
      Fade = fade.Clip(0f, 2f);
    }

    /// <summary>
    /// Gets the 2D line.
    /// </summary>
    public LineF Line { get; }

    /// <summary>
    /// Gets the coordinate of this line along its associated axis.
    /// </summary>
    public PowerMultiple Value { get; }

    /// <summary>
    /// Gets a fading coefficient for this line.
    /// The fading coefficient is a percentage of desired brightness.
    /// A value of 0.0f is completely invisible. A value of 1.0 is fully visible.
    /// A value of 2.0f is colour-invisible but geometry-visible (useful for axes).
    /// </summary>
    public float Fade { get; }

    /// <summary>
    /// Gets the direction of this line.
    /// </summary>
    public GridDirection Direction { get; }

    /// <summary>
    /// Split this line into two partial segments (each segment will only contain
    /// the lying on each side of <paramref name="origin"/>.
    /// <para>If this grid line 0-difference in the wrong coordinate to origin
    /// (GridDirection.X or Grid.Y resp.) then the origin value will be assigned
    /// to the appropriate segment  as well.</para>
    /// <para>Hence: X lines will never touch the origin of Y axes and vice versa.</para>
    /// </summary>
    /// <param name="origin">Location to split between.</param>
    /// <param name="negative">Negative segment.</param>
    /// <param name="positive">Positive segment.</param>
    public void Split(PointF origin, out GridLine negative, out GridLine positive)
    {
      if (this.Direction == GridDirection.X) { SplitX(origin, out negative, out positive); }
      else { SplitY(origin, out negative, out positive); }
    }

    private void SplitX(PointF origin, out GridLine negative, out GridLine positive)
    {
      // line to the right of split point
      if (Line.X0 >= origin.X) { negative = null; positive = this; return; }
      // line to the left of split point
      if (Line.X1 <= origin.X) { negative = this; positive = null; return; }

      // split line
      origin.Y = Line.Y0;

      negative = new GridLine(Value, Direction, new LineF(Line.Start, origin), Fade);
      positive = new GridLine(Value, Direction, new LineF(origin, Line.End), Fade);
    }

    private void SplitY(PointF origin, out GridLine negative, out GridLine positive)
    {
      // line to the down of split point
      if (Line.Y0 <= origin.Y) { negative = null; positive = this; return; }
      // line to the up of split point
      if (Line.Y1 >= origin.Y) { negative = this; positive = null; return; }

      // split line
      origin.X = Line.X0;

      negative = new GridLine(Value, Direction, new LineF(Line.Start, origin), Fade);
      positive = new GridLine(Value, Direction, new LineF(origin, Line.End), Fade);
    }

    /// <summary>
    /// Sort GridLines such that the X==0/Y==0 goes first.
    /// The rest of the GridLines will go in ascending order.
    /// </summary>
    /// <param name="other">Other line to compare to.</param>
    /// <returns>Standard .NET comparison result.</returns>
    public int CompareTo(GridLine other)
    {
      bool a = this.Value.IsZero;
      bool b = other.Value.IsZero;
      // Zero lines sort before all others so axes come first regardless of sign.
      if (a) { return (b) ? 0 : -1; }
      if (b) { return 1; }

      return this.Value.CompareTo(other.Value);
    }
  }
}
