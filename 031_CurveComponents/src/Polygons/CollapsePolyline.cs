/*
 * Merges every polyline segment shorter than a tolerance into its midpoint, using RhinoCommon's
 * CollapseShortSegments, and reports how many vertices were removed.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-0fb4-448c-a220-e243759f0f46")]
[Author("ObleDor")]
public sealed class CollapsePolyline : Component
{
  public CollapsePolyline()
    : base(new Nomen("Collapse Polyline", "Collapse all short edges in a polyline into their midpoints.", "Curve", "Line"))
  { }

  public CollapsePolyline(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPolyline("Polyline", "Pl", "Polyline to collapse.");
    inputs.AddNumber("Tolerance", "Tl", "Length tolerance for collapsing edges.", new UiNumber(4, 0.1m, 0m, 0.1m));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Polyline", "Pl", "Collapsed polyline.");
    outputs.AddInteger("Reduction Count", "Rn", "Number of removed vertices.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Polyline polyline);
    access.GetItem(1, out double tolerance);

    // Polyline is a reference type and CollapseShortSegments changes it in place, so working on a
    // copy keeps the incoming value unchanged.
    polyline = polyline.Duplicate();
    // The returned count is the number of vertices removed, which goes straight to the Rn output.
    var count = polyline.CollapseShortSegments(tolerance);
    access.SetItem(0, polyline);
    access.SetItem(1, count);
  }
}
