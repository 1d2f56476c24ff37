/*
 * Adapts SubD geometry to the surface-assistant contract. Parametric queries first resolve a
 * SurfaceLocus to a SubD parameter and then evaluate the SubD there. When resolving or evaluating
 * fails, the result is an Unset value or false. Slicing does not work on the SubD directly: it
 * converts through the shared cached Brep conversion and delegates to a Brep surface assistant,
 * which is looked up once and kept in a static field.
 */
using System.Collections.Generic;

using Rhino.FileIO;
using Rhino.Geometry;

using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;

using static Grasshopper2.Prose;
using Grasshopper2.Types.Shapes;

namespace Grasshopper2.Types.Assistants
{
  public sealed class SubDSurfaceAssistant : SurfaceAssistant<SubD>
  {
    /// <summary>
    /// This conversion cache is shared with SubDTypeAssistant, which uses it for area and volume,
    /// so repeated queries on the same SubD can reuse one conversion.
    /// </summary>
    internal static RiskySubDToBrepCache RiskyCache = new RiskySubDToBrepCache(512);
    static SurfaceAssistant<Brep> _brepAssistant;


    #region INTRASURFACE METHODS
    public override BoundingBox BoundingBox(SubD instance) => instance.GetBoundingBox(true);
    public override bool IsClosed(SubD instance) => instance.IsSolid;
    public override bool IsPlanar(SubD instance, double tolerance)
    {
      // When the plane fit fails, the deviation is NaN. Any comparison with NaN is false, so a
      // failed fit is reported as not planar.
      IsPlanar(instance, out _, out var deviation);
      return deviation <= tolerance;
    }
    public override void IsPlanar(SubD instance, out Plane plane, out double deviation)
    {
      var list = new List<Point3d>();
      // The plane is fitted to the surface point of each vertex, walking the vertex linked list
      // until Next returns null.
      for (var v = instance.Vertices.First; v is object; v = v.Next)
        list.Add(v.SurfacePoint());

      if (PlaneFitResult.Failure == Plane.FitPlaneToPoints(list, out plane))
      {
        plane = Plane.Unset;
        deviation = double.NaN;
      }
      else
        deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance, plane);
    }
    public override Brep ConvertToBrep(SubD instance) => instance.ToBrep(SubDToBrepOptions.DefaultPacked);

    static SurfaceAssistant<Brep> BrepAssistant
    {
      get
      {
        if (_brepAssistant is null)
        {
          var assistant = TypeAssistantServer.FindSurfaceAssistantByType(typeof(Brep));
          // If the registry has no SurfaceAssistant<Brep>, a new BrepSurfaceAssistant is used
          // instead. The result is cached for every later call.
          _brepAssistant = (assistant as SurfaceAssistant<Brep>) ?? new BrepSurfaceAssistant();
        }
        return _brepAssistant;
      }
    }
    #endregion


    #region IRREDUCIBLE SURFACE METHODS

    #region PARAMETRIC METHODS
    public override SurfaceLocus FindClosestParameter(SubD instance, Point3d point)
    {
      // A closest-point failure and an invalid locus both end in SurfaceLocus.Unset.
      if (instance.ClosestPoint(point, out _, out var parameter))
      {
        var locus = SurfaceLocus.FromSubDParameter(parameter);
        if (locus.IsValid)
          return locus;
      }
      return SurfaceLocus.Unset;
    }
    public override Point3d EvaluatePosition(SubD instance, SurfaceLocus locus)
    {
      if (locus.ResolveToParameter(instance, out var p) && instance.Evaluate(p, out var position))
        return position;
      return Point3d.Unset;
    }
    public override Vector3d EvaluateNormal(SubD instance, SurfaceLocus locus)
    {
      if (locus.ResolveToParameter(instance, out var p) && instance.Evaluate(p, out _, out var normal))
        return normal;
      return Vector3d.Unset;
    }
    public override Plane EvaluateTangent(SubD instance, SurfaceLocus locus)
    {
      if (locus.ResolveToParameter(instance, out var p) && instance.Evaluate(p, out var position, out var d1u, out _, out var d1v))
      {
        var plane = new Plane(position, d1u, Vector3d.CrossProduct(d1v, d1u));
        // The frame is built from the first u derivative and a cross product of the derivatives.
        // If that combination does not give a valid plane, the result is Plane.Unset.
        if (plane.IsValid) return plane;
      }
      return Plane.Unset;
    }
    public override bool EvaluateUV(SubD instance, SurfaceLocus locus, out Vector3d u, out Vector3d v)
    {
      if (locus.ResolveToParameter(instance, out var p) && instance.Evaluate(p, out _, out var d1u, out var d1v, out _))
      {
        u = d1u;
        v = d1v;
        return true;
      }

      u = Vector3d.Unset;
      v = Vector3d.Unset;
      return false;
    }
    public override bool EvaluateCurvature(SubD instance, SurfaceLocus locus, out SurfaceCurvature curvature)
    {
      if (locus.ResolveToParameter(instance, out var p) &&
        instance.EvaluateCurvature(p, SubD.ExtraordinaryVertexCurvature.SubDBilinear, out curvature))
        return true;

      curvature = null;
      return false;
    }
    #endregion


    #region EXTERIOR METHODS
    /// <summary>
    /// A SubD is not split into parts here: the result is a one-element array holding the same
    /// instance.
    /// </summary>
    public override object[] Explode(SubD instance) => new object[] { instance };
    public override object[] Slice(SubD instance, Plane plane, double tolerance)
    {
      var brep = RiskyCache.ToBrep(instance);
      return BrepAssistant.Slice(brep, plane, tolerance);
    }
    public override object FlipDirection(SubD instance)
    {
      // Solid SubDs are not flipped; null signals that no flipped result exists.
      if (instance.IsSolid) return null;

      // The flip runs on a duplicate, so the caller's SubD is left unchanged.
      instance = instance.Duplicate() as SubD;
      if (!instance.Flip()) return null;
      return instance;
    }
    #endregion

    #endregion


    /// <summary>
    /// This gives code outside this class access to the same shared cache.
    /// </summary>
    public static Brep RiskyButCachedBrepConversion(SubD subd) => RiskyCache.ToBrep(subd);
  }
}
