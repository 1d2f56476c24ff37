/*
 * Adds user-supplied meta data to a graph's nodes and edges according to node valence, and outputs
 * a rebuilt graph. Process first sorts every node into one of four masks by its total edge count.
 * It then gives each node its category's data merged with its existing attributes. Finally it
 * gives each edge data chosen from the masks of its two end nodes. Locations, edge end indices and
 * directions carry over, and only the attribute tables are new. The seven meta data inputs are
 * addressed by index, so their add order, icon assignments and GetItem calls must stay aligned.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Graphs;

/// <summary>
///   <para>Assign meta data based on how many edges meet at each node.</para>
/// </summary>
[IoId("00000000-6f4e-469c-a667-7576616fe077")]
[Author("ObleDor")]
public sealed class GraphStructureAttributes : ModularComponent
{
  /// <summary>   Default constructor.  </summary>
  public GraphStructureAttributes()
      : base(new Nomen("Structure Attributes",
                       "Assign meta data to various graph elements based on how many edges meet at each node.",
                       "Mesh", "Graph", 110, (Rank)10))
  {
  }

  /// <summary>   Deserialization constructor.  </summary>
  public GraphStructureAttributes(IReader reader) : base(reader) { }

  /// <summary>   Register all modular parameters for this component with Grasshopper.  </summary>
  protected override void AddInputs(ModularInputAdder inputs)
  {
    inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to modify.");

    // Nodes
    inputs.AddMetaData("Isolated Nodes", "N0", "Optional meta data to assign to nodes without edges.", "Nodes",
                       OpenColor.Pink6, Access.Item, Requirement.MayBeMissing);
    // This and the remaining inputs go through AddHiddenMetaData rather than AddMetaData, unlike
    // the isolated-node input above.
    inputs.AddHiddenMetaData("Tip Nodes", "N1", "Optional meta data to assign to nodes with only a single edge.",
                             "Nodes", OpenColor.Red6, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenMetaData("Chain Nodes", "N2", "Optional meta data to assign to nodes with exactly two edges.",
                             "Nodes", OpenColor.Orange6, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenMetaData("Joint Nodes", "Nx", "Optional meta data to assign to nodes with more than two edges.",
                             "Nodes", OpenColor.Yellow6, Access.Item, Requirement.MayBeMissing);

    // Edges
    inputs.AddHiddenMetaData("Tip Edges", "E1", "Optional meta data to assign to edges that end in a tip node.",
                             "Edges", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenMetaData("Chain Edges", "E2", "Optional meta data to assign to edges with a chain node at both ends.",
                             "Edges", OpenColor.Cyan6, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenMetaData("Joint Edges", "Ex", "Optional meta data to assign to edges with a joint node at one or both ends.",
                             "Edges", OpenColor.Lime6, Access.Item, Requirement.MayBeMissing);

    // Some icons
    inputs[1].CustomValues.Set("__icon", "NodeIsolated");
    // Indices follow the order the inputs were added, with index 0 being the graph, so inserting
    // or moving an input shifts every icon.
    inputs[2].CustomValues.Set("__icon", "NodeTerminal");
    inputs[3].CustomValues.Set("__icon", "NodeInterior");
    inputs[4].CustomValues.Set("__icon", "NodeJunction");
    inputs[5].CustomValues.Set("__icon", "EdgeTerminal");
    inputs[6].CustomValues.Set("__icon", "EdgeInterior");
    inputs[7].CustomValues.Set("__icon", "EdgeJunction");
  }

  /// <summary>   Register all modular outputs for this component with Grasshopper.  </summary>
  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    outputs.RegularAdder.AddGraph("Graph", "Gf", "Node-edge graph with modified meta attributes.");
  }

  /// <summary>   This is the method that actually does the work.  </summary>
  /// <param name="access"> The IDataAccess object can be used to retrieve data from input
  ///                       parameters and store data into output parameters.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Graph g);
    // Indices 1 to 4 are the node categories and 5 to 7 the edge categories, matching AddInputs.
    // Each is a single optional item.
    access.GetItem(1, out MetaData isoNodes);
    access.GetItem(2, out MetaData tipNodes);
    access.GetItem(3, out MetaData chnNodes);
    access.GetItem(4, out MetaData jntNodes);
    access.GetItem(5, out MetaData tpEdges);
    access.GetItem(6, out MetaData chnEdges);
    access.GetItem(7, out MetaData jntEdges);

    // Modify Graph
    Node[] nodes = new Node[g.Nodes.Count];
    MetaDataList metaData = new();
    bool[] isolatedNodes = new bool[nodes.Length];
    bool[] tipNodesMask = new bool[nodes.Length];
    bool[] chainNodesMask = new bool[nodes.Length];
    bool[] jointNodesMask = new bool[nodes.Length];

    // Establish masks
    for (int n = 0; n < nodes.Length; n++)
    {
      // Valence is the total edge count. The continue statements make the four masks exclusive, so
      // valence 3 or higher falls through to joint, e.g. valence 5 marks a joint node.
      int valence = g.Edges.TotalCount(n);

      if (valence == 0) // Isolated node
      {
        isolatedNodes[n] = true;
        continue;
      }

      if (valence == 1) // Tip node
      {
        tipNodesMask[n] = true;
        continue;
      }

      if (valence == 2) // Chain node
      {
        chainNodesMask[n] = true;
        continue;
      }

      jointNodesMask[n] = true; // Joint node
    }

    // Assign node meta data
    for (int n = 0; n < nodes.Length; n++)
    {
      MetaData? nodeMeta = null;

      // Exactly one mask is set for each node, so exactly one category input is picked.
      if (isolatedNodes[n]) nodeMeta = isoNodes;
      else if (tipNodesMask[n]) nodeMeta = tipNodes;
      else if (chainNodesMask[n]) nodeMeta = chnNodes;
      else if (jointNodesMask[n]) nodeMeta = jntNodes;

      Node oldNode = g.Nodes[n];
      // Category data is passed as the first argument and the node's old attributes as the second,
      // so both feed the merged result.
      nodeMeta = MetaData.Merge(MergeBehaviour.Keep, nodeMeta, g.Nodes.Attributes(oldNode.Attributes));
      // MetaDataList.Add returns the index of the merged data. The new node stores that index,
      // which points into the table later built from metaData.
      nodes[n] = new Node(oldNode.Location, metaData.Add(nodeMeta));
    }

    // Assign edge meta data
    Edge[] edges = new Edge[g.Edges.Count];
    MetaDataList edgeMetaData = new();
    for (int e = 0; e < edges.Length; e++)
    {
      Edge edge = g.Edges[e];
      MetaData? edgeMeta = null;

      // Only an edge with chain nodes at both ends is a chain edge, and that case skips the tip
      // and joint tests entirely.
      if (chainNodesMask[edge.A] && chainNodesMask[edge.B])
      { // Chain edge
        edgeMeta = chnEdges;
      }
      else
      {
        // Tip and joint data can both apply. An edge from a tip node to a joint node gets tip data
        // merged with joint data, tip first. A chain node to a joint node gives joint data only.
        if (tipNodesMask[edge.A] || tipNodesMask[edge.B])
        {// Tip edge
          edgeMeta = tpEdges;
        }

        if (jointNodesMask[edge.A] || jointNodesMask[edge.B])
        {// Joint edge
          edgeMeta = MetaData.Merge(MergeBehaviour.Keep, edgeMeta, jntEdges);
        }
      }

      // Existing edge attributes are merged in after the category data, as for nodes.
      edgeMeta = MetaData.Merge(MergeBehaviour.Keep, edgeMeta, g.Edges.Attributes(edge.Attributes));
      // End indices and the Bidirectional flag are kept; only the attribute index points into the
      // new edge table.
      edges[e] = new Edge(edge.A, edge.B, edge.Bidirectional, edgeMetaData.Add(edgeMeta));
    }

    var gNodes = new Nodes(nodes, metaData.ToArray());
    var gEdges = new Edges(edges, edgeMetaData.ToArray());

    access.SetItem(0, new Graph(gNodes, gEdges));
  }
}
