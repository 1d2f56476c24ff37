/*
 * Splits a curve where it meets surface, Brep, SubD or mesh cutters, and outputs the fragments and
 * the split points. CollectCutters sorts the cutter input into surfaces, Breps and meshes through
 * Classify. Process then gathers curve parameters from each group with the matching RhinoCommon
 * intersection call, sorts them and splits the curve once. Meshes are intersected with a polyline
 * copy of the curve made by CurveAsPolyline, and each hit point is projected back onto the
 * original curve to get its parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [Author("ZalriTix")]
  [IoId("00000000-70e6-44dc-aa47-25761f1200eb")]
  public sealed class SplitWithSurfaces : Component,
    IPinCushion
  {
    public SplitWithSurfaces() : base(new Nomen("Split with Surfaces",
      "Split a curve with one or more surfaces.",
      "Intersect", "Operators", 20, Rank.Obscure))
    { }

    public SplitWithSurfaces(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var curve = inputs.AddCurve("Curve", "Cr", "Curve to split.");
      curve.Set(new Circle(Plane.WorldYZ, 3));

      SurfaceParameter sf = inputs.AddSurface("Cutters", "Sf", "Surface or mesh cutter(s).");
      sf.Set(new PlaneSurface(Plane.WorldXY, new Interval(-5, 5), new Interval(-5, 5)));
      sf.AcceptMeshes = true;
      sf.AccessVariability = AccessVariability.ItemsAndTwigs;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Fragments", "Ft", "Curve fragments.", Access.Twig);
      outputs.AddPoint("Points", "Pt", "Splitting points at the surfaces, ordered along the curve.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins =>
      new[]
      {
      AbsoluteTolerancePin.Id,
      AngularTolerancePin.Id,
      };

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object crvObj, out ICurveAssistant curveAssistant);
      Curve curve = curveAssistant.ConvertToRhinoCurve(crvObj);
      if (curve is null)
      {
        access.AddError("Invalid Curve", "Curve data could not be converted into a standard Rhino curve.");
        return;
      }

      CollectCutters(access, 1, out var surfs, out var breps, out var meshes);

      // Tolerance / Angular Tolerance:
      access.GetTolerance(out double tol);
      Angle aTol = default;
      access.GetTolerance(out aTol);

      var ts = new List<double>();
      CancellationToken token = access.Solution.Token;

      foreach (Surface sf in surfs)
      {
        // Cancellation is checked before each cutter, and returning here leaves both outputs
        // unset.
        if (token.IsCancellationRequested) return;

        CurveIntersections ci = Intersection.CurveSurface(curve, sf, tol, tol);
        if (ci is null) continue;
        for (int i = 0; i < ci.Count; i++)
        {
          ts.Add(ci[i].ParameterA);
          // For an overlap, ParameterA is the start of the overlapping stretch, so adding its end
          // T1 as well makes both ends split points.
          if (ci[i].IsOverlap) ts.Add(ci[i].OverlapA.T1);
        }
      }

      foreach (Brep bp in breps)
      {
        if (token.IsCancellationRequested) return;

        if (Intersection.CurveBrep(curve, bp, tol, aTol.Radians, out double[] ps))
          ts.AddRange(ps);
      }

      if (meshes.Count > 0)
      {
        // The polyline is built once and reused for every mesh; if it cannot be built, mesh
        // cutters add no parameters.
        PolylineCurve pl = CurveAsPolyline(curve, tol, aTol);
        if (pl is not null)
        {
          foreach (Mesh m in meshes)
          {
            if (token.IsCancellationRequested) return;

            Point3d[] pts = Intersection.MeshPolyline(m, pl, out _);
            if (pts is null) continue;
            for (int i = 0; i < pts.Length; i++)
            {
              // Mesh hits lie on the polyline rather than exactly on the curve, so each hit is
              // mapped back to the nearest curve parameter.
              if (curve.ClosestPoint(pts[i], out double t))
                ts.Add(t);
            }
          }
        }
      }

      // Sorting puts the split parameters, and so the output points, in order along the curve. If
      // two cutters produce the same parameter, both copies stay in the list.
      ts.Sort();

      // With no hits, the curve itself is the only fragment and the points twig is empty.
      Curve[] fragments = ts.Count == 0
        ? new[] { curve }
        : curve.Split(ts);

      Point3d[] points = new Point3d[ts.Count];
      for (int i = 0; i < ts.Count; i++)
        points[i] = curve.PointAt(ts[i]);

      access.SetTwig(0, fragments);
      access.SetTwig(1, points);
    }

    /// <summary>
    /// Collects cutters from an Item or Twig/Tree input into more specific types.
    /// </summary>
    internal static void CollectCutters(IDataAccess access, int index, out List<Surface> surfs, out List<Brep> breps, out List<Mesh> meshes)
    {
      surfs = new List<Surface>();
      breps = new List<Brep>();
      meshes = new List<Mesh>();

      if (access.AccessIn(index) == Access.Item)
      {
        access.GetItem(index, out object single);
        Classify(single, surfs, breps, meshes);
        return;
      }

      access.GetITwig(index, out ITwig twig);
      foreach (object item in twig.NonNullItems)
        Classify(item, surfs, breps, meshes);
    }

    /// <summary>
    /// Meshes are taken first and kept as they are. Everything else goes through SurfaceBroker: a
    /// SubD becomes a packed Brep and is dropped if that conversion returns null, and any result
    /// other than the three listed cases is ignored.
    /// </summary>
    internal static void Classify(object item, List<Surface> surfs, List<Brep> breps, List<Mesh> meshes)
    {
      if (item is Mesh m)
      {
        meshes.Add(m);
        return;
      }

      switch (SurfaceBroker.CastOrConvert(item, out Surface sf, out Brep b, out SubD sd))
      {
        case SurfaceLikeType.Surf:
          surfs.Add(sf);
          break;
        case SurfaceLikeType.Brep:
          breps.Add(b);
          break;
        case SurfaceLikeType.SubD:
          Brep sdBrep = sd.ToBrep(SubDToBrepOptions.DefaultPacked);
          if (sdBrep is not null) breps.Add(sdBrep);
          break;
      }
    }

    /// <summary>
    /// A curve that already is a polyline is wrapped directly. Any other curve is sampled with the
    /// given tolerance, a tenth of the angular tolerance, a minimum segment length of half the
    /// tolerance and a maximum of 1e6. For example, a tolerance of 0.01 and an angle of 1 degree
    /// (about 0.01745 rad) give 0.001745 rad and segments no shorter than 0.005.
    /// </summary>
    private static PolylineCurve CurveAsPolyline(Curve curve, double tolerance, Angle angularTolerance)
    {
      return curve.TryGetPolyline(out Polyline pl)
        ? new PolylineCurve(pl)
        : curve.ToPolyline(tolerance, angularTolerance.Radians / 10.0, tolerance / 2.0, 1e6);
    }
  }
}
