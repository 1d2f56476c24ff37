/*
 * Casts one ray from a sample line's start point along its direction into a set of obstacles. It
 * reports where the ray stops, the vector to that point, its length and the index of the obstacle
 * hit, or -1 when nothing is hit. Process reads and checks the inputs, gets a sampled obstacle set
 * from the cache field for the obstacles and the chosen mode, works out a radius, and samples that
 * single direction. When no radius is given and the obstacles are unbounded, the error offers
 * three actions. Each action writes a fixed radius into the empty radius input and reruns the
 * solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;

namespace IntersectComponents.Physical;

[IoId("00000000-5b81-4e7a-8c2f-9d3a6f1b08c5")]
[Author("EvvaLia")]
public sealed class IsovistRay : Component, IPinCushion
{
    /// <summary>
    /// Source of the sampled obstacle set used by Process, looked up by obstacle twig and cast
    /// mode; it lives as long as the component instance.
    /// </summary>
    readonly IsovistObstaclesCache _cache = new IsovistObstaclesCache(8);

    public IsovistRay() : base(
      new Nomen("Isovist Ray",
        "Compute a single isovist sample by casting one ray into a collection of obstacles.",
        "Intersect", "Relation", 4, (Rank)10))
    { }
    public IsovistRay(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Sample", "Sm", 
        "Sampling ray. Its start is the origin and its direction the cast direction.",
        Access.Item)
        .Set(new Line(0, 0, 0, 1, 0, 0));
      
      inputs.AddNumber("Radius", "Rd",
        "Sample radius.", Access.Item, Requirement.MayBeMissing);

      inputs.AddGeneric("Obstacles", "Ob",
        "Obstacles to sample against (curves, planes, surfaces and meshes are supported).",
        Access.Twig, Requirement.MustExist)
        .Set(new object[]
        {
          new Circle(new Point3d(60, 0, 0), 15),
          new Line(new Point3d(30, -40, 0), new Point3d(80, 40, 0))
        });

      inputs.AddEnum("Mode", "Md",
        "Ray casting accuracy. Accurate uses exact surface intersections; Fast meshes surfaces for speed.",
        RayCastMode.Accurate);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Point", "Pt",
        "Point where the sample ray stops, either at an intersection or at the horizon.",
        Access.Item);
      outputs.AddVector("Ray", "Ry",
        "Ray vector from the origin to the sample point.", Access.Item);
      outputs.AddNumber("Distance", "Ds",
        "Distance from the origin to the sample point.", Access.Item);
      outputs.AddInteger("Index", "Ix",
        "Index of the obstacle hit, or -1 if no obstacle was hit.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return AbsoluteTolerancePin.Id; }
    }

    void SetRadius10(IDocumentObject obj, Message msg) => SetRadius(10);
    void SetRadius100(IDocumentObject obj, Message msg) => SetRadius(100);
    void SetRadius1000(IDocumentObject obj, Message msg) => SetRadius(1_000);
    /// <summary>
    /// Only writes the radius when input 1 has no persistent data, so a value the user already set
    /// is never overwritten. The undo record is added before the change, then the parameter is
    /// expired and the document's solution restarted so the new radius is used.
    /// </summary>
    void SetRadius(double radius)
    {
      if (Parameters.Input(1) is NumberParameter p && p.PersistentData.ItemCount == 0)
      {
        AddUndoRecord(new VerbNoun("Set", "Isovist Radius"),
          new PersistentDataAction(p, Guid.NewGuid()));
        p.Set(radius);
        p.Expire();
        p.Document?.Solution.Start();
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line ray);
      if (!ray.IsValid)
      {
        access.AddError("Invalid Ray", "The sampling ray is invalid.");
        return;
      }
      access.VerifyNonZeroVector(ray.Direction, "ray tangent");

      double radius = 0;
      // GetItem reports whether a radius was supplied; this flag decides below whether the radius
      // is range-checked or derived from the obstacle bounds.
      bool useRadius = access.GetItem(1, out radius);
      if (useRadius)
      {
        access.VerifyDomain(radius, (1e-8, 1e12), "radius");
      }

      access.GetITwig(2, out var obstacles);
      // At least one obstacle is required.
      access.VerifyTwigItemCount(obstacles, 1, int.MaxValue, "obstacles");

      access.GetItem(3, out RayCastMode mode);

      access.GetTolerance(out double tolerance);
      // A negative tolerance is rectified rather than rejected.
      access.RectifyNonNegative(ref tolerance, "tolerance");

      var casts = _cache.Get(obstacles, mode);
      if (!useRadius)
      {
        // An unbounded shape such as an infinite plane has no finite bounds, so no fallback radius
        // can be derived; the error carries actions that set 10, 100 or 1,000 through SetRadius.
        if (casts.ContainsUnboundedShapes)
        {
          access.AddError("Unset Radius",
            "If the isovist obstacles contain infinite planes, a sampling radius must be provided.",
            new MessageAction(SetRadius10), new MessageAction(SetRadius100), new MessageAction(SetRadius1000));
          return;
        }

        // Without a radius, the distance from the origin to the furthest point of the obstacle
        // bounds is used, which reaches every obstacle. Example: origin (0,0,0) and bounds from
        // (10,-5,0) to (20,5,0) give a furthest corner at √(400+25) ≈ 20.6.
        var furthestPoint = casts.Bounds.FurthestPoint(ray.From);
        radius = furthestPoint.DistanceTo(ray.From);
      }

      // Sample takes an array of directions and fills matching output arrays, so one unit tangent
      // yields one-element results read at index 0 below; the solution's cancellation token is
      // passed through.
      casts.Sample(
        new[] { ray.UnitTangent },
        ray.From,
        radius,
        tolerance,
        access.Solution.Token,
        out var point,
        out var d,
        out var index);

      // The remark is only raised when fast mode actually produced approximated shapes.
      if (mode == RayCastMode.Fast && casts.ContainsApproximateShapes)
      {
        access.AddRemark("Approximate Results",
          "In fast mode, isovist sampling uses approximate spatial data structures which may result in small errors.");
      }

      access.SetItem(0, point[0]);
      // The vector carries the origin as its display anchor so it is drawn from the sample origin
      // rather than the world origin.
      access.SetItem(1, point[0] - ray.From, MetaData.Empty.Add(StandardNames.Display.Anchor, ray.From));
      access.SetItem(2, d[0]);
      access.SetItem(3, index[0]);
    }
  }
