/*
 * Parameter for three-dimensional points that previews them, picks them in Rhino (one, many, or
 * constrained through the Set Constrained menu) and lets the user drag persistent points in the
 * viewport. Dragging is a two-step exchange: HitShape finds the point under the mouse that is
 * nearest along the ray and records its tree site, then DragShape offsets the point at that site
 * and writes a new tree back to PersistentData.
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
  [IoId("00000000-5A4A-454A-AFDC-AF1D77FC66E8")]
  public class Point3Parameter : BakeAwareParameter<Point3d>, IDragAware
  {
    public Point3Parameter()
      : base(new Nomen("Point", "Point. A point defined using world Cartesian coordinates in three-dimensional space.", "Params", "Geometric", 0, Rank.Vital))
    {
    }

    public Point3Parameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public Point3Parameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public Point3Parameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Point();

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Point3d> tree, PreviewBag bag, CancellationToken token)
    {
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
      // Default values
      hit = null;

      // If there are no points, this is a miss.
      Tree<Point3d> tree = this.PersistentData;
      if (tree == null || tree.ItemCount == 0)
        return false;

      // Iterate all points on the ray
      foreach (Leaf<Point3d> leaf in PersistentData.EnumerateLeaves())
      {
        if (leaf.Pear.IsEmpty) continue; // Skip over null values.

        Point3d pt = leaf.Pear.Item;

        // We always use the ray end (the mouse position) because it's the ray start sometimes too.
        double pixels_to_point = ray.PixelDistance(ray.Ray.To, pt);
        // A point counts when it lies within PointRadius pixels of the mouse; among those, the
        // ParameterOnRay check and UpdateMaximum keep only the one closest along the ray, since
        // each later hit must beat the lowered maximum.
        if (pixels_to_point < ray.PointRadius)
        {
          DragHit pointhit = ray.CreateHitAt(this, pt, leaf.Site, null);
          if (pointhit.ParameterOnRay >= 0.0 && pointhit.ParameterOnRay < ray.MaximumParameter)
          {
            hit = pointhit;
            ray.UpdateMaximum(pointhit.ParameterOnRay);
          }
        }
      }

      if (hit is null)
        return false;

      // In AllObjects mode every non-null persistent point is added as a drag shape, otherwise
      // only the hit point.
      if (ray.PickMode == DragPickingMode.AllObjects)
      {
        foreach (var p in tree.NonNullItems)
          hit.AddShapes(p);
      }
      else
      {
        hit.AddShapes(hit.PointOnShape);
      }

      return true;
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      // Example: a point at (1,2,3) dragged by motion (0,0,5) is stored back as (1,2,8) at the
      // same site.
      var pear = hit.Tree.Pears[hit.Site] as Pear<Point3d>;
      pear = pear.WithItem(pear.Item + motion);
      PersistentData = PersistentData.WithSite(hit.Site, pear);
      return true;
    }

    #endregion

    protected override IPear PickOneItem()
    {
      // No pick starts while another Rhino get is already running; null then means nothing was
      // picked.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc)) return null;
      Point3d pt;
      if (RhinoGet.GetPoint("Pick a point", true, out pt) == Result.Success)
        return Garden.Pear(pt);
      return null;
    }

    protected override ITree PickManyItems()
    {
      if (StandardPickers.GetManyPoints(out var tree) == Result.Success)
        return tree;

      return null;
    }

    protected override ITree PickRelatedItems()
    {
      // Constrained points arrive as a list and are turned into a tree with Garden.TreeFromList.
      if (StandardPickers.GetConstrainedPoints(out var points) == Result.Success)
        return Garden.TreeFromList(points);

      return null;
    }

    protected override Nomen PickRelatedItemsNomen
      => new Nomen("Set Constrained", "Replace all persistent data with a collection of constrained points.");
  }
}
