/*
 * Builds a closed outline around an open planar curve by offsetting it to each bound of a width
 * interval, reversing the second offset and joining both with caps into a polycurve. The plane
 * comes from the optional input or else from the assistant's planarity test, and the curve is
 * projected onto it before offsetting. Offset sides are set by a reference point pushed away from
 * the curve's middle.
 */
namespace CurveComponents.Freeform;

[Author("ObleDor")]
[IoId("00000000-4a75-4ef1-9fe4-ae7cef1336d0")]
public sealed class WidenCurve : Component, IPinCushion
{
  public WidenCurve([NotNull] IReader reader) : base(reader) { }
  public WidenCurve() : base(new Nomen("Widen Curve", "Offset a curve twice and connect the results.", "Curve", "Freeform", 5)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to widen.").Set(new Arc(Plane.WorldXY, 2.0, 4.0));
    inputs.AddInterval("Width", "Wi", "Widening thickness.").Set(new Interval(-0.5, 0.5));
    inputs.AddPlane("Plane", "Pl", "Optional offset plane.", requirement: Requirement.MayBeMissing);
    inputs.AddBoolean("Round Joins", "Rj", "Use arcs for kink offsets.", ("Round", "Round kink offsets."), ("Sharp", "Sharp kink offsets.")).Set(true);
    inputs.AddBoolean("Round Caps", "Rc", "Use semi-circles to connect the results.", ("Round", "Connect partial offsets with arcs."), ("Flat", "Connect partial offsets with lines.")).Set(true);
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddCurve("Curve", "Cr", "Widened curve.");
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
      yield return AngularTolerancePin.Id;
    }
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    if (!access.GetItemWithCurveAssistant(0, out var goo, out var assist)) return;
    if (!access.GetItem(1, out Interval ti)) return;
    if (!access.GetItem(3, out bool rj)) return;
    if (!access.GetItem(4, out bool rc)) return;

    var corners = rj ? CurveOffsetCornerStyle.Round : CurveOffsetCornerStyle.Sharp;

    // Only the interval's length is tested, so a width such as (0.3, 0.3) returns the input
    // unchanged.
    if (Math.Abs(ti.Length) < 1e-32)
    {
      access.SetItem(0, goo);
      return;
    }

    access.GetTolerance(out double atol);
    Angle aatol = default;
    access.GetTolerance(out aatol);

    if (!access.GetItem<Plane>(2, out var plane))
    {
      double deviation = default;
      assist.IsPlanar(goo, out plane, out deviation);
      if (!plane.IsValid)
      {
        access.AddError("Non-planar Input", "Input curve does not have a clear plane. You must specify one yourself.");
        return;
      }
    }

    var test_curve = assist.ConvertToRhinoCurve(goo);
    if (test_curve is null)
    {
      access.AddError("Invalid Curve", "Curve input could not be converted into a valid Rhino-compliant curve.");
      return;
    }

    var curve = test_curve.DuplicateCurve();
    // Projecting a copy flattens the curve without touching the input, and closedness is checked
    // on the projected result.
    curve.Transform(Transform.PlanarProjection(plane));
    if (curve.IsClosed)
    {
      access.AddError("Closed Curve", "Only open curves can be widened.");
      return;
    }

    // The side reference point starts at the half-length point and moves away from the bounding
    // box centre by the box diagonal. If the midpoint sits on the centre within tolerance, the
    // direction falls back to the plane normal crossed with the tangent there.
    var dims = curve.GetBoundingBox(plane);
    var pt = curve.PointAtNormalizedLength(0.5);
    var dt = pt - plane.PointAt(0.5 * dims.Min.X + 0.5 * dims.Max.X, 0.5 * dims.Min.Y + 0.5 * dims.Max.Y);
    if (dt.Length <= atol)
    {
      curve.NormalizedLengthParameter(0.5, out double mt);
      dt = Vector3d.CrossProduct(plane.Normal, curve.TangentAt(mt));
    }
    dt.Unitize();
    pt += dt * dims.Diagonal.Length;
    // This flag, passed to both Offset calls, is true only when the whole curve is no longer than
    // the absolute tolerance.
    var collinear = atol >= curve.GetLength();

    Curve temp;

    // A near-zero bound uses a copy of the projected curve itself as that side.
    if (Math.Abs(ti.T0) < 1e-24)
    {
      temp = curve.DuplicateCurve();
    }
    else
    {
      var left_offset = curve.Offset(pt, plane.Normal, ti.T0, atol, aatol.Radians, collinear, corners, CurveOffsetEndStyle.None);
      if (left_offset.IsNullOrEmpty())
      {
        access.AddError("Invalid Offset", $"The offset distance {ti.T0} did not yield a valid result.");
        return;
      }
      temp = left_offset[0];
      // When the offset yields several curves, a warning is raised and the longest one is kept, as
      // it is for the other side.
      if (left_offset.Length > 1)
      {
        access.AddWarning("Ambiguous Offset", $"The offset distance {ti.T0} yielded more than one result.");
        var s = new Maths.MaximumSearch<Curve>();
        foreach (var asym_curve in left_offset) s.Consider(asym_curve.GetLength(), asym_curve);
        temp = s.Instance;
      }
    }

    Curve right_curve;

    if (Math.Abs(ti.T1) < 1e-24)
    {
      right_curve = curve.DuplicateCurve();
    }
    else
    {
      var right_offset = curve.Offset(pt, plane.Normal, ti.T1, atol, aatol.Radians, collinear, corners, CurveOffsetEndStyle.None);
      if (right_offset.IsNullOrEmpty())
      {
        access.AddError("Invalid Offset", $"The offset distance {ti.T1} did not yield a valid result.");
        return;
      }
      right_curve = right_offset[0];
      if (right_offset.Length > 1)
      {
        access.AddWarning("Ambiguous Offset", $"The offset distance {ti.T1} yielded more than one result.");
        var s = new Maths.MaximumSearch<Curve>();
        foreach (var asym_curve in right_offset) s.Consider(asym_curve.GetLength(), asym_curve);
        right_curve = s.Instance;
      }
    }

    // Reversing the second side lets the outline run along the first side, across a cap, back
    // along the second side, then across another cap to the start.
    right_curve.Reverse();

    var poly = new PolyCurve();
    poly.Append(temp);
    // Round caps are arcs leaving tangent to the side they start from, while flat caps are
    // straight lines.
    if (rc) poly.Append(new Arc(temp.PointAtEnd, temp.TangentAtEnd, right_curve.PointAtStart));
    else poly.Append(new Line(temp.PointAtEnd, right_curve.PointAtStart));
    poly.Append(right_curve);
    if (rc) poly.Append(new Arc(right_curve.PointAtEnd, right_curve.TangentAtEnd, temp.PointAtStart));
    else poly.Append(new Line(right_curve.PointAtEnd, temp.PointAtStart));

    access.SetItem(0, poly);
  }
}
