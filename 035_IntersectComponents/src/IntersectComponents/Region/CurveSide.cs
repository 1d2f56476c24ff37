/*
 * Reports whether a point lies to the left or right of a guide curve when viewed along a plane's
 * normal, with both outputs false when the point is on the curve. Process resolves the curve and
 * the plane, either from the optional input or from the curve itself, and maps the integer from
 * DetermineSide onto the two booleans. DetermineSide projects the point, its closest curve point
 * and the curve tangents into the plane, and reads the side from the direction of a cross product.
 */
using Grasshopper;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Elements;
using Grasshopper.Graphs;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using System;
using System.ComponentModel;

namespace IntersectComponents.Region
{
  [IoId("00000000-a578-44d2-a752-a514266f8155")]
  public sealed class CurveSide : Component
  {
    public CurveSide() : base(new Nomen(
        "Curve Side",
        "Test whether a point is to the left or the right of a curve.",
        "Intersect",
        "Relation",
        2
    ))
    { }
    public CurveSide(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint(
          "Point",
          "Pt",
          "Point for curve side test."
      ).Set(new Rhino.Geometry.Point3d(1.0, 1.0, 0.0));
      inputs.AddCurve(
          "Curve",
          "Cr",
          "Guide curve."
      ).Set(new Rhino.Geometry.Line(0.0, -5.0, 0.0, 0.0, 5.0, 0.0));
      inputs.AddPlane(
          "Plane",
          "Pl",
          "Optional plane for side test. If omitted, the curve best-fit plane is used.",
          Access.Item,
          Requirement.MayBeMissing
      );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean(
          "Left ",
          "Le",
          "Value indicating whether the shape is to the left of the curve."
      );
      outputs.AddBoolean(
          "Right ",
          "Ri",
          "Value indicating whether the shape is to the right of the curve."
      );
    }

    protected override void Process(IDataAccess access)
    {
      // Input data
      access.GetItem(0, out Rhino.Geometry.Point3d point);
      access.GetItem(1, out object guide);

      // An absent plane becomes Unset, so the validity test below switches to the curve's plane.
      if (!access.GetItem(2, out Rhino.Geometry.Plane plane))
        plane = Rhino.Geometry.Plane.Unset;

      // Helper data
      var rcurve = CurveBroker.ToRhinoCurve(guide);

      if (rcurve is null)
      {
        access.AddError("Invalid Input", "Guide input could not be converted into a curve.");
        return;
      }

      if (!plane.IsValid && !rcurve.TryGetPlane(out plane))
      {
        access.AddError("Invalid Curve", "Guide curve plane cannot be determined.");
        return;
      }

      // Main processing
      switch (DetermineSide(rcurve, plane, point))
      {
        // The codes are 0 for on the curve, 1 for left and 2 for right. Any other value, such as
        // the -1 that DetermineSide returns for a degenerate tangent, sets both outputs true and
        // adds an error.
        case 0:
          access.SetItem(0, false);
          access.SetItem(1, false);
          break;

        case 1:
          access.SetItem(0, true);
          access.SetItem(1, false);
          break;

        case 2:
          access.SetItem(0, false);
          access.SetItem(1, true);
          break;

        default:
          access.SetItem(0, true);
          access.SetItem(1, true);
          access.AddError("Ambiguous Input", "No clear curve side could be determined.");
          break;
      }
    }

    /// <summary>
    /// Returns 0 for on the curve, 1 for left, 2 for right, and -1 when a tangent cannot be
    /// unitized. It compares the offset from the closest curve point with the tangents on both
    /// sides of that parameter. At a kink, the tangent that gives the longer cross product decides.
    /// </summary>
    public static int DetermineSide(Rhino.Geometry.Curve curve, Rhino.Geometry.Plane plane, Rhino.Geometry.Point3d point)
    {
      // PlanarProjection flattens the point and vectors onto the plane, so heights off the plane
      // are ignored.
      var projector = Rhino.Geometry.Transform.PlanarProjection(plane);
      point.Transform(projector);

      curve.ClosestPoint(point, out double closestCurveParam);
      var curvePoint = curve.PointAt(closestCurveParam);
      curvePoint.Transform(projector);

      var cpCpVec = point - curvePoint;

      // A zero-length offset after projection means that, as seen in the plane, the point sits on
      // the curve.
      if (!cpCpVec.Unitize()) return 0;

      // The derivatives taken just below and just above the parameter differ only at kinks; at
      // smooth points they agree.
      var derivLeft  = curve.DerivativeAt(closestCurveParam, 1, Rhino.Geometry.CurveEvaluationSide.Below)[1];
      var derivRight = curve.DerivativeAt(closestCurveParam, 1, Rhino.Geometry.CurveEvaluationSide.Above)[1];

      derivLeft.Transform(projector);
      derivRight.Transform(projector);

      if (!derivLeft.Unitize() || !derivRight.Unitize()) return -1;

      var cmLeft  = Rhino.Geometry.Vector3d.CrossProduct(cpCpVec, derivLeft);
      var cmRight = Rhino.Geometry.Vector3d.CrossProduct(cpCpVec, derivRight);

      if (!cmLeft.IsValid || !cmRight.IsValid) return 1;

      var lSqLen = cmLeft.SquareLength;
      var rSqLen = cmRight.SquareLength;

      // The more perpendicular tangent gives the longer cross product and therefore the clearer
      // sign.
      var cm = lSqLen > rSqLen ? cmLeft : cmRight;

      // With a half-pi tolerance this returns 1 when cm points with the plane's Z axis and -1 when
      // it points against it. Example with the default line from (0,-5) to (0,5), tangent +Y: the
      // point (1,1) gives an offset of +X, and X cross Y is +Z, so order is 1 and the result is 2.
      var order = cm.IsParallelTo(plane.ZAxis, 0.5 * Math.PI);

      if (order < 0) return 1;  // Left side
      if (order > 0) return 2;  // Right side

      // Aligned or unaligned, i.e. on the curve
      return 0;
    }
  }
}
