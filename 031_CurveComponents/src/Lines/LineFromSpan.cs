/*
 * Creates a line from a start point and a vector field, sampling the field at that start point to
 * get the line's span.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-B354-406A-AAD4-295A098DE6D4")]
[Author("JaneQ")]
public sealed class LineFromSpan : Component
{
  public LineFromSpan()
    : base(
        new Nomen("Line Span", "Create a line out of an anchor point and a span vector.", "Curve", "Line", 0, (Rank)43))
  {
  }

  public LineFromSpan(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start", "Pt", "Start point for line.").Set(new[] { Point3d.Origin });
    // The default field is made by casting the world Z axis vector into a Field.
    inputs.AddField("Span", "Sp", "Span vector for line.").Set(new Field[] { (Field)Vector3d.ZAxis });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line with the specified start point and span.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d start);
    access.GetItem(1, out Field span);

    // The field is evaluated at the start point, so a field that varies in space gives each start
    // point its own span. The returned value is a vector, not a point. The Line(start, vector)
    // overload ends at start plus that vector.
    var end = span.VectorAt(start);

    access.SetItem(0, new Line(start, end));
  }
}
