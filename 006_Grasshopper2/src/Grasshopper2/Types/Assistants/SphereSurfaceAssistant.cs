/*
 * Evaluates a Rhino Sphere as a surface for SurfaceAssistant: points, normals, tangent frames, UV
 * directions, curvature, slicing and Brep conversion. Each evaluation first resolves a
 * SurfaceLocus into the sphere's two angle parameters. The directions are then built by rotating
 * axes of the sphere's equatorial plane through those angles.
 */
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Assistants
{
  public sealed class SphereSurfaceAssistant : SurfaceAssistant<Sphere>
  {
    public override BoundingBox BoundingBox(Sphere instance)
    {
      return instance.BoundingBox;
    }

    public override Brep ConvertToBrep(Sphere instance)
    {
      return instance.ToBrep();
    }

    public override SurfaceLocus FindClosestParameter(Sphere instance, Point3d point)
    {
      instance.ClosestParameter(point, out double u, out double v);
      return SurfaceLocus.FromIntrinsic(new Point2d(u, v));
    }

    public override Vector3d EvaluateNormal(Sphere instance, SurfaceLocus parameter)
    {
      parameter.ResolveToParameter(instance, out double t0, out double t1);
      return instance.NormalAt(t0, t1);
    }

    public override Point3d EvaluatePosition(Sphere instance, SurfaceLocus parameter)
    {
      parameter.ResolveToParameter(instance, out double t0, out double t1);
      return instance.PointAt(t0, t1);
    }

    /// <summary>
    /// The latitude circle at the second parameter gives the tangent at the first. The returned
    /// plane uses that tangent as X and, as Y, the frame's Z axis, which is perpendicular to both
    /// tangent and normal, so the plane lies tangent to the sphere.
    /// </summary>
    public override Plane EvaluateTangent(Sphere instance, SurfaceLocus parameter)
    {
      parameter.ResolveToParameter(instance, out double t0, out double t1);

      var iso = instance.LatitudeRadians(t1);
      var tan = iso.TangentAt(t0);

      var pl = Plane.CreateFromFrame(instance.PointAt(t0, t1), tan, instance.NormalAt(t0, t1));
      return new Plane(pl.Origin, pl.XAxis, pl.ZAxis);
    }

    /// <summary>
    /// At parameters (0, 0), u is the plane's Y axis and v its Z axis. Otherwise u is turned about
    /// Z by the first angle, and v is tilted about Y by the negated second angle and then turned
    /// about Z.
    /// </summary>
    public override bool EvaluateUV(Sphere instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
    {
      parameter.ResolveToParameter(instance, out double par_u, out double par_v);
      
      // Find the local Y and Z axes directly from the Plane
      u = instance.EquatorialPlane.YAxis;
      v = instance.EquatorialPlane.ZAxis;

      // but then rotate them according to the point being evaluated
      u.Rotate(par_u, instance.EquatorialPlane.ZAxis);
      v.Rotate(-par_v, instance.EquatorialPlane.YAxis);
      v.Rotate(par_u, instance.EquatorialPlane.ZAxis);

      return true;
    }

    public override object[] Explode(Sphere instance)
    {
      return new object[] { instance };
    }

    public override object[] Slice(Sphere instance, Plane plane, double tolerance)
    {
      if (Intersection.PlaneSphere(plane, instance, out var circle) == PlaneSphereIntersection.Circle)
        return new object[] { circle };
      return new object[0];
    }

    public override object FlipDirection(Sphere instance)
    {
      return null;
    }

    public override bool IsClosed(Sphere instance)
    {
      return true;
    }

    /// <summary>
    /// A sphere counts as planar only when its radius is within tolerance, and the radius is
    /// reported as its deviation from the equatorial plane.
    /// </summary>
    public override bool IsPlanar(Sphere instance, double tolerance)
    {
      return instance.Radius <= tolerance;
    }

    public override void IsPlanar(Sphere instance, out Plane plane, out double deviation)
    {
      plane = instance.EquatorialPlane;
      deviation = instance.Radius;
    }

    /// <summary>
    /// Both principal curvatures are -1/r, so radius 2 gives -0.5. The frame axes are the same pair
    /// of directions EvaluateUV produces, since tilting about the turned x axis is equivalent to
    /// its order of rotations.
    /// </summary>
    public override bool EvaluateCurvature(Sphere instance, SurfaceLocus parameter, out SurfaceCurvature curvature)
    {
      var k = -1.0 / instance.Radius;
      parameter.ResolveToParameter(instance, out double u, out double v);
      var point = instance.PointAt(u, v);
      var x = instance.EquatorialPlane.YAxis;
      x.Rotate(u, instance.EquatorialPlane.ZAxis);
      var n = instance.EquatorialPlane.ZAxis;
      n.Rotate(-v, x);
      curvature = SurfaceCurvature.Create(k, k, new Point2d(u, v), new Plane(point, x, n));
      return true;
    }
  }
}
