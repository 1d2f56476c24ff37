/*
 * Intersects two surface-like inputs and outputs the intersection curves and how many there are.
 * Both inputs go through the surface broker, and SubDs are converted to breps with the packed
 * default options. A plain surface paired with a brep is then converted to a brep, so that both
 * sides are handed to the intersection call as one kind. Two plain surfaces go to SurfaceSurface,
 * two breps to BrepBrep; the intersection points are computed but not output. When no curves
 * result, Count is zero and the Curves output is not set.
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
  [IoId("00000000-c339-491f-916b-9e4ba02bf584")]
  [Author("DevAlpha")]
  public sealed class SurfaceSurfaceIntersection : Component, Grasshopper2.Parameters.IPinCushion
  {
    public SurfaceSurfaceIntersection()
      : base
        (
        new Nomen
          (
          "Surface-Surface",
          "Find the intersection curves between two surfaces.",
          "Intersect",
          "Intersection",
          5,
          Rank.Normal,
          null
          )
        ) { }
    public SurfaceSurfaceIntersection(GrasshopperIO.IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default box has its Z axis along (1,2,3) and half-extents 1, 0.5 and 3 from the
      // origin, while the sphere has radius 2. The faces at 0.5 and 1 from the centre cut through
      // the sphere and the ends at 3 lie outside it, so the defaults always produce intersection
      // curves.
      var box = new Box(new Plane(Point3d.Origin,new Vector3d(1.0,2.0,3.0)),new Interval(-1.0,1.0),new Interval(-0.5,0.5),new Interval(-3.0,3.0));
      var sphere = new Sphere(Point3d.Origin, 2.0);
      var surface_param_a = inputs.AddSurface("Surface A", "Sa", "First surface for intersection.", Grasshopper2.Parameters.Access.Item);
      surface_param_a.Set(box);

      var surface_param_b = inputs.AddSurface("Surface B", "Sb", "Second surface for intersection.", Grasshopper2.Parameters.Access.Item);
      surface_param_b.Set(sphere);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Count", "Nx", "Number of intersections found.", Grasshopper2.Parameters.Access.Item);
      outputs.AddCurve("Curves", "Cs", "All intersection curves.", Grasshopper2.Parameters.Access.Twig);
    }

    IEnumerable<Guid> Grasshopper2.Parameters.IPinCushion.SupportedPins
    {
      get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithSurfaceAssistant(0, out var surface_a, out var assistant_a);
      access.GetItemWithSurfaceAssistant(1, out var surface_b, out var assistant_b);
      access.GetTolerance(out double tolerance);
      access.RectifyNonNegative(ref tolerance, "tolerance");

      var type_a = Grasshopper2.Parameters.Standard.SurfaceBroker.CastOrConvert(surface_a, out var srf_a, out var brep_a, out var subd_a);
      var type_b = Grasshopper2.Parameters.Standard.SurfaceBroker.CastOrConvert(surface_b, out var srf_b, out var brep_b, out var subd_b);

      // Convert any SubD surfaces into a brep
      if (type_a is Grasshopper2.Parameters.Standard.SurfaceLikeType.SubD)
      {
        type_a = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
        brep_a = subd_a.ToBrep(SubDToBrepOptions.DefaultPacked);
      }
      if (type_b is Grasshopper2.Parameters.Standard.SurfaceLikeType.SubD)
      {
        type_b = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
        brep_b = subd_b.ToBrep(SubDToBrepOptions.DefaultPacked);
      }

      // Match surfaces to breps
      if (type_a is Grasshopper2.Parameters.Standard.SurfaceLikeType.Surf && type_b is Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep)
      {
        type_a = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
        brep_a = srf_a.ToBrep();
      }
      else if (type_a is Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep && type_b is Grasshopper2.Parameters.Standard.SurfaceLikeType.Surf)
      {
        type_b = Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep;
        brep_b = srf_b.ToBrep();
      }

      Curve[] curves = null;
      Point3d[] points;
      // type_a alone picks the call; the promotion above has already given mixed surface/brep
      // pairs the type Brep on both sides.
      if (type_a is Grasshopper2.Parameters.Standard.SurfaceLikeType.Surf)
        Intersection.SurfaceSurface(srf_a, srf_b, tolerance, out curves, out points);
      else if (type_a is Grasshopper2.Parameters.Standard.SurfaceLikeType.Brep)
        Intersection.BrepBrep(brep_a, brep_b, tolerance, out curves, out points);
      // Covers a null array, an empty array, and a type_a of neither kind, where curves keeps its
      // initial null.
      if (curves.IsNullOrEmpty())
      {
        access.SetItem(0, 0);
        return;
      }

      // Count is the number of curves, so one closed intersection loop counts once.
      access.SetItem(0, curves.Length);
      access.SetTwig(1, Garden.TwigFromList(curves,null,null));
    }
  }
}
