/*
 * Reports three flags for one curve: closed and periodic come straight from the curve assistant.
 * Smoothness is true for any periodic curve and otherwise requires parallel start and end
 * tangents.
 */
namespace CurveComponents.Analysis;

[Author("ObleDor")]
[IoId("00000000-6610-4728-aeec-60497a11e26c")]
public sealed class CurveClosedness : Component
{
  public CurveClosedness([NotNull] IReader reader) : base(reader) { }
  public CurveClosedness() : base(new Nomen("Curve Closedness", "Determine whether a curve is closed or open.", "Curve", "Analysis", 3)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to examine.").Set(new Line(Point3d.Origin, Point3d.Origin + Vector3d.ZAxis));
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddBoolean("Closed State", "Cl", "True if the curve is closed.");
    outputs.AddBoolean("Smooth State", "Sm", "True if the curve is smooth. Smooth curves have parallel start and end tangents.");
    outputs.AddBoolean("Periodic State", "Pr", "True if the curve is periodic. Periodic curves are special NURBS cases with a maximum degree of continuity at the seam.");
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var goo, out var assist);

    var closed = assist.IsClosed(goo);
    var periodic = assist.IsPeriodic(goo);

    // Tangents are sampled just inside the domain, from above the start and from below the end.
    // The tolerance is 0.05 degrees in radians. Only a result of 1 (same direction) counts as
    // smooth, so antiparallel tangents fail the test. An open curve can also test smooth.
    bool smooth = periodic;
    if (!periodic)
    {
      var dom = assist.GetDomain(goo);
      var t0_dir = assist.EvaluateTangent(goo, dom.T0, CurveEvaluationSide.Above);
      var t1_dir = assist.EvaluateTangent(goo, dom.T1, CurveEvaluationSide.Below);
      smooth = t0_dir.IsParallelTo(t1_dir, 0.05 / 180.0 * Math.PI) == 1;
    }

    access.SetItem(0, closed);
    access.SetItem(1, smooth);
    access.SetItem(2, periodic);
  }
}
