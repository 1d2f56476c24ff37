/*
 * Defines a parameter for tubes that can be picked in Rhino singly or repeatedly, and draws stored
 * tubes through the display bag's tube routine. The multi-pick collects every tube into a single
 * branch at Path.Zero.
 */
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-c204-439a-b421-82672a6e0d65"), Author("JaneRoe")]
public class TubeParameter : BakeAwareParameter<Tube>
{
  public TubeParameter() : base(new("Tube", "Tube. An oriented tubular surface. Tubes can represent cylinders, cones, and truncated cones, all with or without walls.", "Params", "Geometric", 4, Rank.Obscure, null), Access.Tree) { }

  public TubeParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
  public TubeParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

  #region Serialisation

  public TubeParameter(IReader reader) : base(reader) { }

  #endregion

  protected override IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Tube;

  protected override IPear? PickOneItem()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetTube(out var tube) == Result.Success)
      return Garden.Pear(tube);

    return default;
  }

  protected override ITree? PickManyItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    var tree = Garden.TreeEmpty<Tube>();
    // Picking repeats until a pick does not succeed, such as a cancel. Tubes picked before that
    // are kept, and Add's result is reassigned each time.
    while (StandardPickers.GetTube(out var tube) == Result.Success)
      tree = tree.Add(Path.Zero, tube);

    // If not a single tube was picked, default (null) is returned instead of an empty tree.
    if (tree.LeafCount > 0)
      return tree;

    return default;
  }

  public override bool DisplayCapable => true;

  protected override void CreateDisplayFromTree(Tree<Tube> tree, DisplayBag bag, CancellationToken token = default)
  {
    bag.AddTubes(tree.AllPears);
  }
}
