/*
 * Parameter for two-dimensional Point2d values that previews them as points and lets the user set
 * persistent data by picking in Rhino. A single pick takes a 3-d point and converts it with To2d,
 * while a multiple pick goes through the UV point picker. It declares itself drag-aware but never
 * reports a hit, so its points cannot be dragged in the viewport.
 */
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-5c1b-4971-9392-a0a74e1067f1")]
  public class Point2Parameter : BakeAwareParameter<Point2d>, IDragAware
  {
    public Point2Parameter()
      : base(new Nomen("Point 2-d", "A point defined using world Cartesian coordinates in two-dimensional space.", "Params", "Geometric", 0, Rank.Obscure))
    {
    }

    public Point2Parameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public Point2Parameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public Point2Parameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Point2();

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Point2d> tree, PreviewBag bag, CancellationToken token)
    {
      // Both branches add the tree's points, so input, output and unset kinds preview the same.
      if (Kind == Kind.Input || Kind == default)
      {
        var axes = Inputs.Count;
        bag.AddPoints(tree.AllPears);
      }
      else
      {
        bag.AddPoints(tree.AllPears);
      }
    }

    #region IDragAware Members

    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      // Every ray misses here, and hit is left null.
      hit = null;
      return false;
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      return false;
    }

    #endregion

    protected override IPear PickOneItem()
    {
      Point3d pt;
      if (RhinoGet.GetPoint("Pick a point", true, out pt) == Result.Success)
        return Garden.Pear(pt.To2d());
      // A cancelled or failed pick returns null instead of a pear.
      return null;
    }

    protected override ITree PickManyItems()
    {
      if (StandardPickers.GetManyUvPoints(out Tree<Point2d> tree) == Result.Success)
        return tree;

      return null;
    }
  }
}
