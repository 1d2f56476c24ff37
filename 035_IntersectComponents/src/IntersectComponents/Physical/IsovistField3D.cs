/*
 * Wraps a spherical or hemispherical isovist statistic as a field component. Process reads the
 * plane, ray count, radius, obstacle twig, domain, metric and transition by input index. It
 * rejects an invalid plane and an out-of-range transition, then passes the values with the
 * tolerance to an IsovistVolumeField set as the single output. Obstacles are parsed once per twig
 * object and mode through a per-instance cache in Fast mode, so surfaces and breps are meshed and
 * later solves with the same twig reuse that work. The component casts no rays itself.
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
    /// Builds a scalar field whose value at each query point is a spherical/hemispherical
    /// isovist statistic, selected by the metric input. Use this for 3D occlusion /
    /// exposure analyses where the isovists are 3D spheres or hemispheres.
    /// </summary>
    [IoId("00000000-4f91-4c0a-8e6d-2b7a1f93c4e5")]
    [Author("EvvaLia")]
    public sealed class IsovistField3D
      : Component, IPinCushion
    {
      /// <summary>
      /// Per-instance cache of up to eight parsed obstacle sets, keyed by twig reference and mode;
      /// entries whose twig is gone are removed on lookup.
      /// </summary>
      private readonly IsovistObstaclesCache _cache = new IsovistObstaclesCache();

      public IsovistField3D() : base(new Nomen
      (
        "Isovist Field 3D",
        "Create a scalar field whose value at each point is a spherical isovist statistic.",
        "Intersect",
        "Relation",
        4,
        Rank.Normal
      ))
      { }

      public IsovistField3D(IReader reader) : base(reader) { }

      /// <summary>
      /// These calls set the input indices 0 to 6 read in Process. Domain sits at 4, which moves
      /// Metric and Transition to 5 and 6 compared with the 2D component.
      /// </summary>
      protected override void AddInputs(InputAdder inputs)
      {
        inputs.AddPlane
        (
          "Plane",
          "Pl",
          "Sampling orientation. " +
          "For a hemisphere the plane normal is the up axis and the plane is the horizon.",
          Access.Item
        ).Set(new[] { Rhino.Geometry.Plane.WorldXY });

        inputs.AddInteger
        (
          "Count",
          "Cn",
          "Number of sample rays per isovist. Lower values evaluate faster when the field is sampled densely.",
          new UiInteger(100, 10, 10000),
          Access.Item
        );

        inputs.AddNumber
        (
          "Radius",
          "Rd",
          "Sample radius.",
          Access.Item
        ).Set(new[] { 100.0 });

        // The defaults are two spheres and a Box. IsovistObstacle converts the spheres through its
        // broker fallbacks and turns the box into an exact six-quad mesh.
        inputs.AddGeneric
        (
          "Obstacles",
          "Ob",
          "Obstacles to sample against (curves, planes, surfaces and meshes are supported).",
          Access.Twig
        ).Set(new object[]
        {
          new Rhino.Geometry.Sphere(new Rhino.Geometry.Point3d(45.0, 10.0, 25.0), 18.0),
          new Rhino.Geometry.Sphere(new Rhino.Geometry.Point3d(-25.0, -35.0, 45.0), 22.0),
          new Rhino.Geometry.Box(new Rhino.Geometry.BoundingBox(
            new Rhino.Geometry.Point3d(15.0, 25.0, 30.0),
            new Rhino.Geometry.Point3d(45.0, 55.0, 60.0)))
        });

        inputs.AddEnum<IsovistDomain>
        (
          "Domain",
          "Dm",
          "Whether to sample the upper hemisphere or the full sphere of directions.",
          IsovistDomain.Hemisphere,
          Access.Item
        );

        inputs.AddEnum<IsovistFieldMetric>
        (
          "Metric",
          "Mt",
          "Scalar metric reported at each query point.",
          IsovistFieldMetric.HitFraction,
          Access.Item
        );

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

      IEnumerable<Guid> IPinCushion.SupportedPins
      {
        get
        {
          yield return AbsoluteTolerancePin.Id;
        }
      }

      /// <summary>
      /// Each failed GetItem returns without setting the output, so a missing input leaves the
      /// field unset.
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

        // Any ray count from 1 upward passes this check, unlike the 2D minimum of 3.
        access.VerifyDomain(rayCount, (1, int.MaxValue), "ray count");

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

        // Domain is read at index 4, before the metric, to match the order in AddInputs.
        if (!access.GetItem(4, out IsovistDomain domain))
        {
          return;
        }

        if (!access.GetItem(5, out IsovistFieldMetric metric))
        {
          return;
        }

        if (!access.GetItem(6, out double transition))
        {
          return;
        }

        // Transition is checked only for metrics that use it and must satisfy 0 <= transition <
        // radius. For example, with radius 100, a transition of 50 passes and 100 fails.
        if (Isovist.MetricUsesTransition(metric))
        {
          if (transition < 0.0)
          {
            access.AddError("Invalid Transition", "Transition must be non-negative.");
            return;
          }

          // The negated comparison also rejects NaN, since any comparison with NaN is false.
          if (!(transition < radius))
          {
            access.AddError(
              "Invalid Transition",
              $"Transition ({transition}) must be smaller than the sample radius ({radius}).");
            return;
          }
        }

        // The tolerance comes from the absolute tolerance pin and is passed by reference to
        // RectifyNonNegative before the field receives it.
        access.GetTolerance(out double tolerance);
        access.RectifyNonNegative(ref tolerance, "tolerance");

        // Fast mode meshes surfaces and breps; the same twig object and mode return the cached
        // parse.
        IsovistObstacles isovistObstacles = _cache.Get(obstacles, RayCastMode.Fast);

        // Unlike the 2D field, the volume field also receives the domain, placed between tolerance
        // and metric in the argument list.
        access.SetItem(0, new IsovistVolumeField(
          isovistObstacles,
          plane,
          rayCount,
          radius,
          tolerance,
          domain,
          metric,
          transition));
      }
    }
}
