/*
 * Smooths a polyline by repeated Chaikin corner cutting. Each pass replaces every segment with two
 * points placed at the normalised parameters s1 and s2 along it. Process checks the inputs, warns
 * about parameters outside (0, 1) or in reverse order, and passes polylines with fewer than three
 * vertices through unchanged. It then calls Subdivide the requested number of times, feeding each
 * result into the next pass. Open polylines keep their original endpoints, while closed ones have
 * every segment cut and are closed again.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-222a-477c-bcb1-254f1a1b668d")]
[Author("ObleDor")]
public sealed class ChaikinCurve : Component
{
  public ChaikinCurve()
    : base(new Nomen("Chaikin Curve", "Apply Chaikin's algorithm to a polyline a given number of times.", "Curve", "Line"))
  { }

  public ChaikinCurve(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPolyline("Polyline", "Pl", "Base polyline to subdivide.").Set(new Rhino.Geometry.Polyline(new Point3d[] {
      new Point3d(0.0, 0.0, 0.0),
      new Point3d(0.0, 1.0, 0.0),
      new Point3d(1.0, 1.0, 0.0),
      new Point3d(1.0, 0.0, 0.0),
      new Point3d(2.0, 0.0, 0.0),
      new Point3d(2.0, 1.0, 0.0),
      new Point3d(1.0, 2.0, 0.0) }));
    inputs.AddInteger("Iterations", "It", "Number of subdivision iterations to apply. Each iteration roughly doubles the number of vertices.", new UiInteger(4, 1, 10));
    inputs.AddNumber("First Subdivision", "S1", "Parameter along each segment where the first subdivision occurs, as a normalised number.", new UiNumber(3, 0.25m, 0m, 1m));
    inputs.AddNumber("Second Subdivision", "S2", "Parameter along each segment where the second subdivision occurs, as a normalised number.", new UiNumber(3, 0.75m, 0m, 1m));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Polyline", "Pl", "Subdivided polyline representing the intermediate Chaikin curve.");
  }

  protected override void Process(IDataAccess access)
  {
    if (access.GetItem(0, out Polyline polyline) &&
        access.GetItem(1, out int iterations) &&
        access.GetItem(2, out double s1) &&
        access.GetItem(3, out double s2))
    {
      // Iterations are clamped to 0 through 10 because each pass roughly doubles the vertex
      // count.
      access.RectifyDomain(ref iterations, (0, 10), "iterations");

      // These checks only warn; the values are still used as given.
      if (s1 <= 0.0 || s1 >= 1.0)
        access.AddWarning("Excessive S1", "Chaikin subdivision parameters work best when they are strictly between zero and one.");

      if (s2 <= 0.0 || s2 >= 1.0)
        access.AddWarning("Excessive S2", "Chaikin subdivision parameters work best when they are strictly between zero and one.");

      // When s1 > s2, the two points on each segment are emitted against the direction of travel,
      // so the result folds back on itself.
      if (s1 > s2)
        access.AddWarning("Inverted Values", "Chaikin subdivision parameters work best when the first parameter is smaller than the second.");

      // Subdivide handles segment 0 and the last segment separately, so it needs at least two
      // segments. With a single segment, the open case would emit From, s2, s1, To and run
      // backwards.
      if (polyline.Count < 3)
      {
        access.AddWarning("Linear Polyline", "Polylines with fewer than three vertices cannot be subdivided.");
        access.SetItem(0, polyline);
        return;
      }

      // Zero iterations leaves the input polyline as it is.
      for (var i = 0; i < iterations; ++i)
        polyline = Subdivide(polyline, s1, s2);

      access.SetItem(0, polyline);
    }
  }

  private static Polyline Subdivide(Polyline polyline, double s1, double s2)
  {
    // The capacity is twice the vertex count because each segment contributes at most two points.
    var subdividedPolyline = new Polyline(polyline.Count * 2);

    var line = polyline.SegmentAt(0);
    // A closed polyline has no fixed ends, so its first segment is cut at both parameters. An open
    // one keeps its start point instead of the s1 point, which anchors the curve's beginning.
    if (polyline.IsClosed)
    {
      subdividedPolyline.Add(line.PointAt(s1));
      subdividedPolyline.Add(line.PointAt(s2));
    }
    else
    {
      subdividedPolyline.Add(line.From);
      subdividedPolyline.Add(line.PointAt(s2));
    }

    // Only the middle segments, indices 1 through SegmentCount - 2, are handled here. For example,
    // the default open 7-vertex polyline has 6 segments and yields 2 + 4×2 + 2 = 12 points per
    // pass.
    for (var i = 1; i < polyline.SegmentCount - 1; ++i)
    {
      line = polyline.SegmentAt(i);
      subdividedPolyline.Add(line.PointAt(s1));
      subdividedPolyline.Add(line.PointAt(s2));
    }

    line = polyline.SegmentAt(polyline.SegmentCount - 1);
    if (polyline.IsClosed)
    {
      subdividedPolyline.Add(line.PointAt(s1));
      subdividedPolyline.Add(line.PointAt(s2));
      // Repeating the first new point closes the result, so a closed input with n segments gives
      // 2n + 1 points.
      subdividedPolyline.Add(subdividedPolyline[0]);
    }
    else
    {
      subdividedPolyline.Add(line.PointAt(s1));
      subdividedPolyline.Add(line.To);
    }

    // This merges coincident neighbours, such as each original vertex appearing twice when s1 = 0
    // and s2 = 1.
    subdividedPolyline.RemoveNearlyEqualSubsequentPoints(1e-16);
    return subdividedPolyline;
  }
}
