/*
 * Holds the parsed obstacles of one input twig and casts fans of rays against them. The
 * constructor turns each non-null item into an IsovistObstacle, turning construction failures into
 * warnings and skipping those items. It also builds the union of the bounded obstacles' boxes and
 * flags for planes and meshed approximations. Sample casts each ray as a segment of length horizon
 * times its direction and shares one nearestParameter across obstacles, so the closest hit wins.
 * The twig is held weakly so the cache can match live entries by reference and drop dead ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Physical
{
    [IoId("00000000-9c1d-4b21-a8e7-5f3b6a0e9d24")]
    internal sealed class IsovistObstacles : IStorable
    {
      private readonly IsovistObstacle[] _obstacles;
      /// <summary>
      /// Held weakly so this object does not keep the input twig alive; after the reader
      /// constructor it has no target, and Twig returns null.
      /// </summary>
      private WeakReference<ITwig> _twig;

      public IsovistObstacles(ITwig twig, RayCastMode mode)
      {
        _twig = new WeakReference<ITwig>(twig);
        Mode = mode;
        Bounds = BoundingBox.Unset;
        ContainsApproximateShapes = false;
        ContainsUnboundedShapes = false;

        var obstacles = new List<IsovistObstacle>(twig.ItemCount);
        var messages = new List<Message>();

        // i is the item index in the twig and becomes TwigIndex, so skipped null or invalid items
        // leave gaps in the reported indices instead of renumbering the rest.
        for (int i = 0; i < twig.LeafCount; i++)
        {
          if (twig.NullAt(i))
          {
            continue;
          }

          IsovistObstacle obstacle;

          try
          {
            obstacle = new IsovistObstacle(
              i,
              twig.ItemAt(i),
              mode == RayCastMode.Fast);
          }
          catch (Exception ex)
          {
            // A failing item becomes a warning and is left out; the rest of the twig is still
            // parsed.
            messages.Add(Message.Warning(
              $"Invalid Obstacle",
              ex.Message));

            continue;
          }

          obstacles.Add(obstacle);

          // Planes are kept but left out of Bounds, which covers bounded obstacles only.
          if (!obstacle.IsBounded)
          {
            ContainsUnboundedShapes = true;

            continue;
          }

          if (obstacle.Meshed)
          {
            ContainsApproximateShapes = true;
          }

          Bounds = BoundingBox.Union(Bounds, obstacle.Bounds);
        }

        Messages = messages;
        _obstacles = obstacles.ToArray();
      }

      public IsovistObstacles(IReader reader)
      {
        _twig = new WeakReference<ITwig>(null);
        Mode = (RayCastMode) reader.Integer32("Mode");
        Bounds = reader.BoundingBox("Bounds");
        ContainsApproximateShapes = reader.Boolean("Approximate");
        ContainsUnboundedShapes = reader.Boolean("Unbounded");
        _obstacles = reader.StorableArray<IsovistObstacle>("Obstacles");
        // Messages are not stored, so an instance read back from storage reports none.
        Messages = Array.Empty<Message>();
      }

      void IStorable.Store(IWriter writer)
      {
        writer.Integer32("Mode", (int) Mode);
        writer.BoundingBox("Bounds", Bounds);
        writer.Boolean("Approximate", ContainsApproximateShapes);
        writer.Boolean("Unbounded", ContainsUnboundedShapes);
        writer.StorableArray("Obstacles", _obstacles);
      }

      public ITwig Twig
      {
        get
        {
          _twig.TryGetTarget(out ITwig retrTwig);

          return retrTwig;
        }
      }

      public int Count => _obstacles.Length;

      public IsovistObstacle this[int index] => _obstacles[index];

      public RayCastMode Mode { get; }

      public IEnumerable<Message> Messages { get; }

      public bool ContainsApproximateShapes { get; }

      public bool ContainsUnboundedShapes { get; }

      public BoundingBox Bounds { get; }

      /// <summary>
      /// Casts every ray in <paramref name="rays"/> from the observer against the obstacles,
      /// up to the horizon distance, and returns the number of rays that hit something.
      /// </summary>
      public int Sample(
        Vector3d[] rays,
        Point3d observer,
        double horizon,
        double tolerance,
        CancellationToken token,
        out Point3d[] points,
        out double[] distances,
        out int[] indices)
      {
        // Each output array gets one entry per ray, including misses. A miss gets the segment end
        // point, the full distance and index -1.
        int count = rays.Length;
        points = new Point3d[count];
        distances = new double[count];
        indices = new int[count];

        // Quick reject: if there are no unbounded obstacles and the combined bounds
        // lie beyond the horizon, none of the rays can hit anything.
        if (!ContainsUnboundedShapes)
        {
          // Planes are not part of Bounds, so their presence skips this shortcut and forces the
          // full loop.
          if (Bounds.ClosestPoint(observer).DistanceTo(observer) > horizon)
          {
            for (int i = 0; i < points.Length; i++)
            {
              points[i] = observer + (horizon * rays[i]);
            }

            distances.SetAll(horizon);
            indices.SetAll(-1);

            return 0;
          }
        }

        // Pre-reject each obstacle whose box cannot possibly be within the horizon — it
        // can then never be hit, so it is skipped for every ray below.
        bool[] unreachable = new bool[_obstacles.Length];

        for (int i = 0; i < _obstacles.Length; i++)
        {
          if (!_obstacles[i].IsBounded)
          {
            continue;
          }

          // Planes are never marked, since they have no box to measure.
          if (_obstacles[i].Bounds.ClosestPoint(observer).DistanceTo(observer) > horizon)
          {
            unreachable[i] = true;
          }
        }

        int hits = 0;

        for (int i = 0; i < rays.Length; i++)
        {
          token.ThrowIfCancellationRequested();

          Vector3d direction = rays[i];
          // The segment ends at horizon times the direction, so its length equals the horizon only
          // for unit directions.
          Line ray = new Line(observer, observer + (horizon * direction));

          // Starting at 1 confines hits to the segment; each Hit call may only lower this value.
          double nearestParameter = 1.0;
          int nearestIndex = -1;

          for (int j = 0; j < _obstacles.Length; j++)
          {
            if (unreachable[j])
            {
              continue;
            }

            if (_obstacles[j].Hit(ray, tolerance, ref nearestParameter))
            {
              // Hit returns true only for a strictly nearer hit, so the last obstacle to return
              // true holds the nearest one.
              nearestIndex = _obstacles[j].TwigIndex;
            }
          }

          points[i] = ray.PointAt(nearestParameter);
          // Example: with horizon 100 and a unit direction, a hit at parameter 0.25 gives a point
          // 25 units out and distance 25; a miss keeps parameter 1 and distance 100.
          distances[i] = ray.Length * nearestParameter;
          indices[i] = nearestIndex;

          if (nearestIndex >= 0)
          {
            hits++;
          }
        }

        return hits;
      }
    }
}
