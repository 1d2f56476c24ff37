/*
 * Tube parameter that can bake, previews its values as tubes, and lets the user pick one tube or a
 * series of tubes in Rhino. Picking many repeats the single-tube picker until it stops succeeding,
 * collecting every tube on the zero path.
 */
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

using Types = Grasshopper.Types;
using Pickers = Grasshopper.Parameters.Pickers;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-c204-439a-b421-82672a6e0d65")]
  public class TubeParameter : BakeAwareParameter<Types.Shapes.Tube>
  {
    public TubeParameter()
     : base(
      new Nomen("Tube", "Tube. An oriented tubular surface in three-dimensional space. Tubes can represent cylinders, cones, and truncated cones, all with or without walls.",
        "Params",
        "Geometric",
        4,
        Rank.Obscure)
    )
    { }

    public TubeParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TubeParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    public TubeParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Tube();
    #endregion

    #region Picking
    protected override IPear PickOneItem()
    {
      if (Pickers.StandardPickers.GetTube(out var tube) == Result.Success)
        return Garden.Pear(tube);
      else
        return null;
    }

    protected override ITree PickManyItems()
    {
      // If a Rhino get is already in progress on the active document, no new picking loop is
      // started.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
        return null;

      var tree = Garden.TreeEmpty<Types.Shapes.Tube>();
      // Each successful pick adds one tube, and the first cancel or failure ends the loop. For
      // example, three picks followed by Escape give three items under Path.Zero.
      while (Pickers.StandardPickers.GetTube(out var tube) == Result.Success)
        tree = tree.Add(Path.Zero, tube);

      // Ending before any successful pick leaves the tree empty, which is returned as null, the
      // same as a failed single pick.
      if (tree.LeafCount > 0)
        return tree;
      else
        return null;
    }
    #endregion

    #region Compute
    public override bool PreviewCapable => true;
    protected override void CreatePreviewFromTree(Tree<Types.Shapes.Tube> tree, PreviewBag bag, CancellationToken token)
    {
      bag.AddTubes(tree.AllPears);
    }
    #endregion
  }
}
