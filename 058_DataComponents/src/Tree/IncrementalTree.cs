/*
 * Simplifies the input tree's topology by rewriting its paths through WithIncrementalPaths, so
 * that path discontinuities restart at zero. The rewritten tree is the only output.
 */
using DataComponents.Tree;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree
{
  // The IO attribute guarantees this component's data will remain usable in the future.
  [IoId("00000000-196f-4094-86a9-c537ea2715d7")]
  [Author("ObleDor")]
  public sealed class IncrementalTree : Component
  {
    public IncrementalTree()
      : base(new Nomen("Incremental Tree", "Simplify the topology of a tree by restarting all path discontinuities at zero.", "Data", "Tree", 10, Rank.Obscure))
    {
    }

    public IncrementalTree(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Tree", "Tr", "Tree to simplify.", Access.Tree);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Simplified, incremental tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);
      // The whole tree goes to WithIncrementalPaths unchecked; there is no special case for an
      // empty tree.
      access.SetTree(0, tree.WithIncrementalPaths());
    }
  }
}
