/*
 * Intersects one curve with one surface-like input and reports the hit points, the overlap
 * segments and where each hit lies on both inputs. Process first turns the curve into a Rhino
 * curve. It then resolves the surface to a Rhino surface or a Brep, and SubD and unrecognised
 * kinds become a Brep. Next it runs Rhino's curve-surface or curve-Brep intersection. Curve
 * parameters are kept only when they line up one-to-one with the points; otherwise they are found
 * by closest point, and surface loci are always found by closest point on the original surface
 * input.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Assistants;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using CurveLocus = Grasshopper2.Types.Shapes.CurveLocus;
using SurfaceLocus = Grasshopper2.Types.Shapes.SurfaceLocus;
namespace IntersectComponents.Physical;

[IoId("00000000-2f2e-46e1-af6e-6d791994b596")]
[Author("ObleDor")]
public sealed class CurveSurfaceIntersection : Component, IPinCushion
{
   public CurveSurfaceIntersection()
      : base(new Nomen("Curve-Surface", "Find the intersection points and overlaps between a curve and a surface.", "Intersect", "Intersection", 5, (Rank)21)) { }

   public CurveSurfaceIntersection(IReader reader) : base(reader) { }

   protected override void AddInputs(InputAdder inputs)
   {
      // The default segment starts at the default sphere's centre and leaves it at distance 5, so
      // the defaults give a single hit.
      inputs.AddCurve("Curve", "Cr", "Curve for intersection.", Access.Item, Requirement.MustExist).Set(new Line(0.0, 0.0, 0.0, 10.0, 10.0, 10.0));
      inputs.AddSurface("Surface", "Sf", "Surface for intersection.", Access.Item, Requirement.MustExist).Set(new Sphere(Point3d.Origin, 5.0));
   }

   protected override void AddOutputs(OutputAdder outputs)
   {
      outputs.AddInteger("Count", "Nx", "Number of intersections found.", Access.Item);
      outputs.AddPoint("Point", "Pt", "All intersection points.", Access.Twig);
      outputs.AddCurve("Overlaps", "Ov", "All overlap curves.", Access.Twig);
      outputs.AddCurveLocus("Curve Loci", "Lc", "Loci of all intersections on the curve.", Access.Twig);
      outputs.AddSurfaceLocus("Surface Loci", "Ls", "Loci of all intersections on the surface.", Access.Twig);
   }

   /// <summary>
   /// The absolute tolerance pin is the only extra pin; the tolerance read in Process is clamped to
   /// be non-negative and serves as both intersection and overlap tolerance.
   /// </summary>
   IEnumerable<Guid> IPinCushion.SupportedPins
   {
      get
      {
         yield return AbsoluteTolerancePin.Id;
      }
   }


   protected override void Process(IDataAccess access)
   {
      access.GetItemWithCurveAssistant(0, out var input, out var asstCrv);
      access.GetItemWithSurfaceAssistant(1, out var surface, out var asstSrf);
      access.GetTolerance(out double t);
      access.RectifyNonNegative(ref t, "tolerance");

      // The assistant turns any supported curve kind into a Rhino curve, and parameters measured
      // on this converted curve are kept only when the input already was a Curve.
      var curve = asstCrv.ConvertToRhinoCurve(input);
      if (curve is null)
      {
         access.AddError("Invalid Curve", "Curve data could not be converted into a standard Rhino curve.");
         return;
      }

      // Only the out value matching the returned kind is used afterwards: rhSurface for Surf, brep
      // for Brep and subD for SubD.
      var type = SurfaceBroker.CastOrConvert(
          surface, out var rhSurface, out var brep, out var subD
          );

      if (type == SurfaceLikeType.SubD)
      {
         // SubD reaches the Brep branch through a cached conversion, and a failed conversion stops
         // with an error before any output is set.
         brep = SubDSurfaceAssistant.RiskyButCachedBrepConversion(subD);

         if (brep is null)
         {
            access.AddError("Invalid SubD", "SubD could not be converted into a Rhino compliant surface.");
            return;
         }

         type = SurfaceLikeType.Brep;
      }
      else if (type == SurfaceLikeType.None)
      {
         // Any other surface-like input is converted by its assistant and also goes through the
         // Brep branch.
         brep = asstSrf.ConvertToBrep(surface);
         type = SurfaceLikeType.Brep;
      }

      var points = new List<Point3d>();
      var overlaps = new List<Curve>();
      var parameters = new List<double>();

      switch (type)
      {
         case SurfaceLikeType.Surf:
            var x = Rhino.Geometry.Intersect.Intersection.CurveSurface(curve, rhSurface, t, t);

            for (int i = 0; i < x.Count; i++)
            {
               var overlap = x[i];

               // An overlap adds both of its ends as points and parameters, keeping the two lists
               // index-aligned; an overlap over [2, 5] plus a crossing at 7 gives three points,
               // three parameters and one trimmed overlap curve.
               if (overlap.IsOverlap)
               {
                  points.Add(curve.PointAt(overlap.OverlapA.Min));
                  points.Add(curve.PointAt(overlap.OverlapA.Max));
                  parameters.Add(overlap.OverlapA.Min);
                  parameters.Add(overlap.OverlapA.Max);
                  overlaps.Add(curve.Trim(overlap.OverlapA));
               }
               else
               {
                  points.Add(x[i].PointA);
                  parameters.Add(x[i].ParameterA);
               }
            }

            // These parameters belong to the converted curve, so for other curve kinds they are
            // dropped and later recomputed against the original input.
            if (input is not Curve)
            {
               parameters.Clear();
            }
            break;

         case SurfaceLikeType.Brep:
            // CurveBrep yields overlap curves and points but no parameters, so on this path points
            // come only from ps and every parameter is recomputed by closest point.
            Rhino.Geometry.Intersect.Intersection.CurveBrep(curve, brep, t, out var o, out var ps);

            if (!ps.IsNullOrEmpty())
            {
               points.AddRange(ps);
            }

            if (!o.IsNullOrEmpty())
            {
               overlaps.AddRange(o);
            }
            break;
      }

      // With no hit points, every point-based output is set to an empty twig with a count of zero
      // and any overlaps are still passed on, so downstream consumers never see unset data.
      if (points.Count == 0)
      {
         access.SetItem(0, 0);

         access.SetTwig(1, Garden.TwigEmpty<Point3d>());
         access.SetTwig(2, overlaps.ToArray());
         access.SetTwig(3, Garden.TwigEmpty<CurveLocus>());
         access.SetTwig(4, Garden.TwigEmpty<SurfaceLocus>());
         return;
      }

      // The lists differ when parameters were never filled or were cleared; each point is then
      // projected onto the original input so curve loci use its own parameterisation.
      if (parameters.Count != points.Count)
      {
         parameters.Clear();
         for (int i = 0; i < points.Count; i++)
         {
            parameters.Add(asstCrv.FindClosestParameter(input, points[i]));
         }
      }

      var curveLoci = new CurveLocus[parameters.Count];
      for (int i = 0; i < parameters.Count; i++)
      {
         curveLoci[i] = CurveLocus.FromParameter(parameters[i]);
      }

      // Parameters and points now have equal length, so this gives one surface locus per point,
      // found on the original surface input.
      var surfaceLoci = new SurfaceLocus[parameters.Count];
      for (int i = 0; i < parameters.Count; i++)
      {
         surfaceLoci[i] = asstSrf.FindClosestParameter(surface, points[i]);
      }

      // The count equals the number of points, so on the surface path each overlap counts twice,
      // once per end.
      access.SetItem(0, points.Count);
      access.SetTwig(1, points.ToArray());
      access.SetTwig(2, overlaps.ToArray());
      access.SetTwig(3, curveLoci);
      access.SetTwig(4, surfaceLoci);
   }
}
