/*
 * Shortens the paths of a data tree by removing the elements that all of its paths share. Process
 * reads the tree and an alignment choice, which tells how paths of different lengths are lined up
 * before comparing, and outputs the tree produced by WithSimplifiedPaths.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which simplifies the topology of data trees.</summary>
[IoId("00000000-b818-466e-b205-1992ee534430")]
[Author("ObleDor")]
public sealed class SimplifyTree : Component
{
  /// <inheritdoc />
  public SimplifyTree() : base(new Nomen("Simplify Tree", "Simplify the topology of a tree by removing the elements shared by all paths.", "Data", "Tree", 10, (Rank)10)) { }

  /// <inheritdoc />
  public SimplifyTree(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree to simplify.", Access.Tree);
    // Alignment defaults to Leading and only matters when the tree's paths differ in length.
    inputs.AddEnum("Alignment", "Al", "Path alignment in case of differently sized paths.", PathAlignment.Leading);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Tree", "Tr", "Simplified tree.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);
    access.GetItem(1, out PathAlignment alignment);

    // The whole simplification happens in WithSimplifiedPaths; this component only passes the tree
    // and the alignment to it.
    access.SetTree(0, tree.WithSimplifiedPaths(alignment));
  }
}
