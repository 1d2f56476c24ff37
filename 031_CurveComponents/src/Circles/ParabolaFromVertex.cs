using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Implements the "Parabola From Vertex" component. This component creates a parabola
/// from the start, end, and vertex points.
/// </summary>
[Author("ExampleAuthor")]
[IoId("00000000-cb73-4341-a70d-e1ca0390526b")]
public sealed class ParabolaFromVertex : Component
{
  /// <summary>
  /// Build a component that constructs a parabola from a start, an end and a vertex point.
  /// </summary>
  public ParabolaFromVertex()
    : base(new Nomen("Parabola From Vertex",
      "Create a parabola from a start, an end and a vertex point.",
      "Curve", "Conic", 60))
  {
  }

  /// <summary>
  /// Read a component instance from a stream.
  /// </summary>
  /// <param name="reader">Reader.</param>
  public ParabolaFromVertex(IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Vertex", "Vt", "Vertex for parabola.").Set(Point3d.Origin);
    inputs.AddPoint("Start Point", "Pa", "Start point for parabola.").Set(new Point3d(-1.0, 1.0, 0.0));
    inputs.AddPoint("End Point", "Pb", "End point for parabola.").Set(new Point3d(1.0, 1.0, 0.0));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Parabola", "Pb", "NURBS curve representing the specified parabola.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetItem<Point3d>(0, out var v);
    access.GetItem<Point3d>(1, out var p0);
    access.GetItem<Point3d>(2, out var p1);
    // Each pair of points is checked separately so the error names exactly which two inputs
    // coincide.
    access.VerifyNonCoincident(v, p0, "vertex point", "start point");
    access.VerifyNonCoincident(v, p1, "vertex point", "end point");
    access.VerifyNonCoincident(p0, p1, "start point", "end point");
    // The vertex, start and end points fully determine the curve; coincident inputs were rejected
    // above.
    access.SetItem(0, NurbsCurve.CreateParabolaFromVertex(v, p0, p1));
  }
}
