/*
 * Intersects one region curve with a second region curve. Process converts both inputs to Rhino
 * curves and borrows RegionDifference.ResolvePlane to find a common plane. It then projects and
 * closes both curves with RegionDifference.MakeClosedAndPlanar and outputs RhinoCommon's boolean
 * intersection at the tolerance from access. When no common plane is found, the first region is
 * passed through unchanged with an error.
 */
using System.Collections.Generic;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

using Grasshopper.Extensions;

namespace SurfaceComponents.Operators
{
  [IoId("00000000-fa5a-4168-a8be-7198f787b00b")]
  public sealed class RegionIntersection : Component
  {
    public RegionIntersection() : base
    (
      new Nomen ("Region Intersection", "Compute the boolean intersection between two planar regions.",
                 "Intersect", "Region", 1, (Rank)43)
    ) { }
		
    public RegionIntersection(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve ("Region", "Rg", "Region to intersect.")
        .Set (new object[] { new Circle (Point3d.Origin, 3) });
      // This input is read with GetIPear, so each iteration intersects with a single curve rather
      // than a list.
      inputs.AddCurve ("Intersectors", "Is", "Set of regions to intersect with.")
        .Set (new object[] { new Rectangle3d (Plane.WorldXY, new Interval (1, 5), new Interval (1, 2)) });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve ("Result", "Rg", "Remaining regions.", Grasshopper.Parameters.Access.List);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetIPear  (0, out var curveInput);
      access.GetIPear  (1, out var remainderInput);
      access.GetTolerance (out var tolerance);
      
      var curve = CurveBroker.ToRhinoCurve (curveInput.Item);
      var remainder = CurveBroker.ToRhinoCurve (remainderInput.Item);
      
      // The single intersector is wrapped in an array because ResolvePlane expects a sequence of
      // curves.
      if (!RegionDifference.ResolvePlane (curve, new [] { remainder }, out var plane))
      {
        access.AddError ("Non-planar Inputs", "There is no unambiguous plane through all the input curves.");
        access.SetTwig  (0, Garden.ITwigFromPears (new [] { curveInput }));
        return;
      }
      
      var projection = Transform.PlanarProjection (plane);
      curve = RegionDifference.MakeClosedAndPlanar (curve, projection, access);
      remainder = RegionDifference.MakeClosedAndPlanar (remainder, projection, access);
      
      // With the defaults, the rectangle from (1,1) to (5,2) crosses the radius-3 circle, so the
      // result is the part of the rectangle inside the circle.
      var result = Curve.CreateBooleanIntersection (curve, remainder, tolerance);
      access.SetTwig (0, result);
    }
  }
}
