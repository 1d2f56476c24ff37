/*
 * Grafts the input tree so that each value moves into its own list, delegating all the work to
 * Graft on the tree. Nothing else is configurable.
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
  [IoId("00000000-8471-4f10-bc34-1ae10041e8b4")]
  [Author("ObleDor")]
  public sealed class GraftTree : Component
  {
    public GraftTree()
      : base(new Nomen("Graft Tree", "Graft a tree by moving each value into its own list.", "Data", "Tree", 20, Rank.Vital))
    {
    }

    public GraftTree(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Tree", "Tr", "Tree to graft.", Access.Tree);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Grafted tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);
      // Any tree, including an empty one, is passed straight to Graft.
      access.SetTree(0, tree.Graft());
    }
  }
}
