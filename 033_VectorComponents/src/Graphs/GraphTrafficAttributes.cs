/*
 * Rebuilds a node-edge graph, attaching optional meta data to each node and edge according to how
 * traffic can move through it. Nodes are classified from their counts of incoming, outgoing and
 * two-way edges. Edges are classified by whether they lie on a circuit, by their direction and by
 * whether they lead into a sink. Node and edge meta data are collected into fresh lists, and a new
 * graph is built from them. The remaining members upgrade documents saved with the older
 * nine-input layout, which lacked the cul-de-sac and dead-end inputs, by inserting those inputs
 * and remapping stored visibility flags.
 */
using System.Diagnostics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Undo;
using Grasshopper2.UI;

namespace VectorComponents.Graphs
{
  [IoId("00000000-d08b-421c-b9d7-3fa73c039c6f")]
  [Author("ObleDor")]
  public sealed class GraphTrafficAttributes : ModularComponent
  {
    /// <summary>
    /// CulDeSacIndex and DeadEndIndex are the slots of the two inputs absent from the older layout.
    /// LegacyInputCount is the number of inputs that layout had: the graph plus eight meta data
    /// inputs.
    /// </summary>
    const int CulDeSacIndex = 5;
    const int DeadEndIndex = 8;
    const int LegacyInputCount = 9;

    public GraphTrafficAttributes() : base(new Nomen("Traffic Attributes", "Assign meta data to various graph elements based on how traffic can move through them.", "Mesh", "Graph", 110))
    { }

    public GraphTrafficAttributes(IReader reader) : base(reader)
    {
      // Visibility flags saved under the older layout are indexed without the two newer inputs, so
      // they are shifted before being applied.
      RestoreLegacyVisibility(reader);
    }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to modify.");
      inputs.AddMetaData("Isolated Nodes", "Xx", "Optional meta data to assign to nodes without edges.", "Nodes", OpenColor.Pink5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Source Nodes", "So", "Optional meta data to assign to nodes which can be left but not entered.", "Nodes", OpenColor.Grape5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Transit Nodes", "Tr", "Optional meta data to assign to nodes which can be both entered and left.", "Nodes", OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Sink Nodes", "Si", "Optional meta data to assign to nodes which can be entered but not left.", "Nodes", OpenColor.Indigo5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Cul-de-sac Nodes", "Cs", "Optional meta data to assign to nodes connected by only a single two-way edge. Layered over the transit node meta data.", "Nodes", OpenColor.Indigo3, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("One-Way Edges", "1W", "Optional meta data to assign to one-way edges.", "Edges", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Two-Way Edges", "2W", "Optional meta data to assign to two-way edges.", "Edges", OpenColor.Cyan5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Dead-end Edges", "De", "Optional meta data to assign to one-way edges which lead into a sink. Layered over the one-way edge meta data.", "Edges", OpenColor.Blue3, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Circuit Edges", "Ci", "Optional meta data to assign to edges that are part of a circuit.", "Edges", OpenColor.Teal5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenMetaData("Spur Edges", "Sp", "Optional meta data to assign to edges that are not part of any circuit.", "Edges", OpenColor.Lime5, Access.Item, Requirement.MayBeMissing);
      // Icon keys are set by index, so they must follow the order of the Add calls above; slot 0
      // is the graph and gets no icon.
      inputs[1].CustomValues.Set("__icon", "NodeIsolated");
      inputs[2].CustomValues.Set("__icon", "NodeSource");
      inputs[3].CustomValues.Set("__icon", "NodeTransit");
      inputs[4].CustomValues.Set("__icon", "NodeSink");
      inputs[5].CustomValues.Set("__icon", "NodeCulDeSac");
      inputs[6].CustomValues.Set("__icon", "EdgeOneWay");
      inputs[7].CustomValues.Set("__icon", "EdgeBothWays");
      inputs[8].CustomValues.Set("__icon", "EdgeDeadEnd");
      inputs[9].CustomValues.Set("__icon", "EdgeCyclical");
      inputs[10].CustomValues.Set("__icon", "EdgeBranch");
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddGraph("Graph", "Gf", "Node-edge graph with modified meta attributes.");
    }

    public override void VariableParameterMaintenance()
    {
      // Only a component with exactly nine inputs is upgraded; any other count, including the
      // current eleven, is left alone, so repeated calls do nothing.
      if (Parameters.InputCount != LegacyInputCount)
        return;

      // The two missing inputs are appended first, landing at slots 9 and 10, and are then moved
      // into place.
      var fixer = new ModularInputAdder(new InputAdder(this));
      fixer.AddHiddenMetaData("Cul-de-sac Nodes", "Cs", "Optional meta data to assign to nodes connected by only a single two-way edge. Layered over the transit node meta data.", "Nodes", OpenColor.Indigo3, Access.Item, Requirement.MayBeMissing);
      fixer.AddHiddenMetaData("Dead-end Edges", "De", "Optional meta data to assign to one-way edges which lead into a sink. Layered over the one-way edge meta data.", "Edges", OpenColor.Blue3, Access.Item, Requirement.MayBeMissing);
      fixer[9].CustomValues.Set("__icon", "NodeCulDeSac");
      fixer[10].CustomValues.Set("__icon", "EdgeDeadEnd");
      // Each entry is the target slot for the input now at that position. Old one-way at 5 moves
      // to 6, two-way at 6 to 7, circuit at 7 to 9 and spur at 8 to 10, while the appended
      // cul-de-sac and dead-end inputs at 9 and 10 move to 5 and 8.
      Parameters.SortInputs(new[] { 0, 1, 2, 3, 4, 6, 7, 9, 10, CulDeSacIndex, DeadEndIndex });
    }

    void RestoreLegacyVisibility(IReader reader)
    {
      if (!reader.HasItem("InputVisibleList"))
        return;

      var legacyVisibility = reader.BooleanArray("InputVisibleList");
      if (legacyVisibility is null || legacyVisibility.Length != LegacyInputCount)
        return;

      for (int oldIndex = 0; oldIndex < legacyVisibility.Length; oldIndex++)
      {
        // Each old index is pushed past the inserted slots in turn: old 4 stays 4, old 5 becomes
        // 6, old 7 becomes 8 and then 9, and old 8 becomes 10. Arrays of any other length were
        // rejected above, since this mapping only fits the legacy layout.
        int newIndex = oldIndex;
        if (newIndex >= CulDeSacIndex)
          newIndex++;
        if (newIndex >= DeadEndIndex)
          newIndex++;

        if (legacyVisibility[oldIndex])
          ModularInputs.Show(newIndex, null);
        else
          ModularInputs.Hide(newIndex, null);
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Graph? graph);
      access.GetItem(1, out MetaData? isolated);
      access.GetItem(2, out MetaData? source);
      access.GetItem(3, out MetaData? transit);
      access.GetItem(4, out MetaData? sink);
      access.GetItem(CulDeSacIndex, out MetaData? culDeSac);
      access.GetItem(6, out MetaData? oneWay);
      access.GetItem(7, out MetaData? bothWay);
      access.GetItem(DeadEndIndex, out MetaData? deadEnd);
      access.GetItem(9, out MetaData? circuit);
      access.GetItem(10, out MetaData? branch);

      // Nodes are rebuilt in their original order, so node indices, and with them the endpoints
      // stored on edges, stay valid.
      var newNodes = new Grasshopper2.Types.Graphs.Node[graph.Nodes.Count];
      var metaList = new MetaDataList();

      // Marks the nodes given sink meta data; the edge loop reads it by endpoint index to find
      // edges leading into a sink.
      var isCulDeSac = new bool[newNodes.Length];
      for (int i = 0; i < newNodes.Length; i++)
      {
        var inDeg = graph.Edges.IncomingCount(i);
        var outDeg = graph.Edges.OutgoingCount(i);
        var bthDeg = graph.Edges.BothWaysCount(i);
        MetaData md = null;
        // The first matching case wins. A node with no edges is isolated. A node with no incoming
        // or two-way edges can only be left, so it is a source. A node with no outgoing or two-way
        // edges can only be entered, so it is a sink. A node touched by a single two-way edge and
        // nothing else gets cul-de-sac data merged over transit data. All other nodes are transit.
        // For example, in 0, out 1, two-way 1 is transit, while in 0, out 0, two-way 1 is a
        // cul-de-sac.
        if (inDeg + outDeg + bthDeg == 0)
          md = isolated;
        else if (inDeg + bthDeg == 0)
          md = source;
        else if (outDeg + bthDeg == 0)
        {
          md = sink;
          isCulDeSac[i] = true;
        }
        else if (inDeg + outDeg == 0 && bthDeg == 1)
          md = MetaData.Merge(MergeBehaviour.Overwrite, transit, culDeSac);
        else
          md = transit;
        var originalNode = graph.Nodes[i];
        // The node's existing attributes are merged with the assigned data using the same
        // Overwrite behaviour that layers cul-de-sac data over transit data.
        md = MetaData.Merge(MergeBehaviour.Overwrite, md, graph.Nodes.Attributes(originalNode.Attributes));
        // Each node gets its own entry in metaList, and the value returned by Add becomes the
        // node's attribute reference into the list handed to the new Nodes collection.
        newNodes[i] = new Grasshopper2.Types.Graphs.Node(originalNode.Location, metaList.Add(md));
      }

      // Each edge starts from its own attributes, and the optional inputs are merged in with Keep.
      // Merge order therefore sets precedence: dead-end data is merged before one-way data,
      // matching the input description that layers it on top.
      var newEdges = new Edge[graph.Edges.Count];
      var edgeMeta = new MetaDataList();
      var cycles = graph.Cycles;
      for (int i = 0; i < newEdges.Length; i++)
      {
        var edge = graph.Edges[i];
        var md = graph.Edges.Attributes(edge.Attributes);
        // Every edge receives either circuit or spur data, depending on whether the graph's cycle
        // analysis places it on a circuit.
        if (cycles.IsCircuitEdge(i))
          md = MetaData.Merge(MergeBehaviour.Keep, md, circuit);
        else
          md = MetaData.Merge(MergeBehaviour.Keep, md, branch);
        if (edge.Bidirectional)
          md = MetaData.Merge(MergeBehaviour.Keep, md, bothWay);
        else
        {
          // A one-way edge whose B endpoint was marked as a sink also receives dead-end data;
          // two-way edges never do.
          if (isCulDeSac[edge.B])
            md = MetaData.Merge(MergeBehaviour.Keep, md, deadEnd);
          md = MetaData.Merge(MergeBehaviour.Keep, md, oneWay);
        }

        // Endpoints and direction are copied unchanged; only the attribute reference is replaced
        // with one into the new edge list.
        newEdges[i] = new Edge(edge.A, edge.B, edge.Bidirectional, edgeMeta.Add(md));
      }

      access.SetItem(0, new Graph(new Nodes(newNodes, metaList.ToArray()), new Edges(newEdges, edgeMeta.ToArray())));
    }
  }
}
