/*
 * Flattens the incoming tree at a single path read from the second input, which defaults to
 * Path.Zero.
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
  [IoId("00000000-0c68-49c2-86dd-be1caecaa465")]
  [Author("ObleDor")]
  public sealed class FlattenTree : Component
  {
    public FlattenTree()
      : base(new Nomen("Flatten Tree", "Flatten a tree by moving all its items into a single list.", "Data", "Tree", 20, Rank.Vital))
    {
    }

    public FlattenTree(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Tree", "Tr", "Tree to flatten.", Access.Tree);
      Parameter<Path> flatten = inputs.AddPath("Path", "Pa", "Flattening path.", Access.Tree);
      flatten.Set(new Path[] { Path.Zero });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Flattened tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);

      // When the path input does not yield one single value, nothing is written to the output.
      if (access.GetSingularTreeValue(1, "flattening path", out Path at))
        access.SetTree(0, tree.Flatten(at));
    }
  }
}
