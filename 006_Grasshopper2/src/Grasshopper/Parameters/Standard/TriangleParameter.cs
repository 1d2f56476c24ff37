/*
 * Triangle parameter that can bake, draws its values as curves in the preview, and lets the user
 * set persistent data by picking one triangle, several triangles or a strip of connected triangles
 * in Rhino. Each pick method returns null whenever the picker does not report success.
 */
using System.Threading;
using Rhino.Commands;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

using Types = Grasshopper.Types;
using Pickers = Grasshopper.Parameters.Pickers;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-9f29-485c-83e0-10da93234eb4")]
  public class TriangleParameter : BakeAwareParameter<Types.Shapes.Triangle>
  {
    public TriangleParameter()
     : base(
      new Nomen("Triangle", "Triangle. A closed curve containing three linear segments connecting three points.",
        "Params",
        "Geometric",
        2,
        Rank.Obscure))
    { }

    public TriangleParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TriangleParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    public TriangleParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Triangle();
    #endregion

    #region Picking
    protected override IPear PickOneItem()
    {
      // The three prompts are passed in click order: base start, base end, then the third point.
      if (Pickers.StandardPickers.GetTriangle(out var triangle, "Start of triangle base", "End of triangle base", "Third point of triangle") == Result.Success)
        return Garden.Pear(triangle);
      else
        return null;
    }

    protected override ITree PickManyItems()
    {
      // Several picked triangles are wrapped in a tree built from the list, rather than in a
      // single pear.
      if (Pickers.StandardPickers.GetTriangles(out var triangles) == Result.Success)
        return Garden.TreeFromList(triangles);
      else
        return null;
    }

    protected override ITree PickRelatedItems()
    {
      // A strip is also returned as a flat list tree. The menu text for this option comes from
      // PickRelatedItemsNomen below.
      if (Pickers.StandardPickers.GetTriangleStrip(out var strip) == Result.Success)
        return Garden.TreeFromList(strip);
      else
        return null;
    }

    protected override UI.Nomen PickRelatedItemsNomen =>
      new UI.Nomen("Set Strips", "Replace all persistent data with a strip of consecutive triangles.");
    #endregion

    #region Compute
    public override bool PreviewCapable => true;
    protected override void CreatePreviewFromTree(Tree<Types.Shapes.Triangle> tree, PreviewBag bag, CancellationToken token)
    {
      // Triangles go to the curve preview, so each one draws as a closed three-segment curve.
      bag.AddCurves(tree.AllPears);
    }
    #endregion
  }
}
