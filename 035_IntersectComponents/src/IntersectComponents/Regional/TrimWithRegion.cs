/*
 * Cuts a curve where its projection onto a region's plane crosses the region's boundary curves,
 * then sorts the resulting pieces into outside and inside. Process intersects the flattened copy
 * with every ring of every outer loop, turns the sorted hit parameters into points on the
 * unflattened curve, and maps those points to parameters of the original input object.
 * BuildFragments trims that object between consecutive parameters, keeping the input's own curve
 * type, and each fragment's midpoint is tested with Region.Contains. Only the absolute tolerance
 * pin is used.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional {
  /// <summary>
  /// Trim a curve with a region.
  /// The curve is projected onto the region plane before it is
  /// intersected with the region boundaries.
  /// </summary>
  [Author("ZalriTix")]
  [IoId("00000000-3abb-4715-9429-dbb63b4abd59")]
  public sealed class TrimWithRegion : Component, IPinCushion {
    /// <inheritdoc/>
    public TrimWithRegion()
      : base(new Nomen("Trim with Region", "Trim a curve to the boundaries of a given region.", "Intersect", "Operators", 20)) { }

    /// <inheritdoc/>
    public TrimWithRegion(IReader reader)
      : base(reader) { }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs) {
      inputs.AddCurve("Curve", "Cr", "Curve to trim.", Access.Item).Set(
        new LineCurve(new Point3d(-5, 0, 0), new Point3d(5, 0, 0)));
      // The default region is a radius-2 circle on world XY, so with the default line the splits
      // fall at x = -2 and x = 2.
      inputs.AddRegion("Region", "Rg", "Region to trim against.", Access.Item).Set(
        Region.CreateFromCurves(new ArcCurve(new Circle(Plane.WorldXY, 2))));
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddCurve("Outside", "Ex", "Curve fragments outside the regions.", Access.Twig);
      outputs.AddCurve("Inside", "In", "Curve fragments inside the regions.", Access.Twig);
      outputs.AddPoint("Points", "Pt", "Splitting points at region boundaries, ordered along the curve.", Access.Twig);
    }
    IEnumerable<Guid> IPinCushion.SupportedPins {
      get {
        yield return AbsoluteTolerancePin.Id;
      }
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access) {
      access.GetItemWithCurveAssistant(0, out object curveObj, out ICurveAssistant curveAssistant);
      // The NURBS form is used for projection and intersection; trimming later works on curveObj
      // itself through the assistant.
      NurbsCurve curveRc = curveAssistant.ConvertToNurbsCurve(curveObj);
      if(curveRc is null) {
        access.AddError("Invalid Curve", "Curve data could not be converted into a standard Rhino curve.");
        return;
      }
      access.GetItem<Region>(1, out var regionIn);
      access.GetTolerance(out double tol);
      var ct = access.Solution.Token;

      // Convert to two-dimensional.
      var flatCurve = curveRc.DuplicateCurve();
      // Projection transforms the duplicate's control points, so its parameters still match
      // curveRc and can be evaluated on the unprojected curve.
      flatCurve.Transform(Transform.PlanarProjection(regionIn.Plane));
      // Compute curve-region intersections and extract parameters.
      var allParameters = new List<double>();
      for(int outerIdx = 0; outerIdx < regionIn.OuterCount; outerIdx++) {
        foreach(var ring in regionIn.ToCurves(outerIdx)) {
          // Overlap tolerance is three times the absolute tolerance; for an overlap event only its
          // start parameter is collected.
          var events = Intersection.CurveCurve(flatCurve, ring, tol, 3 * tol);
          if(events is not null) {
            for(int j = 0; j < events.Count; j++) {
              allParameters.Add(events[j].ParameterA);
            }
          }
        }
      }
      allParameters.Sort();
      var outputPoints = new Point3d[allParameters.Count];
      var splitParams = new List<double>(allParameters.Count);
      for(int i = 0; i < allParameters.Count; i++) {
        // Points are evaluated on the unprojected curve, so they lie on the input curve rather
        // than on the region plane.
        var pt = curveRc.PointAt(allParameters[i]);
        outputPoints[i] = pt;
        // Each point becomes a parameter on curveObj, because BuildFragments trims curveObj, whose
        // parameterization need not match the NURBS form.
        splitParams.Add(curveAssistant.FindClosestParameter(curveObj, pt));
      }
      // Resorted because closest-parameter lookups need not keep the order of the NURBS
      // parameters.
      splitParams.Sort();

      // Build and classify fragments
      var outsideFrags = new List<object>();
      var insideFrags = new List<object>();
      foreach(object frag in BuildFragments(curveAssistant, curveObj, curveRc.IsClosed, splitParams)) {
        if(frag is null) continue;
        // Cancellation returns without setting any output.
        if(ct.IsCancellationRequested) return;

        // Fragments keep the input's type; each is converted to a Rhino curve only to sample a
        // midpoint, and unconvertible ones are dropped.
        var rhcFrag = TypeAssistantServer.FindCurveAssistant(frag)?.ConvertToRhinoCurve(frag);
        if(rhcFrag is null) continue;

        var midPt = rhcFrag.PointAt(rhcFrag.Domain.Mid);
        var relation = regionIn.Contains(midPt, tol);
        // Midpoints on an outer boundary count as outside; every other relation goes to inside.
        if(relation == RegionRelation.Outside ||
           relation == RegionRelation.OnOuter) {
          outsideFrags.Add(frag);
        } else {
          insideFrags.Add(frag);
        }
      }

      access.SetTwig(0, outsideFrags.ToArray());
      access.SetTwig(1, insideFrags.ToArray());
      access.SetTwig(2, outputPoints);
    }
    /// <summary>
    /// Returns the input object unchanged when there are no splits, or when a closed curve has a
    /// single split, since one cut of a loop leaves one piece.
    /// </summary>
    private static List<object> BuildFragments(ICurveAssistant assistant,
                                               object curveObj,
                                               bool closed,
                                               List<double> splitParams) {
      var output = new List<object>();
      if(splitParams.Count == 0) {
        output.Add(curveObj);
        return output;
      }
      if(closed) {
        if(splitParams.Count == 1) {
          output.Add(curveObj);
          return output;
        }
        // Each split pairs with the next, wrapping to the first: splits 0.2, 0.5, 0.9 give
        // intervals (0.2,0.5), (0.5,0.9) and (0.9,0.2), the last crossing the seam.
        for(int i = 0; i < splitParams.Count; i++) {
          double a = splitParams[i];
          double b = splitParams[(i + 1) % splitParams.Count];
          output.Add(assistant.Trim(curveObj,
                                    new Interval(a, b)));
        }
        return output;
      } else {
        // An open curve yields one more fragment than splits: domain [0,10] with splits 3 and 7
        // gives (0,3), (3,7) and (7,10).
        var endpoints = assistant.GetDomain(curveObj);
        double cursor = endpoints.T0;
        for(int i = 0; i < splitParams.Count; i++) {
          output.Add(assistant.Trim(curveObj,
                                    new Interval(cursor, splitParams[i])));
          cursor = splitParams[i];
        }
        output.Add(assistant.Trim(curveObj,
                                  new Interval(cursor, endpoints.T1)));
        return output;
      }
    }
  }
}
