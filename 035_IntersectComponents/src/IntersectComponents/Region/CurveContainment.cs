/*
 * Tests whether a point lies inside, outside or on a closed planar boundary curve, and writes two
 * booleans that are both false when the point is on the boundary. The boundary input is converted
 * to a Rhino curve, closed if it is open, and given a plane, either from the optional input or
 * from the curve itself. Rhino's containment test then runs with the tolerance read through the
 * absolute tolerance pin.
 */
using Grasshopper;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Elements;
using Grasshopper.Extensions;
using Grasshopper.Graphs;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntersectComponents.Region
{
  [IoId("00000000-9e19-4a6c-9ef8-e784c2de6589")]
  public sealed class CurveContainment : ComponentWithPins
  {
    public CurveContainment() : base(new Nomen(
        "Curve Containment",
        "Test whether a point is inside or outside a curve.",
        "Intersect",
        "Relation",
        2
    ))
    { }
    public CurveContainment(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint(
          "Point",
          "Pt",
          "Point for curve side test."
      ).Set(new Rhino.Geometry.Point3d(2.0, 2.0, 0.0));
      inputs.AddCurve(
          "Curve",
          "Cr",
          "Boundary curve."
      ).Set(new Rhino.Geometry.Circle(Rhino.Geometry.Plane.WorldXY, 2.0));
      inputs.AddPlane(
          "Plane",
          "Pl",
          "Optional plane for containment test. If omitted, the curve best-fit plane is used.",
          Access.Item,
          Requirement.MayBeMissing
      );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean(
          "Inside",
          "In",
          "Value indicating whether the point is inside the curve."
      );
      outputs.AddBoolean(
          "Outside",
          "Ex",
          "Value indicating whether the point is outside the curve."
      );
    }

    /// <summary>
    /// Only the absolute tolerance pin is offered, and Process reads its value with GetTolerance.
    /// </summary>
    public override IEnumerable<Guid> SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Input data
      access.GetItem(0, out Rhino.Geometry.Point3d point);
      access.GetItem(1, out object           curve);

      // A missing plane becomes Plane.Unset, which is invalid, so the check further down falls
      // back to the curve's own plane.
      if (!access.GetItem(2, out Rhino.Geometry.Plane plane))
        plane = Rhino.Geometry.Plane.Unset;

      access.GetTolerance(out double tolerance);

      // Helper data
      var rcurve = CurveBroker.ToRhinoCurve(curve);

      if (rcurve is null)
      {
        access.AddError("Invalid Input", "Boundary input could not be converted into a curve.");
        return;
      }

      // Closing can return null, and that null is reported as an error just below.
      rcurve = rcurve.MakeClosedViaLine();

      if (rcurve is null)
      {
        access.AddError("Invalid Curve", "Boundary curves must be closed or closable.");
        return;
      }

      // A valid input plane wins, and only an invalid or missing one triggers the curve plane
      // lookup. If that lookup also fails, the component stops.
      if (!plane.IsValid && !rcurve.TryGetPlane(out plane))
      {
        access.AddError("Invalid Curve", "Boundary curve plane cannot be determined.");
        return;
      }

      // Main processing
      switch (rcurve.Contains(point, plane, tolerance))
      {
        // Any containment value not listed below leaves both outputs unset.
        default: return;

        case Rhino.Geometry.PointContainment.Unset:
          access.AddError("Failed Test", "Containment could not be resolved.");
          return;

        case Rhino.Geometry.PointContainment.Inside:
          access.SetItem(0, true);
          access.SetItem(1, false);
          return;

        case Rhino.Geometry.PointContainment.Outside:
          access.SetItem(0, false);
          access.SetItem(1, true);
          return;

        // A point lying on the boundary within tolerance is neither inside nor outside, so both
        // outputs are false.
        case Rhino.Geometry.PointContainment.Coincident:
          access.SetItem(0, false);
          access.SetItem(1, false);
          return;
      }
    }
  }
}
