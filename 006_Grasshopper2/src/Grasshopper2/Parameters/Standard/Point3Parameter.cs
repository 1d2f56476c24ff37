/*
 * Defines the parameter that holds three-dimensional points. It picks them from Rhino, draws them,
 * and lets the user drag persistent points in the viewport. The hit test walks every persistent
 * leaf and keeps the point closest along the drag ray that lies within the pixel radius. It
 * shrinks the ray's maximum parameter as it goes, so later candidates must be nearer. DragShape
 * then moves the hit point by the motion vector and stores a new persistent tree in place of the
 * old one. Picking needs Editor.BeginRhinoGetter to succeed, and a migrator maps the Grasshopper 1
 * point parameter to a default instance.
 */
using System;
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-5A4A-454A-AFDC-AF1D77FC66E8")]
  [Author("ObleDor")]
  public class Point3Parameter : BakeAwareParameter<Point3d>, IDragAware
  {
    /// <summary>
    /// Unlike the sibling point parameters, this one is ranked Vital.
    /// </summary>
    public Point3Parameter()
      : base(new Nomen("Point", "Three-dimensional point. A point defined by Cartesian coordinates in a flat, three-dimensional space.", "Params", "Geometric", 0, Rank.Vital), Access.Tree) { }

    public Point3Parameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public Point3Parameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public Point3Parameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Point;

    #region Display capabilities and geometry generation

    public override bool DisplayCapable => true;

    /// <summary>
    /// Both paths add all points in the tree, so Kind and input count do not change what is drawn.
    /// </summary>
    protected override void CreateDisplayFromTree(Tree<Point3d> tree, DisplayBag bag, CancellationToken token)
    {
      if (Kind == Kind.Input || Kind == Kind.Floating)
      {
        if (Inputs.Count > 0)
        {
          bag.AddPoints(tree.AllPears);
          return;
        }
      }

      bag.AddPoints(tree.AllPears);
    }

    #endregion

    #region Drag interaction

    BoundingBox IDragAware.DragBounds => DisplayBounds();

    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      // Starts as null so every false return leaves the out value defined.
      hit = null;
      var data = PersistentData;
      // Only persistent (user-set) points can be dragged, so without them there is nothing to hit.
      if (data == null || data.ItemCount == 0)
        return false;

      foreach (var leaf in PersistentData.EnumerateLeaves())
      {
        if (leaf.Pear != null)
        {
          var location = leaf.Pear.Item;

          // Measures, in screen pixels, how far the point is from the ray's end point, and
          // compares that with the point pick radius.
          var pixelDistance = ray.PixelDistance(ray.Ray.To, location);
          if (pixelDistance < ray.PointRadius)
          {
            var loHit = ray.CreateHitAt(this, location, leaf.Site, PointKind.Active);
            // Drops hits behind the ray start or at or beyond the current maximum, so only hits
            // nearer along the ray replace the current one.
            if (loHit.ParameterOnRay < 0.0 || loHit.ParameterOnRay >= ray.MaximumParameter)
              continue;
            hit = loHit;
            // Shrinking the maximum makes the last accepted hit the nearest. For example, points
            // at ray parameters 5 then 3 are both accepted, and the hit ends at 3. A point at 4
            // seen after that would be skipped.
            ray.UpdateMaximum(loHit.ParameterOnRay);
          }
        }
      }

      if (hit == null)
        return false;

      // Hint all locations if we are asked to.
      if (ray.PickMode == DragPickingMode.AllObjects)
      {
        // In AllObjects mode every non-null persistent point is shown as a hint, not just the hit
        // one.
        foreach (var location in data.NonNullItems)
          hit.AddPoints(PointKind.Hinting, location);
      }

      return true;
    }

    /// <summary>
    /// Assumes the hit came from this parameter's HitShape, since it casts the pear at hit.Site to
    /// Pear&lt;Point3d&gt;. A point (1,2,3) dragged by (0,0,1) becomes (1,2,4), and that site is
    /// swapped into a new persistent tree.
    /// </summary>
    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      var pear = (Pear<Point3d>)hit.Tree.Pears[hit.Site];

      pear = pear.WithItem(pear.Item + motion);
      PersistentData = PersistentData.WithSite(hit.Site, pear);

      return true;
    }

    #endregion

    #region Solution Input

    protected override IPear PickOneItem()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      if (RhinoGet.GetPoint("Pick a point", true, out var point) == Result.Success)
        return Garden.Pear(point);

      return default;
    }

    protected override ITree PickManyItems()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      // GetManyPoints returns a tree directly, so no list conversion is needed.
      if (Grasshopper2.Parameters.Pickers.StandardPickers.GetManyPoints(out var constrainedPoints) == Result.Success)
        return constrainedPoints;
      return default;
    }

    /// <summary>
    /// Per its menu text, the constrained points picked here replace all persistent data. No
    /// result, or an unsuccessful getter, gives default.
    /// </summary>
    protected override ITree PickRelatedItems()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      if (StandardPickers.GetConstrainedPoints(out var constrainedPoints) == Result.Success)
        return Garden.TreeFromList(constrainedPoints);
      return default;
    }

    protected override Nomen PickRelatedItemsNomen
      => new Nomen("Set Constrained", "Replace all persistent data with a collection of constrained points.");

    #endregion
  }

  public sealed class Point3ParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new Point3Parameter();
  }
}
