/*
 * Tags each node and edge of a graph with user-supplied meta data chosen by how many edges touch
 * it, leaving the graph's structure unchanged. AddInputs registers the graph at index 0 and seven
 * optional meta data inputs at 1 to 7, each preloaded with display defaults, and Process reads
 * them back by those same indices. Process first sorts every node into isolated, terminal, pathway
 * or junction by its total edge count, then reuses those flags to classify each edge by its two
 * endpoints. Nodes and edges are rebuilt in their original order with merged attributes, collected
 * into fresh attribute lists and returned as a new graph.
 */
using Grasshopper2;
using Grasshopper2.PluginInfo;
using Grasshopper2.Components;

using static Grasshopper2.Parameters.Standard;

using GrasshopperIO;
using Grasshopper2.UI;

using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Editors;
using Grasshopper2.Types.Graphs;

namespace VectorComponents.Graphs
{
  [IoId("00000000-6f4e-469c-a667-7576616fe077")]
  [Author("ObleDor")]
  public sealed class GraphGeometryAttributes : ModularComponent
  {
    public GraphGeometryAttributes() : base(
      new Nomen("Geometric Attributes", "Assign meta data to various graph elements based on geometric properties.", "Mesh", "Graph", 110) {
      })
    { }

    /// <summary>Required for deserialization.</summary>
    public GraphGeometryAttributes(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Input order fixes the indices used below for icons and defaults and in Process by GetItem,
    /// so inserting or reordering an input means updating all three places.
    /// </summary>
    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to modify.");
      inputs.AddMetaData("Isolated Nodes", "N0", "Optional meta data to assign to nodes without edges.", "Nodes", OpenColor.Pink6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Terminal Nodes", "N1", "Optional meta data to assign to nodes with only a single edge.", "Nodes", OpenColor.Red6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Pathway Nodes", "N2", "Optional meta data to assign to nodes with exactly two edges.", "Nodes", OpenColor.Orange6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Junction Nodes", "Nx", "Optional meta data to assign to nodes with more than two edges.", "Nodes", OpenColor.Yellow6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Terminal Edges", "E1", "Optional meta data to assign to edges that end in a terminal node.", "Edges", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Pathway Edges", "E2", "Optional meta data to assign to edges that connect to exactly one other edge at both ends.", "Edges", OpenColor.Cyan6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Junction Edges", "Ex", "Optional meta data to assign to edges that connect to more than one other edge at at least one end.", "Edges", OpenColor.Lime6, Access.Item, Requirement.MayBeMissing);

      // Indices are offset by one because index 0 is the graph input, so inputs[1] is Isolated
      // Nodes and inputs[7] is Junction Edges.
      inputs[1].CustomValues.Set("__icon", "NodeIsolated");
      inputs[2].CustomValues.Set("__icon", "NodeTerminal");
      inputs[3].CustomValues.Set("__icon", "NodeInterior");
      inputs[4].CustomValues.Set("__icon", "NodeJunction");

      inputs[5].CustomValues.Set("__icon", "EdgeTerminal");
      inputs[6].CustomValues.Set("__icon", "EdgeInterior");
      inputs[7].CustomValues.Set("__icon", "EdgeJunction");

      // Set up default colours etc. for the various attributes
      ((MetaDataParameter)inputs[1]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "x")
        .Add(StandardNames.Display.Colour, OpenColor.Pink7));

      ((MetaDataParameter)inputs[2]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "o")
        .Add(StandardNames.Display.Colour, OpenColor.Red7));

      ((MetaDataParameter)inputs[3]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "o")
        .Add(StandardNames.Display.Colour, OpenColor.Orange7));

      ((MetaDataParameter)inputs[4]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, 50)
        .Add(StandardNames.Display.Colour, OpenColor.Yellow8)
        .Add(StandardNames.Display.Size, 8));

      ((MetaDataParameter)inputs[5]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Colour, OpenColor.Blue7));

      ((MetaDataParameter)inputs[6]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Colour, OpenColor.Cyan7));

      ((MetaDataParameter)inputs[7]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Colour, OpenColor.Lime7));
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddGraph("Graph", "Gf", "Node-edge graph with modified meta attributes.");
    }

    protected override void Process(IDataAccess access)
    {
      // The seven meta data inputs are declared MayBeMissing, so any of them may be absent and is
      // handed to Merge as it comes.
      access.GetItem(0, out Graph gf);
      access.GetItem(1, out MetaData nisolated);
      access.GetItem(2, out MetaData nterminal);
      access.GetItem(3, out MetaData ninterior);
      access.GetItem(4, out MetaData njunction);
      access.GetItem(5, out MetaData eterminal);
      access.GetItem(6, out MetaData einterior);
      access.GetItem(7, out MetaData ejunction);

      // Do nodes:
      var newNodes = new Node[gf.Nodes.Count];
      // Collects the merged node attributes in node order; the value returned by each Add is
      // stored in the rebuilt node as its attribute reference.
      var newNodeAtts = new MetaDataList();
      // Exactly one of these four flags ends up true per node, and they outlive the node pass
      // because the edge pass reads the category of each edge's endpoints.
      var isIsolatedNode = new bool[newNodes.Length];
      var isTerminalNode = new bool[newNodes.Length];
      var isInteriorNode = new bool[newNodes.Length];
      var isJunctionNode = new bool[newNodes.Length];

      for (int i = 0; i < newNodes.Length; i++)
      {
        // Example: a node touched by three edges gives c = 3 and is marked junction, two edges
        // make it pathway, one edge terminal.
        int c = gf.Edges.TotalCount(i);
        if (c == 0)
          isIsolatedNode[i] = true;
        else if (c == 1)
          isTerminalNode[i] = true;
        else if (c == 2)
          isInteriorNode[i] = true;
        else
          isJunctionNode[i] = true;
      }
      for (int i = 0; i < newNodes.Length; i++)
      {
        // Because each node has exactly one flag set, exactly one branch below assigns tmpAtt.
        MetaData? tmpAtt = null;
        if (isIsolatedNode[i])
          tmpAtt = nisolated;
        else if (isTerminalNode[i])
          tmpAtt = nterminal;
        else if (isInteriorNode[i])
          tmpAtt = ninterior;
        else if (isJunctionNode[i])
          tmpAtt = njunction;

        var oldNode = gf.Nodes[i];
        // The category data goes first and the node's existing attributes, fetched from the old
        // graph's table, second; the topology component orders its edge merges the other way round
        // with HighDeference, so compare both before changing either.
        tmpAtt = MetaData.Merge(MergeBehaviour.LowDeference, tmpAtt, gf.Nodes.Attributes(oldNode.Attributes));
        // Location is copied and nodes keep their index, so edge endpoints A and B below still
        // point at the right nodes.
        newNodes[i] = new(oldNode.Location, newNodeAtts.Add(tmpAtt));
      }

      // Do edges:
      var newEdges = new Edge[gf.Edges.Count];
      var newEdgeAtts = new MetaDataList();
      for (int i = 0; i < newEdges.Length; i++)
      {
        var oldEdge = gf.Edges[i];
        MetaData? tmpAtt = null;
        // An edge is a pathway edge only when both ends have exactly two edges; otherwise terminal
        // and junction are checked independently, so an edge from a terminal node to a junction
        // node gets both sets of data merged.
        if (isInteriorNode[oldEdge.A] && isInteriorNode[oldEdge.B])
          tmpAtt = einterior;
        else
        {
          if (isTerminalNode[oldEdge.A] || isTerminalNode[oldEdge.B])
            tmpAtt = eterminal;
          // If neither end was terminal, tmpAtt is still null here, as for an edge between a
          // pathway node and a junction node, which then takes only the junction data.
          if (isJunctionNode[oldEdge.A] || isJunctionNode[oldEdge.B])
            tmpAtt = MetaData.Merge(MergeBehaviour.LowDeference, tmpAtt, ejunction);
        }

        tmpAtt = MetaData.Merge(MergeBehaviour.LowDeference, tmpAtt, gf.Edges.Attributes(oldEdge.Attributes));
        // Endpoints and the direction flag are copied unchanged; only the attribute reference is
        // new.
        newEdges[i] = new(oldEdge.A, oldEdge.B, oldEdge.Bidirectional, newEdgeAtts.Add(tmpAtt));
      }
      // The attribute lists become arrays paired with their element arrays to build the result,
      // and gf itself is only read.
      access.SetItem(0, new Graph(new(newNodes, newNodeAtts.ToArray()), new(newEdges, newEdgeAtts.ToArray())));
    }
  }
}
