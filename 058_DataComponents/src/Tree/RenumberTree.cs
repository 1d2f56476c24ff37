/*
 * Gives every path in a tree a new number, counting upward from a chosen start value. Process
 * reads the tree and the start value, insists that the start arrives as a single value, moves it
 * into the non-negative range, and outputs the tree with its paths renumbered by
 * WithRenumberedPaths.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which increasingly renumbers all data tree paths.</summary>
[IoId("00000000-0b28-4a70-a9d5-ff7d6844fb95")]
[Author("ObleDor")]
public sealed class RenumberTree : Component
{
  /// <inheritdoc />
  public RenumberTree() : base(new Nomen("Renumber Tree", "Modify the topology of a tree by incrementally renumbering all paths.", "Data", "Tree", 10, (Rank)10)) { }

  /// <inheritdoc />
  public RenumberTree(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree to renumber.", Access.Tree);
    // The start value uses tree access, so a whole tree arrives here and GetSingularTreeValue must
    // then extract one value from it.
    inputs.AddInteger("First Path", "Fp", "Start value for renumbering.", Access.Tree).Set(0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Tree", "Tr", "Renumbered tree.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);
    // When a single value cannot be taken from the start input, Process returns without setting
    // any output.
    if (!access.GetSingularTreeValue(1, "first path", out int first))
      return;

    // first is passed by ref so it can be adjusted into the domain 0 to int.MaxValue before it is
    // used.
    access.RectifyDomain(ref first, (0, int.MaxValue), "first path");

    access.SetTree(0, tree.WithRenumberedPaths(first));
  }
}
