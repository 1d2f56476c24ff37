/*
 * Builds a node-edge graph from points, each point becoming a node that keeps its own metadata.
 * For each point, a spatial tree returns up to a group-size count of neighbours that lie between a
 * minimum and a maximum radius. All three limits are sampled from fields at that point. Pairs
 * found from both ends become two-way edges, and pairs found from one end only become one-way
 * edges. EdgeX serves as the unordered pair key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;

namespace VectorComponents.Graphs
{
  /// <summary>
  /// Grasshopper component that converts a collection of Rhino points into a
  /// node-edge graph with the points becoming nodes and mutually nearest points being
  /// connected by edges.
  /// </summary>
  [GrasshopperIO.IoId("00000000-7e37-4bd0-94f1-10af6ed261bd")]
  [Grasshopper2.Author("AlexS")]
  public sealed class GraphFromPoints : Grasshopper2.Components.Component
  {
    public GraphFromPoints() : base(new Nomen("Graph From Points", 
      "Create a node-edge graph from a collection of points.", "Mesh", "Graph", 1, (Rank)21)) { }

    public GraphFromPoints(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is 200 points in a ring around the origin, at uniform random angles and
      // normally distributed distances with mean 6 and deviation 1.
      var pts = new Point3d[200];

      var rng = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();

      var angles = Grasshopper2.Types.Random.ContinuousDistribution.CreateUniform(0.0, 2.0 * Math.PI);
      var as1 = angles.CreateSampling(rng, pts.Length);

      var distances = Grasshopper2.Types.Random.ContinuousDistribution.CreateNormal(6.0, 1.0);
      var as2 = distances.CreateSampling(rng, pts.Length);

      for (int i = 0; i < pts.Length; ++i)
        pts[i] = new Point3d(as2[i] * Math.Cos(as1[i]), as2[i] * Math.Sin(as1[i]), 0.0);

      var p = inputs.AddPoint("Points", "Pt", "Points to connect.", Access.Twig);
      p.Set(pts);
      inputs.AddField("Group Size", "Gr", "Maximum number of connections per node.", new UiNumber(0, 5M, 1M, 20M), Access.Item);
      inputs.AddField("Minimum Radius", "R-", "Minimum search radius for neighbouring points.", new UiNumber(2, 0M, 0M, 100M), Access.Item);
      // The default of infinity means the maximum radius does not limit the search.
      inputs.AddField("Maximum Radius", "R+", "Maximum search radius for neighbouring points.", Access.Item).Set(new Field[] { (Field)double.PositiveInfinity });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Graph", "Gf", "Node-edge graph from connected points.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> twig);
      access.GetItem(1, out Field sgField);
      access.GetItem(2, out Field gageBase);
      access.GetItem(3, out Field gageTop);

      var pears = twig.NonNullPears.ToArray();
      var graphNodes = new List<Node>();
      var nodeMetas = new MetaDataList();

      for (int i = 0; i < pears.Length; ++i)
      {
        var first = pears[i];
        var mIndex = nodeMetas.Add(first.Meta);
        graphNodes.Add(new Node(first.Item, mIndex));
      }

      // points and the tree share the indices of pears and graphNodes, so tree results serve
      // directly as node indices.
      var points = pears.Convert(p => p.Item);
      var tree = CommonTrees.Point3Tree(points);

      var uniques = new HashSet<EdgeX>();
      var dupes = new HashSet<EdgeX>();
      for (int i = 0; i < pears.Length; ++i)
      {
        var point = points[i];

        // The fields are sampled at each point, so group size and radii can vary through space; a
        // sampled 4.6 rounds to 5 neighbours.
        var sg = (int)Math.Round(sgField.ScalarAt(point));
        // The floor of 1E-08 keeps the minimum radius positive.
        var gB = Math.Max(1E-08, gageBase.ScalarAt(point));
        var gT = gageTop.ScalarAt(point);

        // A group size of zero or less, an empty radius range, or a maximum radius of zero or less
        // leaves this point with no search of its own.
        if (sg <= 0 || gB > gT || gT <= 0.0)
          continue;

        foreach (var j in tree.NearestItems(point, sg, gB, gT))
        {
          var x = new EdgeX(i, j);
          // HashSet.Add keeps the first stored copy, so a pair met again, as when point 7 finds
          // point 3 after 3 found 7, also goes into dupes.
          if (!uniques.Add(x))
            dupes.Add(x);
        }

        access.Solution.Token.ThrowIfCancellationRequested();
      }

      var graphEdges = new List<Edge>();
      foreach (var x in dupes)
      {
        // Pairs found from both ends become two-way edges.
        var e = new Edge(x.A, x.B, true, -1);
        graphEdges.Add(e);
      }
      // ExceptWith uses EdgeX equality, so orientation does not matter here. The remaining pairs
      // keep the searching point as A, so if only 3 finds 7, the result is a one-way edge from 3
      // to 7.
      uniques.ExceptWith(dupes);
      foreach (var x in uniques)
      {
        var e = new Edge(x.A, x.B, false, -1);
        graphEdges.Add(e);
      }

      var graph = new Graph(new Nodes(graphNodes.ToArray(), nodeMetas.ToArray()), new Edges(graphEdges.ToArray(), null));
      access.SetItem(0, graph);
    }

    /// <summary>
    /// Unordered index pair: Equals and the cached hash both use the min and max of the two
    /// indices, so (3,7) and (7,3) are equal and hash alike.
    /// </summary>
    private readonly struct EdgeX : IEquatable<EdgeX>
    {
      public readonly int A;
      public readonly int B;
      private readonly int Hash;

      public EdgeX(in int a, in int b)
      {
        A = a;
        B = b;
        // Computed once at construction; with min 3 and max 7 it is 51 ^ 203.
        Hash = 17*Math.Min(a, b).GetHashCode() ^ 29*Math.Max(a, b).GetHashCode();
      }

      public override int GetHashCode()
      {
        return Hash;
      }

      public override bool Equals(object obj)
      {
        return obj is EdgeX x && Equals(x);
      }

      public bool Equals(EdgeX other)
      {
        return Math.Min(A,B) == Math.Min(other.A,other.B) &&
          Math.Max(A,B) == Math.Max(other.A,other.B);
      }
    }
  }
}
