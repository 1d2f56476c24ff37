/*
 * Holds oriented boxes, lets the user pick one or many in Rhino, and draws them through the
 * display bag. Picking many repeats the single-box getter until it stops succeeding. Each accepted
 * box's twelve edges are drawn in a temporary preview, so earlier picks stay visible. All picked
 * boxes are returned as one tree.
 */
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parameters.Pickers;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Threading;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Parameter that holds Rhino box data.
  /// </summary>
  [IoId("00000000-f077-4a25-88fb-76708ff51aa1")]
  [Author("ObleDor")]
  public class BoxParameter : BakeAwareParameter<Box>
  {
    #region constructors
    public BoxParameter() :
      base(new Nomen("Box", "Volumetric box. An oriented box with six perpendicular faces.",
                     "Params", "Geometric", 4, Rank.Normal)) { }

    public BoxParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public BoxParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public BoxParameter(IReader reader)
      : base(reader) { }
    #endregion

    #region properties
    protected override IIcon IconInternal => StandardIcons.Parameters.Box;
    #endregion

    #region methods
    /// <summary>
    /// Returns null when the Rhino getter cannot start or the pick does not succeed.
    /// </summary>
    protected override IPear? PickOneItem()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null;

      if (StandardPickers.GetBox(out var box) == Rhino.Commands.Result.Success)
        return Garden.Pear(box);

      return null;
    }

    protected override ITree? PickManyItems()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null;

      // The preview exists only for the picking loop; the using block disposes it when the loop
      // ends.
      using (var prvw = new CustomDisplay(true))
      {
        var boxes = new List<Box>();
        // The loop ends at the first result that is not Success, for example when the user
        // cancels.
        while (StandardPickers.GetBox(out var box) == Rhino.Commands.Result.Success)
        {
          boxes.Add(box);

          var corners = box.GetCorners();

          // Corners 0–3 and 4–7 each form a closed ring, and four more lines join corner i to
          // corner i+4.
          prvw.AddLine(new Line(corners[0], corners[1]));
          prvw.AddLine(new Line(corners[1], corners[2]));
          prvw.AddLine(new Line(corners[2], corners[3]));
          prvw.AddLine(new Line(corners[3], corners[0]));
          prvw.AddLine(new Line(corners[0], corners[4]));
          prvw.AddLine(new Line(corners[1], corners[5]));
          prvw.AddLine(new Line(corners[2], corners[6]));
          prvw.AddLine(new Line(corners[3], corners[7]));
          prvw.AddLine(new Line(corners[4], corners[5]));
          prvw.AddLine(new Line(corners[5], corners[6]));
          prvw.AddLine(new Line(corners[6], corners[7]));
          prvw.AddLine(new Line(corners[7], corners[4]));

          // Redraws so the new edges show while the next box is being picked.
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
        }

        // With no boxes picked the method falls through to null.
        if (boxes.Count > 0)
          return boxes.TreeFromList();
      }

      return null;
    }

    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<Box> tree, DisplayBag bag, CancellationToken token)
    {
      bag.AddBoxes(tree.AllPears);
    }
    #endregion
  }
}
