/*
 * Clips a guide line to the interior of a box and outputs the resulting chord. If one side of the
 * box has near-zero length, the guide must lie in the flat box's plane. That side is then widened
 * to ±1e24 so the line-box intersection still finds the chord.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Lines;

[IoId("00000000-FF4E-4098-B8A5-D5193ED9FA7D")]
[Author("JaneQ")]
public sealed class LineThroughBox : Component
{
  public LineThroughBox()
    : base(
        new Nomen("Line Through Box", "Create a line through the interior of a box.", "Curve", "Line", 3))
  {
  }

  public LineThroughBox(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddLine("Guide", "Gd", "Guiding line.").Set(new[] { new Line(-2, 0, 0, 2, 1, 1) });
    inputs.AddBox("Box", "Bx", "Box to intersect").Set(new[] { new Box(new BoundingBox(-1, -1, -1, 1, 1, 1)) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line through the interior of the box.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Line guide);
    access.GetItem(1, out Box box);

    // Only the first flat axis found is handled, in X, Y, Z order. A guide outside the flat box's
    // plane makes Process return without writing output.
    if (Math.Abs(box.X.Length) < 1e-12)
    {
      // The section plane passes through the box centre and is spanned by the two non-flat axes. A
      // guide lying in that plane meets the widened slab exactly where it crosses the flat
      // rectangle.
      if (IsCoincident(new Plane(box.Center, box.Plane.YAxis, box.Plane.ZAxis)))
        box.X = new Interval(-1e24, 1e24);
      else
        return;
    }
    else if (Math.Abs(box.Y.Length) < 1e-12)
    {
      if (IsCoincident(new Plane(box.Center, box.Plane.XAxis, box.Plane.ZAxis)))
        box.Y = new Interval(-1e24, 1e24);
      else
        return;
    }
    else if (Math.Abs(box.Z.Length) < 1e-12)
    {
      if (IsCoincident(new Plane(box.Center, box.Plane.XAxis, box.Plane.YAxis)))
        box.Z = new Interval(-1e24, 1e24);
      else
        return;
    }

    // t holds the guide parameters where the guide enters and leaves the box. For the default
    // guide, x = -2 + 4t crosses x = ±1 at t = 0.25 and t = 0.75, giving a chord from (-1, 0.25,
    // 0.25) to (1, 0.75, 0.75).
    if (!Intersection.LineBox(guide, box, 0.0, out Interval t))
    {
      access.AddError("Disjoint Input", "Guide line does not intersect with the box.");
      return;
    }

    var start = guide.PointAt(t.T0);
    var end = guide.PointAt(t.T1);

    access.SetItem(0, new Line(start, end));

    // DistanceTo returns a signed distance, so absolute values are summed. The guide counts as in
    // the plane when the two endpoint distances together fall below 1e-10.
    bool IsCoincident(Plane section)
    {
      return Math.Abs(section.DistanceTo(guide.From)) + Math.Abs(section.DistanceTo(guide.To)) < 1e-10;
    }
  }
}
