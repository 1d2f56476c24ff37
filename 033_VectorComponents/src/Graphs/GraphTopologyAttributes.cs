/*
 * Tags each node and edge of a graph with user-supplied meta data chosen from edge directions and
 * cycle membership, leaving the graph's structure unchanged. AddInputs registers the graph at
 * index 0 and eight optional meta data inputs at 1 to 8, most preloaded with display defaults, and
 * Process reads them back by those indices. Nodes are classed as isolated, source, sink or transit
 * from their incoming, outgoing and two-way edge counts. Each edge takes two categories, cyclical
 * or branching and then two-way or one-way, merged onto its existing attributes, and nodes and
 * edges are rebuilt in order into a new graph.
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
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Editors;

namespace VectorComponents.Graphs
{
  [IoId("00000000-d08b-421c-b9d7-3fa73c039c6f")]
  [Author("ObleDor")]
  public sealed class GraphTopologyAttributes : ModularComponent
  {
    public GraphTopologyAttributes() : base(
      new Nomen("Topological Attributes", "Assign meta data to various graph elements based on topological properties.", "Mesh", "Graph", 110) {
      })
    { }

    /// <summary>Required for deserialization.</summary>
    public GraphTopologyAttributes(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Order matters: index 0 is the graph and 1 to 8 the meta data inputs, matching the indices
    /// used for icons, defaults and GetItem in Process.
    /// </summary>
    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to modify.");
      inputs.AddMetaData("Isolated Nodes", "Xx", "Optional meta data to assign to nodes without edges.", "Nodes", OpenColor.Pink5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Source Nodes", "So", "Optional meta data to assign to nodes with only outgoing edges.", "Nodes", OpenColor.Grape5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Transit Nodes", "Tr", "Optional meta data to assign to nodes with both incoming and outgoing edges.", "Nodes", OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Sink Nodes", "Si", "Optional meta data to assign to nodes with only incoming edges.", "Nodes", OpenColor.Indigo5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("One Way Edges", "1W", "Optional meta data to assign to one way (i.e. directed) edges.", "Edges", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Two Way Edges", "2W", "Optional meta data to assign to two way (i.e. undirected) edges.", "Edges", OpenColor.Cyan5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Cyclical Edges", "Cy", "Optional meta data to assign to edges that are part of cycles in the graph.", "Edges", OpenColor.Teal5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Branching Edges", "Br", "Optional meta data to assign to edges that are not part of cycles.", "Edges", OpenColor.Lime5, Access.Item, Requirement.MayBeMissing);

      // Icon names are set per input index; inputs[1] to inputs[4] are the node inputs and
      // inputs[5] to inputs[8] the edge inputs.
      inputs[1].CustomValues.Set("__icon", "NodeIsolated");
      inputs[2].CustomValues.Set("__icon", "NodeSource");
      inputs[3].CustomValues.Set("__icon", "NodeTransit");
      inputs[4].CustomValues.Set("__icon", "NodeSink");

      inputs[5].CustomValues.Set("__icon", "EdgeOneWay");
      inputs[6].CustomValues.Set("__icon", "EdgeBothWays");
      inputs[7].CustomValues.Set("__icon", "EdgeCyclical");
      inputs[8].CustomValues.Set("__icon", "EdgeBranch");

      // Set up default colours etc. for the various attributes
      ((MetaDataParameter)inputs[1]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "x")
        .Add(StandardNames.Display.Colour, OpenColor.Pink6));

      ((MetaDataParameter)inputs[2]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "o")
        .Add(StandardNames.Display.Colour, OpenColor.Grape6)
        .Add(StandardNames.Display.Size, 8));

      ((MetaDataParameter)inputs[3]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, "o")
        .Add(StandardNames.Display.Colour, OpenColor.Violet6)
        .Add(StandardNames.Display.Size, 6));

      ((MetaDataParameter)inputs[4]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Symbol, 7)
        .Add(StandardNames.Display.Colour, OpenColor.Indigo6)
        .Add(StandardNames.Display.Size, 16));

      ((MetaDataParameter)inputs[5]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Colour, OpenColor.Blue6)
        .Add(StandardNames.Display.Stroke, 1));

      ((MetaDataParameter)inputs[6]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Colour, OpenColor.Cyan6)
        .Add(StandardNames.Display.Stroke, 2));

      ((MetaDataParameter)inputs[8]).Set(
        MetaData.Empty
        .Add(StandardNames.Display.Dashes, 3));
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddGraph("Graph", "Gf", "Node-edge graph with modified meta attributes.");
    }

    protected override void Process(IDataAccess access)
    {
      // The eight meta data inputs are declared MayBeMissing, so any of them may be absent when
      // handed to Merge.
      access.GetItem(0, out Graph gf);
      access.GetItem(1, out MetaData nisolated);
      access.GetItem(2, out MetaData nsource);
      access.GetItem(3, out MetaData ntransit);
      access.GetItem(4, out MetaData nsink);
      access.GetItem(5, out MetaData oneway);
      access.GetItem(6, out MetaData twoway);
      access.GetItem(7, out MetaData cyedges);
      access.GetItem(8, out MetaData branchedge);

      // Do nodes:
      var newNodes = new Node[gf.Nodes.Count];
      var newNodeAtts = new MetaDataList();
      for (int i = 0; i < newNodes.Length; i++)
      {
        // Two-way edges count toward both the incoming and the outgoing side, which is why
        // bothwaysCount is added to each sum below.
        int incomingCount = gf.Edges.IncomingCount(i);
        int outgoingCount = gf.Edges.OutgoingCount(i);
        int bothwaysCount = gf.Edges.BothWaysCount(i);
        MetaData? tmp = null;
        // Example: outgoing 2, incoming 0, two-way 0 gives source; a node whose only edge is
        // two-way has incoming plus two-way 1 and outgoing plus two-way 1, so it falls through to
        // transit.
        if (incomingCount + outgoingCount + bothwaysCount == 0)
          tmp = nisolated;
        else if (incomingCount + bothwaysCount == 0)
          tmp = nsource;
        else if (outgoingCount + bothwaysCount == 0)
          tmp = nsink;
        else
          tmp = ntransit;

        var oldNode = gf.Nodes[i];
        // Category data is the first argument and existing attributes second, with LowDeference,
        // the same order the geometric component uses for nodes.
        tmp = MetaData.Merge(MergeBehaviour.LowDeference, tmp, gf.Nodes.Attributes(oldNode.Attributes));
        // Nodes keep their index and location so edge endpoint indices stay valid.
        newNodes[i] = new(oldNode.Location, newNodeAtts.Add(tmp));
      }
      // Do edges:
      var newEdges = new Edge[gf.Edges.Count];
      var newEdgeAtts = new MetaDataList();
      // The cycle table is fetched once before the loop and queried by edge index, instead of
      // reading gf.Cycles on every iteration.
      var cyclesTable = gf.Cycles;
      for (int i = 0; i < newEdges.Length; i++)
      {
        var oldEdge = gf.Edges[i];
        // Edges start from their existing attributes as the first argument, then take two category
        // inputs merged with HighDeference: first by cycle membership, then by direction.
        var tmp = gf.Edges.Attributes(oldEdge.Attributes);
        // Each edge goes to exactly one of cyclical or branching, and separately to exactly one of
        // two-way or one-way, so every edge collects two inputs.
        if (cyclesTable.IsLoopEdge(i))
          tmp = MetaData.Merge(MergeBehaviour.HighDeference, tmp, cyedges);
        else
          tmp = MetaData.Merge(MergeBehaviour.HighDeference, tmp, branchedge);

        if (oldEdge.Bidirectional)
          tmp = MetaData.Merge(MergeBehaviour.HighDeference, tmp, twoway);
        else
          tmp = MetaData.Merge(MergeBehaviour.HighDeference, tmp, oneway);
        // Endpoints and direction are copied unchanged; only the attribute reference is new.
        newEdges[i] = new(oldEdge.A, oldEdge.B, oldEdge.Bidirectional, newEdgeAtts.Add(tmp));
      }
      // The attribute lists become arrays paired with the rebuilt nodes and edges, and gf itself
      // is only read.
      access.SetItem(0, new Graph(new(newNodes, newNodeAtts.ToArray()), new(newEdges, newEdgeAtts.ToArray())));
    }
  }
}
