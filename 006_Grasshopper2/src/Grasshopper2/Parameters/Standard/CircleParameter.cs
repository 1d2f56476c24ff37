using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Threading;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Standard parameter for circle values.
  /// </summary>
  [IoId("00000000-2AFF-4E42-A622-B86D1D4D2CD9")]
  [Author("ObleDor")]
  public class CircleParameter : BakeAwareParameter<Circle>, IDragAware
  {
    /// <summary>
    /// Initializes a new <see cref="CircleParameter"/> with default settings.
    /// </summary>
    public CircleParameter()
      : base(new Nomen(StandardNames.Circle, "Circle. An oriented circle in three-dimensional space.", StandardCategories.Params, StandardCategories.Geometric, 3), Access.Tree)
    { }

    /// <summary>
    /// Initializes a new <see cref="CircleParameter"/> with a specified name and access.
    /// </summary>
    /// <param name="nomen">Instance naming parameters.</param>
    /// <param name="access">Value collection type.</param>
    public CircleParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    { }

    /// <summary>
    /// Initializes a new <see cref="CircleParameter"/> with a specified name and access.
    /// </summary>
    public CircleParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="CircleParameter"/> class with the information located in a specified reader.
    /// </summary>
    /// <param name="reader">Reader object containing construction information.</param>
    public CircleParameter(IReader reader)
      : base(reader)
    { }

    #region framework

    /// <inheritdoc/>
    protected override IIcon IconInternal => StandardIcons.Parameters.Circle;

    /// <inheritdoc/>
    protected override IPear PickOneItem()
    {
      // If the Rhino getter cannot start, no pick happens and null is returned. A cancelled or
      // failed pick also returns null.
      if (!Editor.BeginRhinoGetter(null))
        return null!;

      Result result = StandardPickers.GetCircle(out Circle circle);
      if (result == Result.Success)
        return Garden.Pear(circle, null);

      return null!;
    }

    /// <inheritdoc/>
    protected override ITree PickManyItems()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null!;

      // Only a successful pick produces a tree. Any other result returns null, the same as when
      // the getter does not start.
      Result result = StandardPickers.GetCircles(out Circle[] circles);
      if (result == Result.Success)
        return Garden.TreeFromList(circles);

      return null!;
    }

    /// <inheritdoc/>
    protected override ITree PickRelatedItems()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null!;

      Result result = StandardPickers.GetRelatedCircles(out Circle[] circles);
      if (result == Result.Success)
        return Garden.TreeFromList(circles);

      return null!;
    }

    /// <inheritdoc/>
    protected override Nomen PickRelatedItemsNomen => new Nomen("Set Related", "Replace all persistent data with a collection of related circles.");
    #endregion

    #region display
    /// <inheritdoc/>
    public override bool DisplayCapable => true;

    /// <inheritdoc/>
    protected override void CreateDisplayFromTree(Tree<Circle> tree, DisplayBag bag, CancellationToken token)
    {
      // Add all curves directly to the bag.
      bag.AddCurves(tree.AllPears);
    }
    #endregion

    #region dragging

    /// <inheritdoc/>
    BoundingBox IDragAware.DragBounds => DisplayBounds();

    /// <inheritdoc/>
    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      // The hit stays null unless some circle passes within CurveRadius pixels of the ray, in
      // front of the current ray maximum.
      hit = null!;

      // Prohibit interaction if no (valid) persistent data exists.
      var tree = PersistentData;
      if (tree is null || tree.ItemCount == 0)
        return false;

      // Find the closest hit across all circles.
      foreach (Leaf<Circle> leaf in PersistentData.EnumerateLeaves())
      {
        // Null pears are skipped, so empty leaves can never be hit.
        if (leaf.Pear is null) continue;
        var circle = leaf.Pear.Item;

        // Intersect the ray with the circle's plane.
        if (Intersection.LinePlane(ray.Ray, circle.Plane, out double rayParameter))
        {
          // The ray meets the circle plane at ptRay. The nearest point on the circle to it is then
          // compared in screen pixels rather than model units.
          var ptRay = ray.Ray.PointAt(rayParameter);
          if (circle.ClosestParameter(ptRay, out double crvParameter))
          {
            var ptOnShape = circle.PointAt(crvParameter);
            var pixelDistance = ray.PixelDistance(ptRay, ptOnShape);
            if (pixelDistance < ray.CurveRadius)
            {
              // Create the new hit.
              var subHit = ray.CreateHitAt(this, ptOnShape, leaf.Site);

              // Determine if this is the closest hit so far.
              if (subHit.ParameterOnRay >= 0 && subHit.ParameterOnRay < ray.MaximumParameter)
              {
                // Lowering the ray maximum forces later circles to be hit nearer the ray origin,
                // so the hit left after the loop is the closest one.
                hit = subHit;
                ray.UpdateMaximum(subHit.ParameterOnRay);
              }
            }
          }
        }
      }
      if (hit is null)
        return false;

      // Mark the hit based on the current picking mode.
      switch (ray.PickMode)
      {
        // If the intersection occurred within a single object...
        case DragPickingMode.OneObject:
          {
            // PointAt(0) is the tip handle. A grab within PointRadius of it tags the hit so that
            // DragShape changes the radius instead of moving the circle.
            var circle = tree.Items[hit.Site];
            var circle_pt = circle.PointAt(0);
            if (ray.PixelDistance(circle_pt, hit.PointOnRay) <= ray.PointRadius)
            {
              // Tag the hit with info about the 'tip' object.
              hit.Tag = 1;

              // Mark the tip location and draw a guiding line.
              hit.AddPoints(PointKind.Active, circle_pt!);
              hit.AddCurves(PointKind.Hinting, new Line(circle.Center, circle_pt!));
            }
            else
            {
              // Mark the grasp location.
              hit.AddPoints(PointKind.Hinting, circle_pt!);
            }

            // Mark the pieces being touched.
            hit.AddCurves(PointKind.Active,new ArcCurve(circle));
            break;
          }

        // If the intersection occurred anywhere...
        case DragPickingMode.AllObjects:
          foreach (var item in tree.NonNullItems)
            hit.AddCurves(PointKind.Active, new ArcCurve(item));
          break;

        // If the intersection occurred within a grasped sub-object...
        case DragPickingMode.SubObject:
          {
            // A sub-object grab is always tagged as a tip grab, so dragging it resizes the circle.
            hit.Tag = 1;
            var circle = tree.Items[hit.Site];

            // Mark the pieces being touched.
            hit.AddPoints(PointKind.Active, hit.PointOnShape);
            hit.AddPoints(PointKind.Hinting, circle.Center);
            hit.AddCurves(PointKind.Hinting, new Line(circle.Center, hit.PointOnShape));
            hit.AddCurves(PointKind.Active, new ArcCurve(circle));
            break;
          }
      }
      return true;
    }

    /// <inheritdoc/>
    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      // Update in-place persistent data.
      var pear = (Pear<Circle>)hit.Tree.Pears[hit.Site]!;
      var circle = pear.Item;

      // If the tip was grasped, modify the circle instead of just translating it.
      if (hit.Tag is int tag && tag == 1) // See `hit.Tag = 1` in `HitShape`
      {
        // The new radius is the distance from the centre to the dragged point projected onto the
        // circle plane. For example, with the centre at the origin on the XY plane, a grab at
        // (5,0,0) and a motion of (1,0,2), the point projects to (6,0,0) and the radius becomes 6.
        var ptFrom = hit.PointOnShape + motion;
        var ptTo = circle.Plane.ClosestPoint(ptFrom);
        circle.Radius = circle.Center.DistanceTo(ptTo);
      }
      else
      {
        // Without the tip tag, the whole circle moves by motion and keeps its radius.
        circle.Transform(Transform.Translation(motion));
      }
      // Circle is a struct, so the edits above change only a local copy. They must be written back
      // through WithItem and WithSite to reach the persistent data.
      pear = pear.WithItem(circle);
      PersistentData = PersistentData.WithSite(hit.Site, pear);
      return true;
    }
    #endregion
  }
}
