/*
 * Casts a fan of equally spaced rays in a plane from its origin against a set of obstacles. It
 * reports where each ray stops, the ray vectors, their lengths and the index of the obstacle hit.
 * Prepared obstacle data comes from the component's cache, looked up by the obstacle twig and the
 * casting mode. Without a radius input, the radius is taken from the obstacle bounds and rays that
 * hit nothing are dropped; unbounded obstacles then raise an error whose actions store a radius of
 * 10, 100 or 1000.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Eto.Forms;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical;

[IoId("00000000-3f6c-4d21-9b8a-1c7e5a2d0e44")]
[Author("EvvaLia")]
public sealed class Isovist2D : Component, IPinCushion
{
   /// <summary>
   /// In-band cache for the prepared obstacles.
   /// </summary>
   private readonly IsovistObstaclesCache _cache = new IsovistObstaclesCache(8);

   public Isovist2D()
       : base(new Nomen("Isovist 2D", "Compute an isovist by casting sample rays radially around a plane.",
                        "Intersect", "Relation", 4, (Rank)10)) { }

   public Isovist2D(IReader reader) : base(reader) { }

   protected override void AddInputs(InputAdder inputs)
   {
      inputs.AddPlane("Plane", "Pl", "Plane encoding the location and orientation of the observer.").Set(Plane.WorldXY);
      inputs.AddInteger("Count", "Cn", "Number of isovist rays.", new UiInteger(100, 10, 5000));
      inputs.AddNumber("Radius", "Rd", "Optional maximum sampling radius. If omitted, the largest meaningful radius is picked and all hit-less rays are omitted from the outputs.", Access.Item, Requirement.MayBeMissing);
      inputs.AddGeneric("Obstacles", "Ob", "Ray obstacles. May incluce curves, planes, surfaces, and meshes.", Access.Twig).Set(
         new Circle(new Point3d(30, 20, 0), 15),
         new Sphere(new Point3d(-40, 35, 0), 20),
         new Line(new Point3d(-25, -50, 0), new Point3d(55, -35, 0)),
         new Rectangle3d(Plane.WorldXY, new Interval(40, 70), new Interval(-20, 25))
      );
      inputs.AddEnum("Mode", "Md", "Ray casting accuracy. Accurate uses exact surface intersections; Fast meshes surfaces for speed.", RayCastMode.Fast);
   }

   protected override void AddOutputs(OutputAdder outputs)
   {
      outputs.AddPoint("Points", "Pt", "Point where each sample ray stops, either at an obstacle hit or at the horizon.", Access.Twig);
      outputs.AddVector("Rays", "Ry", "Ray vector from the origin to each sample point.", Access.Twig);
      outputs.AddNumber("Distances", "Ds", "Distance from the origin to each sample point.", Access.Twig);
      outputs.AddInteger("Indices", "Ix", "Index of the obstacle hit by each ray, or -1 if no obstacle was hit.", Access.Twig);
   }

   IEnumerable<Guid> IPinCushion.SupportedPins
   {
      get
      {
         yield return AbsoluteTolerancePin.Id;
      }
   }

   /// <summary>
   /// These three handlers are the quick actions attached to the Unset Radius error in Process.
   /// </summary>
   private void SetRadius10(IDocumentObject obj, Message msg) => SetRadius(10);
   private void SetRadius100(IDocumentObject obj, Message msg) => SetRadius(100);
   private void SetRadius1000(IDocumentObject obj, Message msg) => SetRadius(1000);

   private void SetRadius(double radius)
   {
      // Nothing changes unless the radius input is a number parameter with no stored data, so a
      // radius already set by the user is never overwritten.
      if (Parameters.Input(2) is not NumberParameter param) return;

      if (param.PersistentData.ItemCount != 0) return;

      // Record the change for undo.
      AddUndoRecord(
         new VerbNoun("Set", "Isovist Radius"),
         new PersistentDataAction(param, Guid.NewGuid())
      );

      // Storing, expiring and starting the solution makes the new radius take effect at once;
      // without a document no solution is started.
      param.Set(radius);
      param.Expire();
      param.Document?.Solution.Start();
   }

   protected override void Process(IDataAccess access)
   {
      access.GetItem(0, out Plane plane);
      if (!plane.IsValid)
      {
         access.AddError("Invalid Plane", "The sampling plane is invalid.");
         return;
      }

      access.GetItem(1, out int sampleCount);
      // The ray count divides the full turn and sets the angle and fraction metadata below, so it
      // must be at least one.
      access.VerifyDomain(sampleCount, (1, int.MaxValue), "ray count");

      bool passedRadiusInput = access.GetItem(2, out double endRadius);

      if (passedRadiusInput)
      {
         access.VerifyDomain(endRadius, (1e-08, 1e12), "radius");
      }

      access.GetITwig(3, out var obstacles);
      access.VerifyTwigItemCount(obstacles, 1, int.MaxValue, "obstacles");

      access.GetItem(4, out RayCastMode mode);
      access.GetTolerance(out double intersectTolerance);
      access.RectifyNonNegative(ref intersectTolerance, "tolerance");

      var preparedObstacles = _cache.Get(obstacles, mode);

      if (!passedRadiusInput)
      {
         // Infinite planes give no finite bounds to derive a radius from.
         if (preparedObstacles.ContainsUnboundedShapes)
         {
            access.AddError(
               "Unset Radius",
               "If the isovist obstacles contain infinite planes, a sampling radius must be provided.",
               new MessageAction(SetRadius10),
               new MessageAction(SetRadius100),
               new MessageAction(SetRadius1000)
            );
            return;
         }

         // The derived radius reaches the furthest point of the obstacle bounds; with the origin
         // at the world origin and that point at (30, 40, 0), the radius is 50.
         endRadius = preparedObstacles.Bounds
            .FurthestPoint(plane.Origin)
            .DistanceTo(plane.Origin);
      }

      var rays = new Vector3d[sampleCount];
      for (int i = 0; i < sampleCount; ++i)
      {
         // Ray i points at angle 2πi/n in the plane, so four rays run along the plane's +X, +Y, -X
         // and -Y axes.
         var radians = 2.0 * Math.PI * i / sampleCount;
         var point = plane.PointAt(Math.Cos(radians), Math.Sin(radians));
         rays[i] = point - plane.Origin;
      }
      preparedObstacles.Sample(rays, plane.Origin, endRadius, intersectTolerance, access.Solution.Token,
          out var points, out var distances, out var indices);

      // Inform if there's an approximate result
      if (mode == RayCastMode.Fast && preparedObstacles.ContainsApproximateShapes)
      {
         access.AddRemark("Approximate Results", "In fast mode, isovist sampling uses approximate spatial data structures which may result in small errors.");
      }

      // With a derived radius, rays with index -1 are removed from all three arrays by one shared
      // mask, which keeps them aligned; 100 rays with 30 misses leave 70 entries in each output.
      if (!passedRadiusInput)
      {
         var mask = indices.Convert(i => i < 0);
         points = points.Cull(mask);
         distances = distances.Cull(mask);
         indices = indices.Cull(mask);
      }

      // This metadata is shared by every ray: anchor at the origin, half the angular step π/n and
      // fraction 1/n, about 0.0314 and 0.01 for 100 rays, both using the full ray count even after
      // culling.
      var ns = MetaData.Empty;
      ns = ns.Add(StandardNames.Display.Anchor, plane.Origin);
      ns = ns.Add(Isovist.MetaAngle2D, Math.PI / sampleCount);
      ns = ns.Add(Isovist.MetaFraction, 1.0 / sampleCount);

      var vectors = new Pear<Vector3d>[points.Length];
      for (int i = 0; i < points.Length; ++i)
      {
         // The factor is the ray length over the radius, so a hit at 25 with radius 50 gives 0.5
         // and a ray stopping at the horizon gives 1.
         var ray = points[i] - plane.Origin;
         var factor = ray.Length / endRadius;
         var ts = ns.Add(Isovist.MetaFactor, factor);

         vectors[i] = Garden.Pear(ray, ts);
      }

      access.SetTwig(0, Garden.TwigFromList(points));
      access.SetTwig(1, Garden.TwigFromPears(vectors));
      access.SetTwig(2, Garden.TwigFromList(distances));
      access.SetTwig(3, Garden.TwigFromList(indices));
   }
}
