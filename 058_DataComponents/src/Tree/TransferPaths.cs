/*
 * Puts the paths of a guide tree onto the twigs of another tree, matching them by position.
 * Process reads both trees and requires them to have the same path count. If they match and are
 * not empty, it outputs the first tree with its twigs relabeled by the guide's paths.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which transfers branches from one tree to another.</summary>
[IoId("00000000-3651-4f83-9a50-a61153594e2f")]
[Author("ObleDor")]
public sealed class TransferPaths : Component
{
  /// <inheritdoc />
  public TransferPaths() : base(new Nomen("Transfer Paths", "Transfer paths from one tree to another.", "Data", "Tree", 20, (Rank)10)) { }

  /// <inheritdoc />
  public TransferPaths(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree to modify.", Access.Tree);
    inputs.AddGeneric("Guide", "Gd", "Tree whose paths to transfer.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Tree", "Tr", "Modified tree.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);
    access.GetITree(1, out ITree guide);

    // Paths are matched by position, not by value, so both trees need the same count.
    if (tree.PathCount != guide.PathCount)
    {
      access.AddError
      (
        $"The '{access.NameIn(0)}' and '{access.NameIn(1)}' inputs are mismatched.",
        "For a successful path transfer operation, the input and the guide tree must have the same number of paths."
      );
      return;
    }

    // Two empty trees pass the count check, but Process returns here without setting an output.
    if (tree.PathCount == 0)
      return;

    // The twig at position i gets guide path i, whatever path it held before.
    access.SetTree(0, tree.WithPaths(guide.Paths));
  }
}
