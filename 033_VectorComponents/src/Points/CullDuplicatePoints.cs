/*
 * Merges or removes points that lie within a tolerance of one another, using a spatial tree as the
 * nearest-neighbour index. The tree, the counts list and the optional metas list are kept parallel
 * by position, and every insert or removal has to touch all of them together. LeaveOne keeps the
 * first point of a cluster and counts the rest into it. CullAll marks a cluster with -1 so that
 * none of it is output. Average replaces a matched pair by its weighted mean and searches again.
 * The final pass outputs only entries with a positive count, together with their source index and
 * occurrence count.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Points
{
  [IoId("00000000-28a5-4b88-8621-446b45b53caf")]
  [Author("ChrisM")]
  public sealed class CullDuplicatePoints : Component, IPinCushion
  {
    public CullDuplicatePoints() : base(new Nomen("Cull Duplicate Points", "Cull points that are coincident within a tolerance.", "Vector", "Point", 10, Rank.Normal)) {}
    #region I/O


    public CullDuplicatePoints(IReader reader) : base(reader) {}

    protected override void AddInputs(InputAdder inputs)
    {
      // Fixed seed 2 gives the same default data every time: 10 random points in the square from
      // -5 to 5, plus 10 repeats picked from them.
      var seed = new System.Random(2);
      const int Count = 10;
      const int Overlap = 10;
      var srcList = new List<Point3d>();
      var data = new List<Point3d>();
      for (int i = 0; i < Count; i++)
      {
        double x = -5 + (seed.NextDouble() * 10);
        double y = -5 + (seed.NextDouble() * 10);
        var p = new Point3d(x, y, 0);
        srcList.Add(p);
      }

      data.AddRange(srcList);

      for (int i = 0; i < Overlap; i++)
      {
        int index = seed.Next(srcList.Count);
        data.Add(srcList[index]);
      }

      // A Fisher-Yates shuffle spreads the repeats among the originals so the default input is not
      // ordered by duplication.
      for (int i = data.Count - 1; i > 0; i--)
      {
        int j = seed.Next(i + 1);
        var temp = data[i];
        data[i] = data[j];
        data[j] = temp;
      }

      _ = inputs.AddPoint("Points", "Pt", "Point to evaluate.", Grasshopper2.Parameters.Access.Twig).Set(data.ToArray());
      _ = inputs.AddNumber("Tolerance", "Tl", "Optional proximity tolerance distance. If omitted, the Absolute Tolerance Pin is used as a fallback.", new UiNumber(3, 0, 0, 1), Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
      _ = inputs.AddEnum("Method", "Md", "Culling method to apply.", CullingMethod.LeaveOne);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      _ = outputs.AddPoint("Points", "Pt", "Culled points.", Grasshopper2.Parameters.Access.Twig);
      _ = outputs.AddInteger("Indices", "Ix", "Index map of culled points.", Grasshopper2.Parameters.Access.Twig);
      _ = outputs.AddInteger("Occurrences", "Oc", "Number of input points represented by this output point.", Grasshopper2.Parameters.Access.Twig);
    }
    #endregion

    #region Processing

    protected override void Process(IDataAccess access)
    {
      _ = access.GetITwig(0, out var inputTwig);
      // A missing tolerance falls back to the tolerance that the data access reports.
      if (!access.GetItem(1, out double proximity))
      {
        _ = access.GetTolerance(out proximity);
      }
      _ = access.GetItem(2, out CullingMethod method);

      // An empty input sets no outputs.
      if (inputTwig.LeafCount == 0)
      {
        return;
      }

      // A single point is passed through as is, with index 0 (the zero-filled int[1]) and one
      // occurrence.
      if (inputTwig.LeafCount == 1)
      {
        access.SetTwig(0, inputTwig);
        access.SetTwig(1, new int[1]);
        access.SetTwig(2, new int[] {1});
        return;
      }

      // Track point, count, index and meta-data
      var tree = new SpatialTree<Point>(Point.Map);
      var counts = new List<int>();
      // Metadata lists are only tracked when averaging; a null entry means the tree point still
      // stands for one original point, whose own metadata lives in Point.M.
      var metas = method == CullingMethod.Average ? new List<List<MetaData>>() : null;

      // The first point is stored without a search because the tree is empty and there is nothing
      // to match.
      tree.Add(new Point((Point3d) inputTwig.ItemAt(0), inputTwig.MetaAt(0), 0));
      counts.Add(1);
      metas?.Add(null);

      for (int i = 1; i < inputTwig.LeafCount; i++)
      {
        var point = new Point((Point3d) inputTwig.ItemAt(i), inputTwig.MetaAt(i), i);

        int count = 1;
        List<MetaData> payload = null;
        bool searching = true;
        while (searching)
        {
          // A negative index means no stored point lies within the proximity distance, so the
          // current point starts a new cluster with its accumulated count and metadata.
          int index = tree.NearestItem(point, -1, proximity);
          if (index < 0)
          {
            tree.Add(point);
            counts.Add(count);
            metas?.Add(payload);
            break;
          }

          var instance = tree[index];
          switch (method)
          {
            case CullingMethod.LeaveOne:
              // The stored point keeps its position and source index; only its count grows.
              counts[index] += count;
              searching = false;
              break;
            case CullingMethod.CullAll:
              // The stored point stays in the tree, so later duplicates still match it and leave
              // it at -1. The whole cluster, including the first point, is then dropped in the
              // output pass.
              counts[index] = -1;
              searching = false;
              break;

            case CullingMethod.Average:
            {
              int oldCount = counts[index];
              // This is a count-weighted mean. A stored point at (0,0,0) with count 2 merged with
              // a point at (3,0,0) with count 1 gives x = (0·2 + 3·1) / 3 = 1, with a new count of
              // 3.
              double x = (instance.P.X * oldCount) + (point.P.X * count);
              double y = (instance.P.Y * oldCount) + (point.P.Y * count);
              double z = (instance.P.Z * oldCount) + (point.P.Z * count);
              int newCount = oldCount + count;
              double newCountInv = 1.0 / newCount;

              // The ?? adds the point's own metadata only on the first merge. After that, point is
              // a synthetic mean with null metadata whose contributors are already in payload.
              payload = payload ?? new List<MetaData> {point.M};
              var other = metas[index];
              if (other != null)
              {
                payload.AddRange(other);
              }
              else
              {
                payload.Add(instance.M);
              }

              // The stored entry is removed from all three lists at once to keep their positions
              // aligned. The merged mean is then searched again, because it may now lie within
              // tolerance of another stored point, and clusters can chain.
              tree.RemoveAt(index);
              counts.RemoveAt(index);
              metas.RemoveAt(index);

              // Source index -1 marks a synthetic averaged point; this value appears in the
              // Indices output for averaged clusters.
              point = new Point(new Point3d(x * newCountInv, y * newCountInv, z * newCountInv), null, -1);
              count = newCount;
              break;
            }

            // Any other method value ends the search without storing the point.
            default:
              searching = false;
              break;
          }
        }
      }

      var pearls = new List<Pear<Point3d>>(tree.Count);
      var indices = new List<int>(tree.Count);
      var occurrences = new List<int>(tree.Count);

      for (int i = 0; i < tree.Count; i++)
      {
        int count = counts[i];
        if (count > 0)
        {
          var point = tree[i];
          // Averaged clusters get the metadata common to all their contributors; other entries
          // keep their own.
          var meta = metas?[i] != null ? MetaData.FindCommonData(metas[i]) : point.M;
          pearls.Add(Pear<Point3d>.Create(point.P, meta));
          indices.Add(point.I);
          occurrences.Add(count);
        }
      }

      access.SetTwig(0, Garden.TwigFromPears(pearls.ToArray()));
      access.SetTwig(1, indices.ToArray());
      access.SetTwig(2, occurrences.ToArray());
    }

    /// <summary>
    /// Tree entry holding a position, the source index into the input twig, and the metadata; Map
    /// supplies the coordinates the spatial tree indexes by.
    /// </summary>
    private struct Point
    {
      public readonly Point3d P;
      public readonly int I;
      public readonly MetaData M;
      public Point(Point3d p, MetaData m, int i)
      {
        P = p;
        I = i;
        M = m;
      }

      public static void Map(Point p, out double x, out double y, out double z)
      {
        var pt = p.P;
        x = pt.X;
        y = pt.Y;
        z = pt.Z;
      }
    }
    #endregion
    #region Pin Cushion
    IEnumerable<System.Guid> IPinCushion.SupportedPins
    {
      get
      {
        // Declares the Absolute Tolerance Pin, the fallback named in the Tolerance input's
        // description.
        yield return AbsoluteTolerancePin.Id;
      }
    }
    #endregion
  }
}
