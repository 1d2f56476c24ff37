using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using System.Linq;

namespace Grasshopper2.Data {
  internal sealed class StencilForTwigs : Stencil {
    private readonly ITwig[] _twigs;

    public StencilForTwigs(Paths paths) : base(paths) {
      // Every twig starts null, so an unset twig index is handed to the tree builder as null.
      _twigs = ArrayEx.Create((ITwig)null, _paths.Count);
    }

    public override Access StencilAccess => Access.Twig;

    /// <summary>
    /// Sets an individual branch in this tree.
    /// </summary>
    public override void SetTwig(int twigIndex, ITwig twig) {
      // A null twig is stored as an empty twig, which keeps its path in the output tree.
      _twigs[twigIndex] = twig ?? Garden.ITwigEmpty();
    }

    /// <summary>
    /// Converts the stencil to a tree.
    /// </summary>
    public override ITree ToTree() {
      return Garden.ITreeFromITwigs(_paths, _twigs);
    }
  }
}
