/*
 * Subtracts a list of region curves from one region curve. Process converts every input to a Rhino
 * curve and drops subtractors that fail conversion. It finds a single plane through all the curves
 * with ResolvePlane, then projects and closes each curve with MakeClosedAndPlanar. Finally it runs
 * RhinoCommon's boolean difference at the tolerance obtained from access. Both helpers are public
 * statics and are also used by the region intersection and regions-from-curves components.
 */
using System;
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
  [IoId("00000000-9d49-4ca1-8df2-a62ba3fe6fdb")]
  public sealed class RegionDifference : Component
  {
    public RegionDifference() : base
    (
      new Nomen ("Region Difference", "Compute the boolean difference between two sets of planar regions.",
                 "Intersect", "Region", 1, (Rank)43)
    ) { }
		
    public RegionDifference(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve ("Region", "Rg", "Region to subtract from.")
        .Set (new object[] { new Circle (Point3d.Origin, 3) });
      // The default subtractor is a 4-by-1 rectangle from (1,1) to (5,2). It only partly overlaps
      // the default circle of radius 3, so the default result is the circle with a notch removed.
      inputs.AddCurve ("Subtractors", "Sb", "Set of regions to subtract.", Access.List)
        .Set (new object[] { new Rectangle3d (Plane.WorldXY, new Interval (1, 5), new Interval (1, 2)) })
        .AccessVariability = AccessVariability.List;
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve ("Result", "Rg", "Remaining regions.", Grasshopper.Parameters.Access.List);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetIPear  (0, out var curveInput);
      access.GetIPears (1, out var remainderInput);
      access.GetTolerance (out var tolerance);
      
      var curve = CurveBroker.ToRhinoCurve (curveInput.Item);
      var remainder = remainderInput.Convert (p => CurveBroker.ToRhinoCurve (p.Item));
      // The filtered array is assigned back, so null entries from failed conversions never reach
      // the plane fit or the boolean.
      remainder = remainder.RemoveAll (c => c == null);
      
      // When no subtractor survives, the input region is passed through unchanged along with the
      // error, so downstream data still flows.
      if (remainder.Length == 0)
      {
        access.AddError ("Invalid Input", "No cutting curves could be harvested from the input.");
        access.SetTwig  (0, Garden.ITwigFromPears (new [] { curveInput }));
        return;
      }
      
      if (!ResolvePlane (curve, remainder, out var plane))
      {
        access.AddError ("Non-planar Inputs", "There is no unambiguous plane through all the input curves.");
        access.SetTwig  (0, Garden.ITwigFromPears (new [] { curveInput }));
        return;
      }
      
      // Projecting even already planar curves onto the one resolved plane makes them all exactly
      // coplanar before the boolean runs.
      var projection = Transform.PlanarProjection (plane);
      curve = MakeClosedAndPlanar (curve, projection, access);
      for (int i = 0; i < remainder.Length; i++)
        remainder[i] = MakeClosedAndPlanar (remainder[i], projection, access);
      
      var result = Curve.CreateBooleanDifference (curve, remainder, tolerance);
      access.SetTwig (0, result);
    }
    
    /// <summary>
    /// If the first curve has its own plane, that plane is returned and the other curves are
    /// ignored. Only a non-planar first curve leads to fitting a plane through samples from every
    /// curve. Each curve is divided into SpanCount × Degree segments, so a degree-3 curve with 4
    /// spans gives 12 segments, or 13 points including both ends when the curve is open.
    /// </summary>
    public static bool ResolvePlane (Curve curve, IEnumerable<Curve> remainder, out Plane plane)
    {
      if (curve.TryGetPlane (out plane)) return true;
      
      var points = new List<Point3d>();
      
      curve.DivideByCount (curve.SpanCount * curve.Degree, true, out var pts);
      points.AddRange (pts);
      
      foreach (var c in remainder)
      {
        c.DivideByCount (c.SpanCount * c.Degree, true, out pts);
        points.AddRange (pts);
      }
      
      // Only an outright fit failure returns false; an Inconsistent fit still produces a plane and
      // succeeds.
      if (PlaneFitResult.Fail == Plane.FitPlaneToPoints (points, out plane)) return false;
      
      return true;
    }
    
    /// <summary>
    /// Works on a duplicate, so the caller's curve is not modified. An open curve is closed with a
    /// tolerance of twice its end gap, so ends 0.5 apart may be joined across 1.0. Either way a
    /// warning is posted, and if closing fails the projected curve is returned still open.
    /// </summary>
    public static Curve MakeClosedAndPlanar (Curve curve, Transform project, IDataAccess access)
    {
      var newCurve = curve.DuplicateCurve ();
      newCurve.Transform (project);
      if (!newCurve.IsClosed)
      {
        if (!newCurve.MakeClosed (newCurve.PointAtStart.DistanceTo (newCurve.PointAtEnd) * 2))
          access.AddWarning ("Open Curve", "One of the input curves could not be closed.");
        else
          access.AddWarning ("Open Curve", "One of the input curves had to be forcefully closed.");
      }
      return newCurve;
    }
  }
}
