/*
 * Wraps a planar isovist statistic as a field component. Process reads the plane, ray count,
 * radius, obstacle twig, metric and transition by input index and validates them. It then hands
 * them, with the tolerance, to an IsovistAreaField that becomes the single output. The obstacle
 * twig is parsed into IsovistObstacles through a per-instance cache in Fast mode, so later solves
 * with the same twig object reuse the parsed obstacles. The component casts no rays itself; it
 * only prepares inputs for the field object.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// Builds a scalar field whose value at each query point is a planar
    /// isovist statistic, selected by the metric input.
    /// </summary>
    [IoId("00000000-1c8d-4f53-9a72-6b0e2d4a8f31")]
    [Author("EvvaLia")]
    public sealed class IsovistField2D
      : Component, IPinCushion
    {
      /// <summary>
      /// Per-instance cache holding up to eight parsed obstacle sets, matched by twig reference and
      /// ray-cast mode; entries whose twig has been collected are dropped.
      /// </summary>
      private readonly IsovistObstaclesCache _cache = new IsovistObstaclesCache();

      public IsovistField2D() : base(new Nomen
      (
        "Isovist Field 2D",
        "Create a scalar field whose value at each point is a planar isovist statistic.",
        "Intersect",
        "Relation",
        4,
        Rank.Normal
      ))
      { }

      public IsovistField2D(IReader reader) : base(reader) { }

      /// <summary>
      /// The order of these calls sets the input indices 0 to 5 that Process reads, so adding or
      /// reordering an input means shifting every index used there.
      /// </summary>
      protected override void AddInputs(InputAdder inputs)
      {
        inputs.AddPlane
        (
          "Plane",
          "Pl",
          "Orientation of the sampling planes. " +
          "The isovist at each queried point is cast on a plane parallel to this.",
          Access.Item
        ).Set(new[] { Rhino.Geometry.Plane.WorldXY });

        inputs.AddInteger
        (
          "Count",
          "Cn",
          "Number of sample rays per isovist. Lower values evaluate faster when the field is sampled densely.",
          new UiInteger(36, 3, 5000),
          Access.Item
        );

        inputs.AddNumber
        (
          "Radius",
          "Rd",
          "Sample radius.",
          Access.Item
        ).Set(new[] { 100.0 });

        // Twig access gives Process the whole obstacle list at once. The defaults include a
        // Sphere, which has no case of its own in IsovistObstacle and so goes through the broker
        // conversions in that class's default branch.
        inputs.AddGeneric
        (
          "Obstacles",
          "Ob",
          "Obstacles to sample against (curves, planes, surfaces and meshes are supported).",
          Access.Twig
        ).Set(new object[]
        {
          new Rhino.Geometry.Circle(new Rhino.Geometry.Point3d(30.0, 20.0, 0.0), 15.0),
          new Rhino.Geometry.Sphere(new Rhino.Geometry.Point3d(-40.0, 35.0, 0.0), 20.0),
          new Rhino.Geometry.Line(
            new Rhino.Geometry.Point3d(-25.0, -50.0, 0.0),
            new Rhino.Geometry.Point3d(55.0, -35.0, 0.0)),
          new Rhino.Geometry.Rectangle3d(
            Rhino.Geometry.Plane.WorldXY,
            new Rhino.Geometry.Interval(40.0, 70.0),
            new Rhino.Geometry.Interval(-20.0, 25.0))
        });

        inputs.AddEnum<IsovistFieldMetric>
        (
          "Metric",
          "Mt",
          "Scalar metric reported at each query point.",
          IsovistFieldMetric.HitFraction,
          Access.Item
        );

        // The default of 0 passes the Process check for any positive radius, since only values
        // below zero or not below the radius are rejected.
        inputs.AddNumber
        (
          "Transition",
          "Tr",
          "Transition distance where the falloff begins. " +
          "Ignored unless the metric is LinearRamp, Exponential or Smoothstep (or their normalised variants).",
          Access.Item
        ).Set(new[] { 0.0 });
      }

      protected override void AddOutputs(OutputAdder outputs)
      {
        outputs.AddField
        (
          "Field",
          "Fl",
          "Scalar field of the selected isovist metric at each point.",
          Access.Item
        );
      }

      /// <summary>
      /// Only the absolute tolerance pin is offered; Process reads its value through GetTolerance.
      /// </summary>
      IEnumerable<Guid> IPinCushion.SupportedPins
      {
        get
        {
          yield return AbsoluteTolerancePin.Id;
        }
      }

      /// <summary>
      /// Each failed GetItem returns without setting the output, so a missing input leaves the
      /// field unset instead of adding an error.
      /// </summary>
      protected override void Process(IDataAccess access)
      {
        if (!access.GetItem(0, out Rhino.Geometry.Plane plane))
        {
          return;
        }

        if (!plane.IsValid)
        {
          access.AddError("Invalid Plane", "The sampling plane is invalid.");
          return;
        }

        if (!access.GetItem(1, out int rayCount))
        {
          return;
        }

        // The minimum checked here is 3 rays, while the 3D component checks 1.
        access.VerifyDomain(rayCount, (3, int.MaxValue), "ray count");

        if (!access.GetItem(2, out double radius))
        {
          return;
        }

        access.VerifyDomain(radius, (1e-8, 1e12), "radius");

        if (!access.GetITwig(3, out ITwig obstacles))
        {
          return;
        }

        access.VerifyTwigItemCount(obstacles, 1, int.MaxValue, "obstacles");

        if (!access.GetItem(4, out IsovistFieldMetric metric))
        {
          return;
        }

        if (!access.GetItem(5, out double transition))
        {
          return;
        }

        // Transition is validated only for metrics that use it, so any value is accepted for the
        // others. The accepted range is 0 <= transition < radius: with radius 100, 99.9 passes and
        // 100 fails.
        if (Isovist.MetricUsesTransition(metric))
        {
          if (transition < 0.0)
          {
            access.AddError("Invalid Transition", "Transition must be non-negative.");
            return;
          }

          // Written as a negated less-than, so a NaN transition also fails, because every
          // comparison with NaN is false.
          if (!(transition < radius))
          {
            access.AddError(
              "Invalid Transition",
              $"Transition ({transition}) must be smaller than the sample radius ({radius}).");
            return;
          }
        }

        access.GetTolerance(out double tolerance);
        access.RectifyNonNegative(ref tolerance, "tolerance");

        // Fast mode makes IsovistObstacle mesh surfaces and breps for ray casting. The cache
        // returns the existing parse when the same twig object and mode were seen before.
        IsovistObstacles isovistObstacles = _cache.Get(obstacles, RayCastMode.Fast);

        // The validated inputs go to the field object in this order; evaluation at query points is
        // left to that object.
        access.SetItem(0, new IsovistAreaField(
          isovistObstacles,
          plane,
          rayCount,
          radius,
          tolerance,
          metric,
          transition));
      }
    }
}
