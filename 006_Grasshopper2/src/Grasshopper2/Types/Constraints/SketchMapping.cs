using System.Linq;
using Eto.Drawing;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// How a sketch is laid out on a control: where its origin is, how large its unit is, and what part of it is visible.
  /// </summary>
  internal readonly struct SketchMapping
  {
    public SketchMapping(PointF origin, float unit, RectangleF frame)
    {
      Origin = origin;
      Unit = unit;
      Frame = frame;
    }

    public PointF Origin { get; }
    public float Unit { get; }
    public RectangleF Frame { get; }

    public PointF Push(double x, double y)
    {
      // Screen y grows downwards, so sketch y is taken off the origin.
      return new PointF((float)(Origin.X + x * Unit), (float)(Origin.Y - y * Unit));
    }

    public PointF Push(Consol.Sketch sketch, Consol.Point point)
    {
      return Push(sketch[point.X], sketch[point.Y]);
    }

    /// <summary>
    /// The inverse of Push, before the float rounding Push does.
    /// </summary>
    public (double X, double Y) Pull(PointF control)
    {
      return ((control.X - Origin.X) / Unit, (Origin.Y - control.Y) / Unit);
    }

    public PointF[] Outline(Consol.Sketch sketch, Consol.Entity entity)
    {
      if (entity is Consol.Guide guide)
      {
        var (anchor, direction) = SketchShapes.GuideThrough(sketch, guide);
        return GuideOutline(anchor, direction);
      }

      var mapping = this;
      return SketchShapes.Shape(sketch, entity).Select(p => mapping.Push(p.Item1, p.Item2)).ToArray();
    }

    /// <summary>
    /// A guide's direction, from a point on it, stretched across the whole frame and cut off where it leaves it --
    /// two controls, or none when the guide misses the frame.
    /// </summary>
    public PointF[] GuideOutline((double X, double Y) anchor, (double X, double Y) direction)
    {
      var first = Push(anchor.X, anchor.Y);
      var second = Push(anchor.X + direction.X, anchor.Y + direction.Y);
      // Direction in control units, taking the flip in y into account.
      var across = new SizeF(second.X - first.X, second.Y - first.Y);

      return ClipToFrame(first, across, Frame, out var from, out var to)
        ? new[] { from, to }
        : System.Array.Empty<PointF>();
    }

    public PointF Middle(Consol.Sketch sketch, Consol.Bend bend)
    {
      var middle = new Consol.Reader(sketch).Middle(bend);
      return Push(middle.X.Value, middle.Y.Value);
    }

    /// <summary>
    /// Where a line through a point, running along a direction, enters and leaves the frame -- false when it misses it.
    /// </summary>
    private static bool ClipToFrame(PointF p, SizeF d, RectangleF frame, out PointF from, out PointF to)
    {
      var low = double.NegativeInfinity;
      var high = double.PositiveInfinity;

      bool Narrow(double move, double bound)
      {
        // Running parallel to this edge: kept only when the point is on the inside.
        if (System.Math.Abs(move) < 1e-9) return bound >= 0;

        // Parameter along the direction where the line crosses this edge; moving towards the edge
        // caps high, away from it raises low.
        var at = bound / move;
        if (move < 0) low = System.Math.Max(low, at);
        else high = System.Math.Min(high, at);
        return low <= high;
      }

      from = to = p;

      if (!Narrow(-d.Width, p.X - frame.Left) || !Narrow(d.Width, frame.Right - p.X)
        || !Narrow(-d.Height, p.Y - frame.Top) || !Narrow(d.Height, frame.Bottom - p.Y))
        return false;

      // Infinite when the direction is zero, leaving no ends to give.
      if (double.IsInfinity(low) || double.IsInfinity(high)) return false;

      from = new PointF((float)(p.X + low * d.Width), (float)(p.Y + low * d.Height));
      to = new PointF((float)(p.X + high * d.Width), (float)(p.Y + high * d.Height));
      return true;
    }
  }
}
