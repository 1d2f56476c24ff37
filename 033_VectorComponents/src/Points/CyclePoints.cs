/*
 * Rotates a point list so that the point chosen by a metric comes first, keeping the cyclic order.
 * Process passes lists with fewer than two leaves, or with no non-null points, through unchanged.
 * Otherwise it asks FindIndex for the start position and cycles the twig to it. FindIndex sends
 * each rule to FindMin or FindMax with a per-point metric, or to the angle-based searches. Each
 * search skips null leaves and returns a leaf index, which defaults to 0 when nothing else is
 * found.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Points
{
  [IoId("00000000-c296-4fb7-9ba8-f2584df218b8")]
  [Author("AlexK")]
  public sealed class CyclePoints : Component
  {
    public CyclePoints() : base(new Nomen("Cycle Points", "Cycle the order of a point list until the point with the most extreme value comes first.", "Vector", "Point", 4, Rank.Normal)) {}
    #region I/O
    public CyclePoints(IReader reader) : base(reader) {}

    protected override void AddInputs(InputAdder inputs)
    {
      _ = inputs.AddPoint("Points", "Pt", "Pointlist to cycle.", Grasshopper2.Parameters.Access.Twig).Set(new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.1, 0.1),
        new Point3d(1.1, 1.0, 0.2), new Point3d(0.5, 1.2, 0.1), new Point3d(0.1, 1.0, 1.0));
      _ = inputs.AddEnum("Cycling Metric", "Cm", "Metric which determines what point is moved to the start of the list.", CycleRule.MinX);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      _ = outputs.AddPoint("Points", "Pt", "Cycled point list.", Grasshopper2.Parameters.Access.Twig);
    }
    #endregion

    #region Processing

    protected override void Process(IDataAccess access)
    {
      _ = access.GetTwig(0, out Twig<Point3d> points);
      _ = access.GetItem(1, out CycleRule rule);

      // With zero or one leaf there is nothing to rotate.
      if (points.LeafCount < 2)
      {
        access.SetTwig(0, points);
        return;
      }

      // With no non-null point, every metric search would return its default of 0, so the list is
      // returned as is.
      if (points.NullCount == points.LeafCount)
      {
        access.SetTwig(0, points);
        return;
      }

      int index = FindIndex(points, rule);
      access.SetTwig(0, points.Cycle(index));
    }
    #endregion
    #region Search algorithms

    /// <summary>
    /// Find the index of the point within a point list which should be used as the start of the list.
    /// </summary>
    /// <param name="twig">Point list to inspect.</param>
    /// <param name="rule">Metric to apply.</param>
    public static int FindIndex(Twig<Point3d> twig, CycleRule rule)
    {
      // None keeps the current order, because cycling by 0 leaves the list unchanged.
      switch (rule)
      {
        case CycleRule.None:
          return 0;
        case CycleRule.MinX:
          return FindMin(twig, p => p.X);
        case CycleRule.MinY:
          return FindMin(twig, p => p.Y);
        case CycleRule.MinZ:
          return FindMin(twig, p => p.Z);
        case CycleRule.MaxX:
          return FindMax(twig, p => p.X);
        case CycleRule.MaxY:
          return FindMax(twig, p => p.Y);
        case CycleRule.MaxZ:
          return FindMax(twig, p => p.Z);

        case CycleRule.Nearest:
        {
          var c = Average(twig);
          // Squared distance ranks points in the same order as distance and avoids a square root.
          return FindMin(twig, p => p.DistanceToSquared(c));
        }
        case CycleRule.Furthest:
        {
          var c = Average(twig);
          return FindMax(twig, p => p.DistanceToSquared(c));
        }

        case CycleRule.Flattest:
          return FindFlattest(twig);
        case CycleRule.Sharpest:
          return FindSharpest(twig);

        default:
          // An enum value outside the handled rules throws rather than guessing a start index.
          throw new ArgumentException($"Unrecognised cycle rule: {rule}");
      }
    }

    internal static Point3d Average(Twig<Point3d> twig)
    {
      var c = Point3d.Origin;
      // Each non-null point is scaled by 1/ItemCount as it is summed. With two items (0,0,0) and
      // (2,0,0) the factor is 0.5 and the result is (1,0,0).
      double count = 1.0 / twig.ItemCount;
      foreach (var p in twig.NonNullItems)
        c += count * p;

      return c;
    }

    private static int FindMin(Twig<Point3d> twig, Func<Point3d, double> metric)
    {
      var s = new MinimumSearch<int>();
      // Seeding with +∞ at index 0 makes 0 the result when no leaf is considered, and any finite
      // metric replaces the seed.
      _ = s.Consider(double.PositiveInfinity, 0);
      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (twig.NullAt(i))
          continue;

        _ = s.Consider(metric(twig.ItemAt(i)), i);
      }
      return s.Instance;
    }

    private static int FindMax(Twig<Point3d> twig, Func<Point3d, double> metric)
    {
      var s = new MaximumSearch<int>();
      // Mirrors FindMin: the −∞ seed makes index 0 the default, and any finite metric replaces it.
      _ = s.Consider(double.NegativeInfinity, 0);
      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (twig.NullAt(i))
          continue;

        _ = s.Consider(metric(twig.ItemAt(i)), i);
      }
      return s.Instance;
    }

    private static int FindFlattest(Twig<Point3d> twig)
    {
      // Fewer than three items cannot give a distinct neighbour on each side, so the first
      // position is returned.
      if (twig.ItemCount < 3)
        return 0;

      int count = twig.LeafCount;
      var s = new MaximumSearch<int>();
      _ = s.Consider(double.NegativeInfinity, 0);

      for (int i = 0; i < count; i++)
      {
        if (twig.NullAt(i))
          continue;

        var a = twig.ItemAt(i);
        // The neighbours are the first items obtained backwards from i-1 and forwards from i+1, as
        // the twig's traversal methods return them.
        var b = twig.ItemsBackwards(i - 1).First();
        var c = twig.ItemsForwards(i + 1).First();
        // This is the angle at a between its neighbours. It is π when they are collinear on
        // opposite sides and π/2 at a right-angle corner, so the flattest point has the largest
        // angle.
        double angle = Vector3d.VectorAngle(b - a, c - a);
        _ = s.Consider(angle, i);
      }

      return s.Instance;
    }

    private static int FindSharpest(Twig<Point3d> twig)
    {
      if (twig.ItemCount < 3)
        return 0;

      int count = twig.LeafCount;
      // The sharpest point has the smallest neighbour angle, so this search uses a minimum where
      // FindFlattest uses a maximum; the loop body is otherwise the same.
      var s = new MinimumSearch<int>();
      _ = s.Consider(double.PositiveInfinity, 0);

      for (int i = 0; i < count; i++)
      {
        if (twig.NullAt(i))
          continue;

        var a = twig.ItemAt(i);
        var b = twig.ItemsBackwards(i - 1).First();
        var c = twig.ItemsForwards(i + 1).First();
        double angle = Vector3d.VectorAngle(b - a, c - a);
        _ = s.Consider(angle, i);
      }

      return s.Instance;
    }
    #endregion
  }
}
