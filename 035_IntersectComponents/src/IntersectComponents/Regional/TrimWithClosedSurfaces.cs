/*
 * Splits one curve at every place it meets a branch of closed surfaces, Breps, SubDs or meshes,
 * then sorts the pieces into outside and inside lists. Process converts the curve, gathers cutters
 * through CollectCutters, collects crossing parameters from each cutter type, sorts them, splits
 * the curve, and tests each fragment's midpoint against the solid cutters only. Open cutters still
 * add split parameters but never classify, so the fragments they bound land in outside and a
 * warning is raised. The absolute and angular tolerance pins supply the tolerances used for
 * intersection, polyline approximation and inside tests.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional {
  /// <summary>
  /// Split and classify a curve against one or more closed surfaces or meshes.
  /// </summary>
  [Author("ZalriTix")]
  [IoId("00000000-2905-438a-b0c0-cb812b23d3aa")]
  public sealed class TrimWithClosedSurfaces : Component, IPinCushion {
    /// <inheritdoc/>
    public TrimWithClosedSurfaces()
      : base(new Nomen("Trim With Surface", "Trim a curve with one or more closed surfaces.", "Intersect", "Operators", 20)) { }

    /// <inheritdoc/>
    public TrimWithClosedSurfaces(IReader reader)
      : base(reader) { }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs) {
      // A ten-unit line along world X is the default, so with the default sphere of radius 2 the
      // splits fall at x = -2 and x = 2, giving two outside fragments and one inside.
      inputs.AddCurve("Curve", "Cr", "Curve to trim.", Access.Item).Set(
        new LineCurve(new Point3d(-5, 0, 0), new Point3d(5, 0, 0)));

      var cutters = inputs.AddSurface("Cutters", "Sf", "Closed surface or mesh cutters.", Access.Twig);
      cutters.Set(new Sphere(Point3d.Origin, 2));
      // Meshes are accepted as cutters; CollectCutters routes them to a separate polyline-based
      // intersection path.
      cutters.AcceptMeshes = true;
      // Access is fixed to twig, so all cutters of a branch trim the curve together.
      cutters.AccessVariability = AccessVariability.None;
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddCurve("Outside", "Ex", "Curve fragments outside the cutters.", Access.Twig);
      outputs.AddCurve("Inside", "In", "Curve fragments inside the cutters.", Access.Twig);
      outputs.AddPoint("Points", "Pt", "Splitting points on the surfaces, ordered along the curve.", Access.Twig);
    }
    /// <summary>
    /// Declares the absolute and angular tolerance pins, which feed the two GetTolerance calls in
    /// Process.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins {
      get {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access) {
      // Input.
      access.GetItemWithCurveAssistant(0, out object curveObj, out ICurveAssistant curveAssistant);
      Curve curveRc = curveAssistant.ConvertToRhinoCurve(curveObj);
      if(curveRc is null) {
        access.AddError("Invalid Curve", "Curve data could not be converted into a standard Rhino curve.");
        return;
      }
      CollectCutters(access, 1,
                     out var surfs, out var breps, out var meshes,
                     out var classifyBreps, out var classifyMeshes, out bool anyOpen);

      // Tolerances.
      access.GetTolerance(out double tol);
      Angle maxAngleDeg = default;
      // Angular tolerance, used in radians for Brep intersection and, divided by ten, for polyline
      // approximation.
      access.GetTolerance(out maxAngleDeg);

      if(anyOpen) {
        access.AddWarning("Open Cutter", "At least one cutter is not closed and so contributes only to splitting; fragments it would have classified as inside will be sent to outside.");
      }

      // Accumulate split parameters (unordered) first.
      var pars = new List<double>();
      var ct = access.Solution.Token;
      foreach(var surf in surfs) {
        ct.ThrowIfCancellationRequested();
        // The absolute tolerance serves as both the intersection and the overlap tolerance.
        var isos = Intersection.CurveSurface(curveRc, surf, tol, tol);
        if(isos is not null) {
          for(int i = 0; i < isos.Count; i++) {
            pars.Add(isos[i].ParameterA);
            // For an overlap, ParameterA marks its start and OverlapA.T1 its end, so both ends
            // become splits and the overlapping stretch becomes its own fragment.
            if(isos[i].IsOverlap) pars.Add(isos[i].OverlapA.T1);
          }
        }
      }
      foreach(var brep in breps) {
        ct.ThrowIfCancellationRequested();
        // When this returns false the Brep contributes no split parameters.
        if(Intersection.CurveBrep(curveRc, brep, tol, maxAngleDeg.Radians,
                                  out double[] ts)) {
          pars.AddRange(ts);
        }
      }

      if(meshes.Count > 0) {
        // Meshes are intersected with a polyline: an exact one if the curve already is a polyline,
        // otherwise an approximation using tol, one tenth of the angular tolerance, a minimum
        // segment length of tol/2 and a maximum segment length of 1000000.
        var poly = curveRc.TryGetPolyline(out var p) ? new PolylineCurve(p) : curveRc.ToPolyline(tol, maxAngleDeg.Radians / 10, tol / 2, 1000000);
        if(poly is not null) {
          foreach(var mesh in meshes) {
            ct.ThrowIfCancellationRequested();
            var pts = Intersection.MeshPolyline(mesh, poly, out _);
            if(pts is not null) {
              foreach(var pt in pts) {
                // Hit points lie on the polyline rather than the curve, so each is mapped back to
                // a curve parameter by closest point; a failed lookup drops that hit.
                if(curveRc.ClosestPoint(pt, out double par)) {
                  pars.Add(par);
                }
              }
            }
          }
        }
      }

      // Parameters arrive grouped by cutter type and by cutter, so sorting is needed before they
      // drive both Split and the Points output.
      pars.Sort();

      // Split curve.
      var fragments = pars.Count == 0
        ? new Curve[] { curveRc }
        : curveRc.Split(pars);

      // Classify each fragment by its midpoint.
      var outside = new List<Curve>();
      var inside = new List<Curve>();
      foreach(var frag in fragments) {
        // Null entries from Split are dropped rather than classified.
        if(frag is null) continue;
        ct.ThrowIfCancellationRequested();
        // The fragment is sampled at the middle of its domain; with the default inputs the piece
        // from -2 to 2 samples near the origin and goes to inside.
        var pt = frag.PointAt(frag.Domain.Mid);
        bool isIn = false;
        foreach(var b in classifyBreps) {
          // strictlyIn false counts a point within tol of the boundary as inside; one containing
          // cutter is enough, and Breps are tried before meshes.
          if(b.IsPointInside(pt, tol, strictlyIn: false)) { isIn = true; break; }
        }
        if(!isIn) {
          foreach(var m in classifyMeshes) {
            if(m.IsPointInside(pt, tol, strictlyIn: false)) { isIn = true; break; }
          }
        }
        (isIn ? inside : outside).Add(frag);
      }

      // Points (in strictly ascending order).
      var points = new Point3d[pars.Count];
      for(int i = 0; i < pars.Count; i++) {
        points[i] = curveRc.PointAt(pars[i]);
      }

      access.SetTwig(0, outside.ToArray());
      access.SetTwig(1, inside.ToArray());
      access.SetTwig(2, points);
    }

    /// <summary>
    /// Classify the input at <paramref name="index"/> into surfaces, Brep cutters, and
    /// meshes. Closed Breps and closed meshes can classify fragments; open Breps and open
    /// meshes still split the curve, but contribute nothing to 
    /// classification.
    /// </summary>
    private static void CollectCutters(IDataAccess access, int index,
                                       out List<Surface> surfs,
                                       out List<Brep> breps,
                                       out List<Mesh> meshes,
                                       out List<Brep> classifyBreps,
                                       out List<Mesh> classifyMeshes,
                                       out bool anyOpen) {
      surfs = new List<Surface>();
      breps = new List<Brep>();
      meshes = new List<Mesh>();
      classifyBreps = new List<Brep>();
      classifyMeshes = new List<Mesh>();
      anyOpen = false;

      IEnumerable<object> items;
      // Input is read as a single item or as a twig depending on the resolved access, so both
      // cases are handled even though access is fixed to twig.
      if(access.AccessIn(index) == Access.Item) {
        access.GetItem<object>(index, out object single);
        items = new[] { single };
      } else {
        access.GetITwig(index, out Grasshopper2.Data.ITwig twig);
        items = twig.NonNullItems;
      }

      foreach(var item in items) {
        if(item is null) continue;
        // Meshes are taken out before the surface broker sees the item; only closed meshes join
        // the classification list.
        if(item is Mesh mesh) {
          meshes.Add(mesh);
          if(mesh.IsClosed) classifyMeshes.Add(mesh);
          else anyOpen = true;
          continue;
        }
        switch(SurfaceBroker.CastOrConvert(item, out var ns, out var b, out var sd)) {
        case SurfaceLikeType.Surf:
          // Add as is for splitting; only a solid Brep can classify.
          surfs.Add(ns);
          var nb = ns.ToBrep();
          // The surface splits the curve directly, but inside tests need a solid Brep built from
          // it.
          if(nb is not null && nb.IsSolid) classifyBreps.Add(nb);
          else anyOpen = true;
          break;
        case SurfaceLikeType.Brep:
          breps.Add(b);
          if(b.IsSolid) classifyBreps.Add(b);
          else anyOpen = true;
          break;
        case SurfaceLikeType.SubD:
          // DefaultPacked shares faces and produces closed output for a closed SubD.
          var sb = sd.ToBrep(SubDToBrepOptions.DefaultPacked);
          // A failed SubD conversion neither splits nor classifies, yet still raises the
          // open-cutter warning.
          if(sb is null) anyOpen = true;
          else {
            breps.Add(sb);
            if(sb.IsSolid) classifyBreps.Add(sb);
            else anyOpen = true;
          }
          break;
        // Items the broker cannot cast to a surface, Brep or SubD are ignored without a message.
        default:
          break;
        }
      }
    }
  }
}
