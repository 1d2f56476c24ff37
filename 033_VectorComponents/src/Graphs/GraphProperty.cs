/*
 * Computes one chosen measurement of a node-edge graph and emits it as a single output item.
 * Process reads the graph and a Property value. GetProperty routes that value through a switch to
 * one of the private static helpers, most of which scan the node or edge indices once. Node
 * helpers classify each node from the counts of incoming, outgoing and bidirectional edges around
 * it. Edge helpers test the Bidirectional flag, the graph's Cycles data or the straight distance
 * between end nodes, and the disjoint helpers enumerate DisconnectedSubgraphs.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Graphs;

/// <summary>
///   <para>Get a specific property from a graph.</para>
/// </summary>
[IoId("00000000-61E7-4FC2-8417-B9B08A9C0A84")]
[Author("ObleDor")]
public sealed class GraphProperty : Component
{
  /// <summary>   Default constructor.  </summary>
  public GraphProperty()
      : base(new Nomen("Graph Property", "Compute a given property of a graph.", "Mesh",
                       "Graph", 100, (Rank)21))
  {
  }

  /// <summary>   Deserialization constructor.  </summary>
  public GraphProperty(IReader reader) : base(reader) { }

  /// <summary>   Register all input parameters for this component with Grasshopper.  </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGraph("Graph", "Gf", "Graph to measure.");
    // Defaults to NodeCount, so the component reports the plain node count unless another property
    // is chosen.
    inputs.AddEnum("Property", "Pr", "Property to measure.", Property.NodeCount);
  }

  /// <summary>   Register all inputs output for this component with Grasshopper.  </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    // Generic because the result varies: an int for counts and valences, a double for lengths, a
    // bool for Disjoint, or null when a length is asked of a graph without edges.
    outputs.AddGeneric("Property", "Pr", "Requested graph property.");
  }

  /// <summary>   This is the method that actually does the work.  </summary>
  /// <param name="access"> The IDataAccess object can be used to retrieve data from input
  ///                       parameters and store data into output parameters.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Graph g);
    access.GetItem(1, out Property p);

    access.SetItem(0, GetProperty(g, p));
  }

  private static object? GetProperty(Graph g, Property property)
  {
    // Length-based properties return null for a graph without edges. Without this guard
    // FindShortestEdge would report positive infinity and the summing helpers would report 0.
    // Count properties such as EdgeCount still run and return 0.
    if (g.Edges.Count == 0 &&
        property is Property.EdgeLength or Property.EdgeLengthOneWay or Property.EdgeLengthTwoWay or Property
                               .EdgeLengthSpur or Property.EdgeLengthCircuit or Property.ShortestEdge or Property
                               .LongestEdge)
    {
      return null;
    }

    // Any Property value not listed here, such as an integer cast to the enum outside its members,
    // throws ArgumentException.
    return property switch
    {
        Property.NodeCount => g.Nodes.Count,
        Property.NodeCountIsolated => CountIsolatedNodes(g),
        Property.NodeCountTip => CountTipNodes(g),
        Property.NodeCountChain => CountChainNodes(g),
        Property.NodeCountJoint => CountJointNodes(g),
        Property.NodeCountSource => CountSourceNodes(g),
        Property.NodeCountSink => CountSinkNodes(g),
        Property.NodeCountSpur => CountSpurNodes(g),
        Property.NodeCountCircuit => CountCircuitNodes(g),
        Property.NodeValenceMin => FindLowestValence(g),
        Property.NodeValenceMax => FindHighestValence(g),
        Property.NodeCountTransit => CountTransitNodes(g),
        Property.NodeCountCulDeSac => CountCulDeSacNodes(g),
        Property.EdgeCount => g.Edges.Count,
        Property.EdgeCountOneWay => CountOneWayEdges(g),
        Property.EdgeCountTwoWay => CountTwoWayEdges(g),
        Property.EdgeCountDeadEnd => CountDeadEndEdges(g),
        Property.EdgeCountSpur => CountSpurEdges(g),
        Property.EdgeCountCircuit => CountCircuitEdges(g),
        Property.EdgeLength => g.Length,
        Property.EdgeLengthOneWay => MeasureOneWayEdges(g),
        Property.EdgeLengthTwoWay => MeasureTwoWayEdges(g),
        Property.EdgeLengthSpur => MeasureSpurEdges(g),
        Property.EdgeLengthCircuit => MeasureCircuitEdges(g),
        Property.ShortestEdge => FindShortestEdge(g),
        Property.LongestEdge => FindLongestEdge(g),
        Property.Disjoint => IsDisjoint(g),
        Property.DisjointCount => CountDisjointSubgraphs(g),

        _ => throw new ArgumentException($"Unknown graph property: {property}")
    };
  }

  #region Node Stuff
  /// <summary>
  /// TotalCount is used as the node's valence, the number of edges of any kind touching it, and an
  /// isolated node has valence 0.
  /// </summary>
  private static int CountIsolatedNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      if (totCount == 0)
        ct++;
    }

    return ct;
  }

  /// <summary>
  /// Tip nodes have valence exactly 1, chain nodes exactly 2 and joint nodes more than 2, so
  /// together with isolated nodes these four tests cover every valence from 0 upward once.
  /// </summary>
  private static int CountTipNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      if (totCount == 1)
        ct++;
    }

    return ct;
  }

  private static int CountChainNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      if (totCount == 2)
        ct++;
    }

    return ct;
  }

  /// <summary>
  /// A transit node can be both entered and left. Example: one incoming edge and one outgoing edge
  /// counts, while a node with only incoming edges fails the test below and is skipped.
  /// </summary>
  private static int CountTransitNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int incoming = g.Edges.IncomingCount(i);
      int outgoing = g.Edges.OutgoingCount(i);
      int bothWays = g.Edges.BothWaysCount(i);
      // Bidirectional edges count toward both directions, so one of them alone satisfies both of
      // these flags.
      bool bAtLeast1Incoming = incoming + bothWays > 0;
      bool bAtLeast1Outgoing = outgoing + bothWays > 0;
      bool bNotIsolated = bAtLeast1Incoming && bAtLeast1Outgoing;

      if (!bNotIsolated) continue;

      bool bDirected = incoming + outgoing != 0;
      // A node whose only edge is a single bidirectional edge passes the test above but is skipped
      // here. Two bidirectional edges count, and so does one bidirectional edge plus any directed
      // edge. Example: incoming 1, outgoing 0, bothWays 1 gives bDirected true, so the node is
      // counted.
      if (!bDirected && bothWays == 1) continue;

      ct++;
    }

    return ct;
  }

  private static int CountCulDeSacNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int bothWays = g.Edges.BothWaysCount(i);
      int incoming = g.Edges.IncomingCount(i);
      int outgoing = g.Edges.OutgoingCount(i);

      // This is exactly the case excluded at the end of CountTransitNodes, so no node is counted
      // as both transit and cul-de-sac.
      bool bCulDeSac = bothWays == 1 && incoming == 0 && outgoing == 0;
      if (!bCulDeSac) continue;

      ct++;
    }

    return ct;
  }

  private static int CountJointNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      if (totCount > 2)
        ct++;
    }

    return ct;
  }

  private static int CountSourceNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int incoming = g.Edges.IncomingCount(i);
      int outgoing = g.Edges.OutgoingCount(i);
      int bothWays = g.Edges.BothWaysCount(i);
      // Any incoming or bidirectional edge disqualifies a source, and an isolated node fails
      // because outgoing must be positive.
      bool bSource = outgoing > 0 && incoming == 0 && bothWays == 0;

      if (!bSource) continue;

      ct++;
    }

    return ct;
  }

  private static int CountSinkNodes(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int incoming = g.Edges.IncomingCount(i);
      int outgoing = g.Edges.OutgoingCount(i);
      int bothWays = g.Edges.BothWaysCount(i);
      // Mirror of the source test: at least one incoming edge and no outgoing or bidirectional
      // ones.
      bool bSink = outgoing == 0 && incoming > 0 && bothWays == 0;

      if (!bSink) continue;

      ct++;
    }

    return ct;
  }

  private static int CountSpurNodes(Graph g)
  {
    int ct = 0;
    // The graph's Cycles data is fetched once and reused for every node in the loop.
    Cycles circ = g.Cycles;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      bool bInCircuit = false;
      int totalTouching = 0;

      foreach (int e in g.Edges.TotalEdges(i))
      {
        totalTouching++;
        // The loop stops at the first circuit edge, so totalTouching is only a partial count. It
        // serves just to tell nodes with no edges apart.
        if (circ.IsCircuitEdge(e))
        {
          bInCircuit = true;
          break;
        }
      }

      // A spur node has at least one edge and none that the Cycles data reports as a circuit edge.
      if (totalTouching <= 0 || bInCircuit) continue;

      ct++;
    }

    return ct;
  }

  private static int CountCircuitNodes(Graph g)
  {
    int ct = 0;

    Cycles circ = g.Cycles;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      bool bInCircuit = false;
      int totalTouching = 0;

      foreach (int e in g.Edges.TotalEdges(i))
      {
        totalTouching++;
        if (circ.IsCircuitEdge(e))
        {
          bInCircuit = true;
          break;
        }
      }

      // A node with a circuit edge already has totalTouching of at least 1, so here bInCircuit
      // alone decides. Isolated nodes are excluded from both this count and the spur count.
      if (totalTouching <= 0 || !bInCircuit) continue;

      ct++;
    }

    return ct;
  }

  private static int FindLowestValence(Graph g)
  {
    // Starts at int.MaxValue, which is also what a graph with no nodes returns. The loop exits
    // early at valence 0 because nothing can be lower.
    int lowest = int.MaxValue;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      lowest = Math.Min(lowest, totCount);

      if (lowest == 0) return 0;
    }

    return lowest;
  }

  private static int FindHighestValence(Graph g)
  {
    // Starts at 0, so a graph with no nodes reports 0.
    int highest = 0;

    for (int i = 0; i < g.Nodes.Count; i++)
    {
      int totCount = g.Edges.TotalCount(i);
      highest = Math.Max(highest, totCount);
    }

    return highest;
  }
  #endregion

  #region Edge Stuff
  /// <summary>
  /// One-way and two-way counts split the edges by the Bidirectional flag, so the two results
  /// always add up to Edges.Count.
  /// </summary>
  private static int CountOneWayEdges(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (g.Edges[i].Bidirectional) continue;

      ct++;
    }

    return ct;
  }

  private static int CountTwoWayEdges(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!g.Edges[i].Bidirectional) continue;

      ct++;
    }

    return ct;
  }

  /// <summary>
  /// A dead-end edge is one-way, and its end node B has no outgoing and no bidirectional edge to
  /// continue along. Example: edge A=0, B=1 counts if node 1 has only incoming edges, but not if
  /// node 1 also has a bidirectional edge.
  /// </summary>
  private static int CountDeadEndEdges(Graph g)
  {
    int ct = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      Edge e = g.Edges[i];
      if (e.Bidirectional) continue;

      int bothWays = g.Edges.BothWaysCount(e.B);
      int outgoing = g.Edges.OutgoingCount(e.B);

      if (bothWays != 0 || outgoing != 0) continue;

      ct++;
    }

    return ct;
  }

  private static int CountSpurEdges(Graph g)
  {
    Cycles circ = g.Cycles;
    int ct = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!circ.IsSpurEdge(i)) continue;

      ct++;
    }

    return ct;
  }

  private static int CountCircuitEdges(Graph g)
  {
    Cycles circ = g.Cycles;
    int ct = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!circ.IsCircuitEdge(i)) continue;

      ct++;
    }

    return ct;
  }

  /// <summary>
  /// Straight-line distance between the locations of the edge's two end nodes. Every length helper
  /// below measures edges through this, so edges are treated as straight segments.
  /// </summary>
  private static double L(Graph graph, int edge)
  {
    Edge e = graph.Edges[edge];
    Node nA = graph.Nodes[e.A];
    Node nB = graph.Nodes[e.B];

    return nA.Location.DistanceTo(nB.Location);
  }

  /// <summary>
  /// Sums only edges without the Bidirectional flag. MeasureTwoWayEdges sums the rest, so the two
  /// totals together cover every edge's length.
  /// </summary>
  private static double MeasureOneWayEdges(Graph g)
  {
    double length = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (g.Edges[i].Bidirectional) continue;

      length += L(g, i);
    }

    return length;
  }

  private static double MeasureTwoWayEdges(Graph g)
  {
    double length = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!g.Edges[i].Bidirectional) continue;

      length += L(g, i);
    }

    return length;
  }

  private static double MeasureSpurEdges(Graph g)
  {
    Cycles circ = g.Cycles;
    double length = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!circ.IsSpurEdge(i)) continue;

      length += L(g, i);
    }

    return length;
  }

  private static double MeasureCircuitEdges(Graph g)
  {
    Cycles circ = g.Cycles;
    double length = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      if (!circ.IsCircuitEdge(i)) continue;

      length += L(g, i);
    }

    return length;
  }

  private static double FindShortestEdge(Graph g)
  {
    // Starts at positive infinity so the first edge always replaces it. GetProperty never calls
    // this on a graph without edges, so infinity is not reported. A zero-length edge ends the
    // search early.
    double length = double.PositiveInfinity;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      length = Math.Min(length, L(g, i));

      if (length == 0) return 0;
    }

    return length;
  }

  private static double FindLongestEdge(Graph g)
  {
    // Distances are never negative, so 0 is a safe starting maximum.
    double length = 0;

    for (int i = 0; i < g.Edges.Count; i++)
    {
      length = Math.Max(length, L(g, i));
    }

    return length;
  }
  #endregion

  #region Disjoint Stuff
  private static bool IsDisjoint(Graph g)
  {
    int ct = 0;

    // Stops enumerating once a second disconnected subgraph appears, since that already answers
    // the question. An empty sequence or a single subgraph gives false.
    foreach (Graph _ in g.DisconnectedSubgraphs)
    {
      ct++;
      if (ct == 2) return true;
    }

    return false;
  }

  private static int CountDisjointSubgraphs(Graph g)
  {
    int ct = 0;

    // Walks the whole sequence. IsDisjoint is true exactly when this count would be 2 or more.
    foreach (Graph _ in g.DisconnectedSubgraphs)
    {
      ct++;
    }

    return ct;
  }
  #endregion
}
