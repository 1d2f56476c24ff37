/*
 * Parameter for oriented Rectangle3d values that previews them as curves, can be baked, and offers
 * three Rhino pickers: one rectangle, a sequence of rectangles, or a grid of adjacent rectangles
 * through the Set Grid menu. Multiple picking loops until the user stops, drawing each accepted
 * rectangle as a temporary outline.
 */
using System.Collections.Generic;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-74C1-4D72-A0B1-5676775BA6B4")]
  public class RectangleParameter : BakeAwareParameter<Rectangle3d>
  {
    public RectangleParameter()
      : base(new Nomen("Rectangle", "Rectangle. An oriented rectangular curve in three-dimensional space.", "Params", "Geometric", 2, Rank.Normal))
    {
    }

    public RectangleParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public RectangleParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public RectangleParameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Rectangle();

    protected override IPear PickOneItem()
    {
      if (StandardPickers.GetRectangle(out Rectangle3d rectangle) == Result.Success)
        return Garden.Pear(rectangle);

      return null;
    }

    protected override ITree PickManyItems()
    {
      // Returns null without prompting when a Rhino get is already active.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc)) return null;
      // The CustomDisplay outlines earlier rectangles while later ones are picked and is disposed
      // when the loop ends.
      using (var preview = new CustomDisplay(true))
      {
        var rectangles = new List<Rectangle3d>();
        while (true)
        {
          // Each round redraws the document so the outlines just added show before the next
          // prompt.
          RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
          // Any non-success result, such as a cancel, ends the loop and keeps what was picked so
          // far.
          if (StandardPickers.GetRectangle(out Rectangle3d rectangle) != Result.Success) break;
          rectangles.Add(rectangle);

          preview.AddLine(new Line(rectangle.Corner(0), rectangle.Corner(1)));
          preview.AddLine(new Line(rectangle.Corner(1), rectangle.Corner(2)));
          preview.AddLine(new Line(rectangle.Corner(2), rectangle.Corner(3)));
          preview.AddLine(new Line(rectangle.Corner(3), rectangle.Corner(0)));
        }
        // An empty session yields null rather than an empty tree.
        if (rectangles.Count > 0) return Garden.TreeFromList(rectangles);
        return null;
      }
    }

    protected override ITree PickRelatedItems()
    {
      // Adjacent rectangles arrive as an array and become a tree through Garden.TreeFromList.
      if (StandardPickers.GetAdjacentRectangles(out Rectangle3d[] rectangles) == Result.Success)
        return Garden.TreeFromList(rectangles);

      return null;
    }

    protected override Nomen PickRelatedItemsNomen
      => new Nomen("Set Grid", "Replace all persistent data with a patchwork of adjacent rectangles.");

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Rectangle3d> tree, PreviewBag bag, CancellationToken token)
    {
      bag.AddCurves(tree.AllPears);
    }
  }
}
