/*
 * Builds a segment that lies along a guide line by projecting two cue points onto the guide and
 * joining the two projections. AddInputs and AddOutputs set up three inputs and one output.
 * Process reads the inputs by index and writes the line to output zero.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-3276-4D7B-9805-72B39CB24779")]
[Author("JaneQ")]
public sealed class Line2CuePoints : Component
{
  public Line2CuePoints()
    : base(
        new Nomen("Line Cue Points", "Create a line out of two cue points and a guide constraint.", "Curve", "Line", 1))
  {
  }

  public Line2CuePoints(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults place the guide from x=-1 to x=0. The cues (1,1,0) and (2,0,1) project to
    // (1,0,0) and (2,0,0), which are both beyond the guide's end.
    inputs.AddLine("Guide", "Gd", "Guiding line.").Set(new[] { new Line(-1, 0, 0, 0, 0, 0) });
    inputs.AddPoint("Start Cue", "Pa", "First point to be projected onto the guiding line.").Set(new[] { new Point3d(1, 1, 0) });
    inputs.AddPoint("End Cue", "Pb", "Second point to be projected onto the guiding line.").Set(new[] { new Point3d(2, 0, 1) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line between the projections of the two cue points onto the guiding line.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Line guide);
    access.GetItem(1, out Point3d pointA);
    access.GetItem(2, out Point3d pointB);

    // Passing false treats the guide as unbounded, so the output may extend past the guide. Two
    // cues with the same projection give a zero-length line.
    pointA = guide.ClosestPoint(pointA, false);
    pointB = guide.ClosestPoint(pointB, false);

    access.SetItem(0, new Line(pointA, pointB));
  }
}
