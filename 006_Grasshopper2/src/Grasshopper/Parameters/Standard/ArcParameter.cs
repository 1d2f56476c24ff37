/*
 * Defines the arc parameter. It can bake, draws its arcs as preview curves, picks one or many arcs
 * from the Rhino viewport, and lets arcs be edited by dragging. Dragging takes two steps. HitShape
 * finds the nearest persistent arc under the drag ray and records in hit.Tag which handle was
 * grabbed. DragShape then uses that tag to change the radius, move an endpoint or translate the
 * arc, and writes the result back into PersistentData at the hit site.
 */
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Parameters.Standard {
  [IoId ("00000000-e2ec-4f7b-91d0-2018eba07e1a")]
  public class ArcParameter : BakeAwareParameter<Arc>, IDragAware {

    public ArcParameter () : base (
      new Nomen ("Arc", "Circular arc. Arcs are subsets of circles defined by start and sweep angles.",
        "Params", "Geometric", 3, Rank.Obscure)) { }

    public ArcParameter (Nomen nomen, Access access = Access.Tree) : base (nomen, access) { }

    public ArcParameter (string name, string userName, string info, Access access = Access.Tree)
      : base (name, userName, info, access) { }

    public ArcParameter (IReader reader) : base (reader) { }
   

    protected override IIcon IconInternal => StandardIcons.Parameters.Arc ();

    /// <summary>
    /// A pick that does not succeed returns null and adds nothing.
    /// </summary>
    protected override IPear PickOneItem () {
      var result = StandardPickers.GetArc (out Arc value);

      if (result == Result.Success)
        return Garden.Pear (value, null);

      return null;
    }
    protected override ITree PickManyItems () {
      var result = StandardPickers.GetArcs (out Arc[] value);

      if (result == Result.Success)
        return Garden.TreeFromList (value, null, null);

      return null;
    }

    public override bool PreviewCapable => true;
    protected override void CreatePreviewFromTree (Tree<Arc> tree, PreviewBag bag, CancellationToken token) {
      bag.AddCurves (tree.AllPears);
    }

    /// <summary>
    /// Hit-tests only persistent data, not computed results.
    /// </summary>
    bool IDragAware.HitShape (DragRay ray, out DragHit hit) {

      hit = null;

      var tree = PersistentData;
      if (tree == null || tree.ItemCount == 0)
        return false;

      foreach (var leaf in PersistentData.EnumerateLeaves ()) {

        if (!leaf.Pear.IsEmpty) {

          var arc = leaf.Pear.Item;
          // Arcs whose plane the ray does not cross, such as a ray parallel to the plane, are
          // skipped.
          if (!Intersection.LinePlane (ray.Ray, arc.Plane, out double rayParameter))
            continue;

          var pointOnRay = ray.Ray.PointAt (rayParameter);

          // Projects the ray's crossing point onto the arc and accepts it when the screen gap is
          // under CurveRadius pixels.
          rayParameter = arc.ClosestParameter (pointOnRay);
          var pointOnArc = arc.PointAt (rayParameter);

          if (ray.PixelDistance (pointOnRay, pointOnArc) < ray.CurveRadius) {
            var hitNew = ray.CreateHitAt (this, pointOnArc, leaf.Site);
            if (hitNew.ParameterOnRay < 0 || hitNew.ParameterOnRay >= ray.MaximumParameter)
              continue;

            hit = hitNew;
            // Lowering the ray maximum means a later arc replaces this hit only if it lies closer
            // along the ray, so the nearest arc wins.
            ray.UpdateMaximum (hitNew.ParameterOnRay);
          }
        }
      }

      if (hit == null)
        return false;

      switch (ray.PickMode) {
        // The whole-object modes do not assign Tag.
        case DragPickingMode.OneObject:
          hit.AddShapes (new ArcCurve (tree.Items[hit.Site]));
          break;
        case DragPickingMode.AllObjects:
          foreach (var arc in tree.NonNullItems)
            hit.AddShapes (new ArcCurve (arc));
          break;
        case DragPickingMode.SubObject:
          var a = tree.Items[hit.Site];
          double distanceToStart = ray.PixelDistance (a.StartPoint, hit.PointOnRay);
          double distanceToEnd = ray.PixelDistance (a.EndPoint, hit.PointOnRay);

          // Tag 1 is the radius handle, used when the pointer is near both endpoints or neither of
          // them. For example, a tiny arc with both ends within PointRadius gets the radius
          // handle, since choosing one end would be ambiguous.
          if (distanceToStart <= ray.PointRadius && distanceToEnd <= ray.PointRadius
            || distanceToStart > ray.PointRadius && distanceToEnd > ray.PointRadius) {
            hit.Tag = 1;
            hit.AddShapes (a.Center);
            hit.AddShapes (new Line (a.Center, hit.PointOnShape));
            hit.AddShapes (new ArcCurve (a));
          }
          else if (distanceToStart <= ray.PointRadius) {
            hit.Tag = 2;
            hit.AddShapes (a.StartPoint);
          }
          else if (distanceToEnd <= ray.PointRadius) {
            hit.Tag = 3;
            hit.AddShapes (a.EndPoint);
          }

          break;
      }

      return true;
    }

    /// <summary>
    /// The grab point plus motion is projected onto the arc's plane, so dragging never tilts the
    /// arc.
    /// </summary>
    bool IDragAware.DragShape (Vector3d motion, DragHit hit) {

      var tree = (Pear<Arc>) hit.Tree.Pears[hit.Site];
      var arc = tree.Item;
      var plane = arc.Plane;
      var circle = new Circle (plane, arc.Radius);

      var point = hit.PointOnShape + motion;
      point = plane.ClosestPoint (point);

      switch (hit.Tag) {
        case 1:
          // Only the radius changes; the centre and the angles stay.
          arc.Radius = arc.Center.DistanceTo (point);
          break;
        case 2:
          // The endpoint handles snap to the original circle and rebuild the arc from the fixed
          // opposite end and its tangent. The start handle builds from the end with a reversed
          // tangent and then reverses the arc, so the start and end keep their roles.
          point = circle.ClosestPoint (point);
          arc = new Arc (arc.EndPoint, -arc.TangentAt (arc.EndAngle), point);
          arc.Reverse ();
          break;
        case 3:
          point = circle.ClosestPoint (point);
          arc = new Arc (arc.StartPoint, arc.TangentAt (arc.StartAngle), point);
          break;
        // Any tag other than 1 to 3 translates the whole arc by the motion vector.
        default:
          arc.Transform (Transform.Translation (motion));
          break;
      }

      // WithItem and WithSite return new objects, so the result must be assigned back to
      // PersistentData.
      tree = tree.WithItem (arc);
      PersistentData = PersistentData.WithSite (hit.Site, tree);

      return true;
    }
  }

}
