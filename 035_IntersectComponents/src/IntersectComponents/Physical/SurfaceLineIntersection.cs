/*
 * Intersects a surface-like input with a line treated as infinite, and reports the hit count, the
 * intersection points, any overlap segments and the surface locus of each point. Process first
 * clips the line to the surface's inflated bounding box. It then picks a path by the kind of
 * geometry the surface broker returns: plain surfaces use curve-surface intersection, while breps,
 * SubDs converted to breps and unrecognised types converted by the assistant use curve-brep
 * intersection. Each overlap adds both of its end points to the point list. Both empty outcomes
 * write zero and empty twigs to all four outputs.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical
{
  [IoId("00000000-b3a0-41fe-ba86-de42b04a6794")]
  [Author("DevAlpha")]
  public sealed class SurfaceLineIntersection : Component, Grasshopper2.Parameters.IPinCushion
  {
    public SurfaceLineIntersection()
      : base(new Nomen("Surface-Line", "Find the intersection points and overlaps between a surface and an infinite line.", "Intersect", "Intersection", 5, Rank.Obscure, null)) { }
    public SurfaceLineIntersection(GrasshopperIO.IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var surface_param = inputs.AddSurface("Surface", "Sf", "Surface for intersection.", Grasshopper2.Parameters.Access.Item);
      surface_param.Set(new Sphere(Point3d.Origin, 2.0));

      var line_param = inputs.AddLine("Line", "Ln", "Infinite line for intersection.", Grasshopper2.Parameters.Access.Item);
      // This default is only a short segment below the default sphere. Because the line is
      // extended before intersecting, it still meets the sphere at its poles, (0,0,-2) and
      // (0,0,2).
      line_param.Set(new Line(0, 0, -10.0, 0, 0, -5.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Count", "Nx", "Number of intersections found.", Grasshopper2.Parameters.Access.Item);
      outputs.AddPoint("Point", "Pt", "All intersection points.", Grasshopper2.Parameters.Access.Twig);
      outputs.AddCurve("Overlaps", "Ov", "All overlap curves.", Grasshopper2.Parameters.Access.Twig);
      // The loci twig has one entry per point, in the same order as the Point output.
      outputs.AddSurfaceLocus("Surface Loci", "Ls", "Loci of all intersections on the surface.", Grasshopper2.Parameters.Access.Twig);
    }

    /// <summary>
    /// Declares the absolute tolerance pin as the single supported pin; Process reads the tolerance
    /// through GetTolerance.
    /// </summary>
    IEnumerable<Guid> Grasshopper2.Parameters.IPinCushion.SupportedPins
    {
      get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithSurfaceAssistant(0, out var surface, out var assistant);
      access.GetItem(1, out Line line);

      access.GetTolerance(out double tolerance);
      // The tolerance is rectified before use because it feeds both the box inflation and the
      // intersection calls.
      access.RectifyNonNegative(ref tolerance, "tolerance");

      // Expand the line to the size of the surface
      var bounds = assistant.BoundingBox(surface);
      // Inflating by ten tolerances keeps hits right on the box boundary from being clipped away;
      // with tolerance 0.01, each side of the box moves out by 0.1.
      bounds.Inflate(10.0 * tolerance);
      // LineBox treats the line as infinite and returns the parameter interval inside the box, and
      // the segment between those parameters replaces the input. For the default segment from
      // z=-10 to z=-5, a box spanning z=-2.1 to 2.1 gives t from (−2.1+10)/5=1.58 to
      // (2.1+10)/5=2.42.
      if (Intersection.LineBox(line, bounds, tolerance, out var expandedInterval))
        line = new Line(line.PointAt(expandedInterval.Min), line.PointAt(expandedInterval.Max));
      else // Nothing to intersect
      {
        // A line that misses the box cannot touch the surface, so every output is set empty.
        access.SetItem(0, 0);
        access.SetTwig(1, Garden.TwigEmpty<Point3d>());
        access.SetTwig(2, Garden.ITwigEmpty());
        access.SetTwig(3, Garden.TwigEmpty<Grasshopper2.Types.Shapes.SurfaceLocus>());
        return;
      }
      // foo is the clipped line as a curve; both intersection paths and the overlap trimming use
      // it.
      var foo = new LineCurve(line);

      // Do the intersections
      var type = Grasshopper2.Parameters.Standard.SurfaceBroker.CastOrConvert(surface, out var surface_cast, out var brep, out var subd);
      if (type is Grasshopper2.Parameters.Standard.SurfaceLikeType.SubD)
      {
        // SubDs are intersected as breps; if conversion fails, an error is added and no output is
        // set.
        brep = Grasshopper2.Types.Assistants.SubDSurfaceAssistant.RiskyButCachedBrepConversion(subd);
        if (brep is null)
        {
          access.AddError("Invalid SubD", "SubD could not be converted into a Rhino compliant surface.");
          return;
        }
        type = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
      }
      else if (type is Grasshopper2.Parameters.Standard.SurfaceLikeType.None)
      {
        // Any type the broker does not recognise is converted by the assistant and then handled as
        // a brep.
        brep = assistant.ConvertToBrep(surface);
        type = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
      }

      var points = new List<Point3d>();
      var overlaps = new List<Curve>();
      switch (type)
      {
        case Grasshopper2.Parameters.Standard.SurfaceLikeType.Surf:
          // The same tolerance serves as both the intersection and the overlap tolerance.
          var nis = Intersection.CurveSurface(foo, surface_cast, tolerance, tolerance);
          for (int i = 0; i < nis.Count; i++)
          {
            var nx = nis[i];
            // An overlap contributes its two end points plus the piece of the line trimmed to
            // OverlapA; a single hit contributes PointA, the point on the line.
            if (nx.IsOverlap)
            {
              points.Add(foo.PointAt(nx.OverlapA.Min));
              points.Add(foo.PointAt(nx.OverlapA.Max));
              overlaps.Add(foo.Trim(nx.OverlapA));
            }
            else
              points.Add(nis[i].PointA);
          }
          break;

        case Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep:
          // CurveBrep returns overlap curves and isolated points separately, and either may be
          // null or empty, which is why each is checked before use.
          Intersection.CurveBrep
            (
            foo, brep, tolerance,
            out var pcurves,
            out var brep_points
            );

          // Go with the points
          if (!brep_points.IsNullOrEmpty())
            points.AddRange(brep_points);

          // Go with the curves
          if (!pcurves.IsNullOrEmpty())
          {
            overlaps.AddRange(pcurves);
            // As in the Surf case, each overlap curve also adds its start and end points to the
            // point list.
            foreach (var mickey in pcurves)
            {
              points.Add(mickey.PointAtStart);
              points.Add(mickey.PointAtEnd);
            }
          }
          break;
      }

      // Also reached if no case of the switch matched, since both lists then stay empty.
      if (points.Count == 0) // Nothing found
      {
        access.SetItem(0, 0);
        access.SetTwig(1, Garden.TwigEmpty<Point3d>());
        access.SetTwig(2, Garden.ITwigEmpty());
        access.SetTwig(3, Garden.TwigEmpty<Grasshopper2.Types.Shapes.SurfaceLocus>());
        return;
      }

      // Grab the surface locus as well
      var loci = new Grasshopper2.Types.Shapes.SurfaceLocus[points.Count];
      // The assistant finds the closest surface parameter for each point, so loci[i] matches
      // points[i].
      for (int i = 0; i < points.Count; i++)
        loci[i] = assistant.FindClosestParameter(surface, points[i]);

      // Declare victory!
      access.SetItem(0, points.Count);
      access.SetTwig(1, points.ToArray());
      access.SetTwig(2, overlaps.ToArray());
      access.SetTwig(3, loci);
    }
  }
}
