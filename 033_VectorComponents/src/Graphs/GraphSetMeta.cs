using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Graphs;

/// <summary>
///   <para>Assign meta data to a graph's nodes and/or edges.</para>
/// </summary>
[IoId("00000000-4f48-4eae-a90c-585b9c791fe6")]
[Author("ObleDor")]
public sealed class GraphSetMeta : Component, IPinCushion
{
  /// <summary>   Default constructor.  </summary>
  public GraphSetMeta()
      : base(new Nomen("Graph Set Attributes", "Assign meta data attributes to the nodes and edges of a graph.",
                       "Mesh", "Graph", 110, (Rank)10))
  {
  }

  /// <summary>   Deserialization constructor.  </summary>
  public GraphSetMeta(IReader reader) : base(reader) { }

  /// <summary>   Register all input parameters for this component with Grasshopper.  </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGraph("Graph", "Gf", "Graph to assign meta data to.");
    inputs.AddMetaData("Node Data", "Mn", "Optional meta data to assign to nodes.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddMetaData("Edge Data", "Me", "Optional meta data to assign to edges.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddEnum("Assign Method", "Mt", "Meta data assignment behaviour.", GraphMetaOverwrite.Hard);
  }

  /// <summary>   Register all inputs output for this component with Grasshopper.  </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGraph("Graph", "Gf", "Graph with modified meta data.");
  }

  /// <summary>   Container of all pins we support on our parameters.  We support the absolute tolerance. </summary>
  public IEnumerable<Guid> SupportedPins
  {
    get { yield return AbsoluteTolerancePin.Id; }
  }

  /// <summary>   This is the method that actually does the work.  </summary>
  /// <param name="access"> The IDataAccess object can be used to retrieve data from input
  ///                       parameters and store data into output parameters.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Graph g);
    access.GetTwig(1, out Twig<MetaData>? nodes);
    access.GetTwig(2, out Twig<MetaData>? edges);
    access.GetItem(3, out GraphMetaOverwrite mt);

    // Modify Graph
    Node[] newNodes = new Node[g.Nodes.Count];
    // Attributes are rebuilt into a fresh list and each node's index is replaced with the index
    // that Add returns, so the old attribute table is never reused.
    MetaDataList nodeAttributes = new();
    for (int n = 0; n < g.Nodes.Count; n++)
    {
      int attributes = g.Nodes[n].Attributes;
      MetaData origData = g.Nodes.Attributes(attributes);
      // The node data is matched to nodes by index.
      MetaData newData = MetaAt(nodes, n);
      MetaData? toAssign = null;
      // Full discards existing data. Hard passes the new data first and Soft passes the original
      // first, so the two modes differ only in which side the merge favours.
      switch (mt)
      {
        case GraphMetaOverwrite.Full: toAssign = newData; break;
        case GraphMetaOverwrite.Hard: toAssign = MetaData.Merge(MergeBehaviour.Keep, newData, origData); break;
        case GraphMetaOverwrite.Soft: toAssign = MetaData.Merge(MergeBehaviour.Keep, origData, newData); break;
      }

      // An enum value outside the three cases leaves toAssign null, and null is added as it
      // stands.
      attributes = nodeAttributes.Add(toAssign);
      newNodes[n] = g.Nodes[n].WithAttributes(attributes);
    }

    // Edges follow the same scheme as nodes, with their own separate attribute list.
    Edge[] newEdges = new Edge[g.Edges.Count];
    MetaDataList edgeAttributes = new();
    for (int e = 0; e < g.Edges.Count; e++)
    {
      int attributes = g.Edges[e].Attributes;
      MetaData origData = g.Edges.Attributes(attributes);
      MetaData newData = MetaAt(edges, e);
      MetaData? toAssign = null;
      switch (mt)
      {
        case GraphMetaOverwrite.Full: toAssign = newData; break;
        case GraphMetaOverwrite.Hard: toAssign = MetaData.Merge(MergeBehaviour.Keep, newData, origData); break;
        case GraphMetaOverwrite.Soft: toAssign = MetaData.Merge(MergeBehaviour.Keep, origData, newData); break;
      }

      attributes = edgeAttributes.Add(toAssign);
      newEdges[e] = g.Edges[e].WithAttributes(attributes);
    }

    var nNodes = new Nodes(newNodes, nodeAttributes.ToArray());
    var nEdges = new Edges(newEdges, edgeAttributes.ToArray());

    access.SetItem(0, new Graph(nNodes, nEdges));
  }

  /// <summary>
  /// Missing or empty input yields empty metadata. Indices past the end reuse the last item, so a
  /// single item applies to every element. Example: with 3 items, index 7 reads item 2.
  /// </summary>
  private static MetaData MetaAt(Twig<MetaData>? twig, int index)
  {
    if (twig is null || twig.LeafCount == 0)
      return MetaData.Empty;
    // A null item becomes empty metadata.
    return twig.ItemAt(Math.Min(index, twig.LeafCount - 1)) ?? MetaData.Empty;
  }
}
