using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Implements the "Parabola From Focus" component. This component creates a parabola
/// from the start, end, and focus points.
/// </summary>
[Author("ExampleAuthor")]
[IoId("00000000-0351-40f0-bd2d-c14aa6530c6f")]
public sealed class ParabolaFromFocus : Component
{
  /// <summary>
  /// Build a component that constructs a parabola from a start, an end and a focus point.
  /// </summary>
  public ParabolaFromFocus()
    : base(new Nomen("Parabola From Focus",
      "Create a parabola out of a start, an end, and a focal point.",
      "Curve", "Conic", 60))
  {
  }

  /// <summary>
  /// Read a component instance from a stream.
  /// </summary>
  /// <param name="reader">Reader.</param>
  public ParabolaFromFocus(IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Focus", "Fc", "Focal point for parabola.").Set(Point3d.Origin);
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
    access.GetItem<Point3d>(0, out var f);
    access.GetItem<Point3d>(1, out var p0);
    access.GetItem<Point3d>(2, out var p1);
    // All three pairs must differ, since any coincident pair leaves the parabola undefined.
    access.VerifyNonCoincident(f, p0, "focus point", "start point");
    access.VerifyNonCoincident(f, p1, "focus point", "end point");
    access.VerifyNonCoincident(p0, p1, "start point", "end point");
    // The focus, start and end points fully determine the curve; coincident inputs were rejected
    // above.
    access.SetItem(0, NurbsCurve.CreateParabolaFromFocus(f, p0, p1));
  }
}
