/*
 * Fits a line to the non-null points of one twig. It outputs the fitted segment and the mean
 * squared distance of the points from it. Two points are joined directly. More points go through
 * RhinoCommon's best-fit routine, and the unbounded fit is then trimmed to the extent of the
 * points' projections.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-0377-40BB-9F76-46870E164A62")]
[Author("JaneQ")]
public sealed class LineNPoints : Component
{
  public LineNPoints()
    : base(
        new Nomen("Line N Points", "Fit a line to a collection of points.", "Curve", "Line", 1)
    )
  {
  }

  public LineNPoints(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Points", "Pt", "Points.", Access.Twig);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line from A to B.");
    outputs.AddNumber("Deviation", "Dv", "Average of the squared deviation between all points and the fitted line.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Point3d> twig);

    // Fewer than two points cannot define a line, so the item count must fall between 2 and
    // int.MaxValue.
    access.VerifyTwigItemCount(
      twig,
      2,
      int.MaxValue,
      "Points",
      $"At least two points are required for a line fit.");

    var points = twig.NonNullItems.ToArray();

    // Exactly two points define the line exactly, so they are joined in input order and the
    // deviation is zero.
    if (points.Length == 2)
    {
      access.SetItem(0, new Line(points[0], points[1]));
      access.SetItem(1, 0.0);
      return;
    }

    if (!Line.TryFitLineToPoints(points, out Line line))
    {
      access.AddError("Unfittable points.", "Unable to fit a line to these points.");
      return;
    }

    var minimum = double.MaxValue;
    var maximum = double.MinValue;
    var deviation = 0.0;

    // For each point, its projection parameter updates the lowest and highest parameters seen, and
    // its squared distance is added after dividing by the count, which directly yields the mean.
    // For example, points (0,0,0), (1,1,0) and (2,0,0) fit y = 1/3, with squared distances 1/9,
    // 4/9 and 1/9, giving a mean of 2/9.
    for (var i = 0; i < points.Length; i++)
    {
      var t = line.ClosestParameter(points[i]);
      minimum = Math.Min(minimum, t);
      maximum = Math.Max(maximum, t);

      var squared = line.PointAt(t).DistanceToSquared(points[i]);
      deviation += squared / points.Length;
    }

    // Trimming to the extreme parameters makes the segment run from the first projected point to
    // the last along the fit.
    line = new Line(line.PointAt(minimum), line.PointAt(maximum));

    access.SetItem(0, line);
    access.SetItem(1, deviation);
  }
}
