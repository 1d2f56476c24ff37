using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data {
  internal sealed class StencilForTrees : Stencil {
    private readonly ITree[] _trees;

    public StencilForTrees(Paths paths) : base(paths) {
      // Unset entries stay null and are passed to the merge as they are.
      _trees = new ITree[paths.Count];
    }

    public override Access StencilAccess => Access.Tree;

    /// <summary>
    /// Sets an individual tree.
    /// </summary>
    public override void SetTree(int pathIndex, ITree tree) {
      _trees[pathIndex] = tree;
    }

    /// <summary>
    /// Converts the stencil to a tree.
    /// </summary>
    public override ITree ToTree() {
      return Garden.MergeITrees(_trees);
    }
  }
}
