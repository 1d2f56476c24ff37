/*
 * Defines the parameter that holds polylines. It picks them in Rhino, draws them as curves and
 * lets the user edit them by dragging. The drag hit test checks each persistent polyline segment
 * by segment against the ray and keeps the hit nearest along the ray. For a single-object pick,
 * SubEdit then checks whether the hit is near a segment end vertex. If so, it stores that vertex's
 * indices in hit.Tag. DragShape moves only those vertices when a tag is present and otherwise
 * moves the whole polyline. In a closed polyline the first and last vertices coincide, so they are
 * always tagged and moved together.
 */
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-1739-4e73-97e3-d6e4ce89ca27")]
  [Author("ObleDor")]
  public class PolylineParameter : BakeAwareParameter<Polyline>, IDragAware
  {
    public PolylineParameter()
      : base(new Nomen("Polyline", "Polyline. A type of discrete curve made up of a chain of consecutive line segments.", "Params", "Geometric", 2, Rank.Obscure), Access.Tree) { }

    public PolylineParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public PolylineParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public PolylineParameter(IReader reader) : base(reader) { }

    #region Solution Input

    protected override IPear PickOneItem()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      // The four prompts guide the first four vertices; how later vertices are prompted is left to
      // the picker.
      if (StandardPickers.GetPolyline(out var polyline, "Start of polyline", "Second point of polyline", "Third point of polyline", "Fourth point of polyline") == Result.Success)
        return Garden.Pear(polyline);

      return default;
    }

    protected override ITree PickManyItems()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      if (StandardPickers.GetPolylines(out var polylines) == Result.Success)
        return Garden.TreeFromList(polylines);

      return default;
    }

    #endregion


    protected override IIcon IconInternal => StandardIcons.Parameters.Polyline;

    #region Display capabilities and geometry generation

    public override bool DisplayCapable => true;

    /// <summary>
    /// Polylines are drawn through the curve path of the display bag.
    /// </summary>
    protected override void CreateDisplayFromTree(Tree<Polyline> tree, DisplayBag bag, CancellationToken token)
      => bag.AddCurves(tree.AllPears);

    #endregion

    #region Drag interaction

    BoundingBox IDragAware.DragBounds => DisplayBounds();

    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      hit = null;
      var data = PersistentData;
      if (data == null || data.ItemCount == 0)
        return false;

      // Holds the segment parameter of the accepted hit, which SubEdit needs to find the nearby
      // vertices.
      var bestT = double.NaN;
      foreach (var leaf in PersistentData.EnumerateLeaves())
      {
        if (leaf.Pear != null)
        {
          var polyline = leaf.Pear.Item;
          if (HitShape(ray, polyline, out var t))
          {
            // The hit point is the polyline's point at t, not the point on the ray; it gets no
            // point marker of its own.
            var loHit = ray.CreateHitAt(this, polyline.PointAt(t), leaf.Site, PointKind.None);
            // Same nearer-along-the-ray filter as for points. Each accepted hit shrinks the
            // maximum, so the last one kept is the closest.
            if (loHit.ParameterOnRay < 0.0 || loHit.ParameterOnRay >= ray.MaximumParameter)
              continue;
            hit = loHit;
            bestT = t;
            ray.UpdateMaximum(loHit.ParameterOnRay);
          }
        }
      }

      if (hit == null)
        return false;

      switch (ray.PickMode)
      {
        // Only a single-object pick gets vertex editing; the whole hit polyline is also shown as
        // active.
        case DragPickingMode.OneObject:
          var topPolyline = data.Items[hit.Site];
          SubEdit(ray, hit, topPolyline, bestT);

          hit.AddCurves(PointKind.Active, new PolylineCurve(topPolyline));
          break;
        // With all objects picked, every polyline is highlighted and no tag is set, so a drag
        // moves the hit polyline as a whole.
        case DragPickingMode.AllObjects:
          foreach (var polyline in data.NonNullItems)
            hit.AddCurves(PointKind.Active, new PolylineCurve(polyline));
          break;
      }

      return true;
    }

    /// <summary>
    /// Finds the closest segment hit within CurveRadius pixels. It encodes the result as segment
    /// index plus the fraction along that segment, so a hit a quarter of the way along segment 2
    /// gives t = 2.25. NaN means no hit.
    /// </summary>
    private bool HitShape(DragRay ray, Polyline polyline, out double t)
    {
      t = double.NaN;
      var bestDistance = double.PositiveInfinity;
      var maximumParameter = ray.MaximumParameter;

      for (var i = 0; i < polyline.SegmentCount; i++)
      {
        var line = polyline.SegmentAt(i);
        // Segments for which LineLine reports no result are skipped.
        if (!Intersection.LineLine(ray.Ray, line, out var tRay, out var tLine)) continue;
        // Keeps only ray points between the ray start and the nearest hit found so far, including
        // hits found on earlier polylines.
        if (tRay < 0.0 || tRay > maximumParameter) continue;

        // Clipping to [0,1] measures the distance to the segment itself, not to its infinite
        // extension.
        tLine = tLine.Clip(0.0, 1.0);
        var pointOnRay = ray.Ray.PointAt(tRay);
        var pointOnLine = line.PointAt(tLine);
        var distance = ray.PixelDistance(pointOnRay, pointOnLine);
        if (distance < ray.CurveRadius && distance < bestDistance)
        {
          t = i + tLine;
          // Narrowing the local maximum means a later segment must also be nearer along the ray to
          // win.
          maximumParameter = tRay;
          bestDistance = distance;
        }
      }

      return !double.IsNaN(t);
    }

    private void SubEdit(DragRay ray, DragHit hit, Polyline polyline, double t)
    {
      // A closed polyline repeats its first point as its last. For a closed square with Count 5,
      // index 0 or 4 returns [0,4], so both copies move together.
      int[]? Indices(int index)
      {
        if (polyline.IsClosed)
        {
          if (index == 0 || index == polyline.Count - 1)
            return [0, polyline.Count - 1];
        }
        return [index];
      }

      // Truncating t gives the segment index. A t that sits exactly at the end of the last
      // segment, such as 3.0 on a three-segment polyline, is clamped to segment 2.
      var index0 = (int)t;
      if (index0 >= polyline.SegmentCount)
        index0 = polyline.SegmentCount - 1;
      var index1 = index0 + 1;

      var origin = polyline[index0];
      var end = polyline[index1];

      var originDistance = ray.PixelDistance(hit.PointOnRay, origin);
      var endDistance = ray.PixelDistance(hit.PointOnRay, end);

      // Ties go to the origin vertex. A vertex only counts if it lies within the point radius.
      if (originDistance <= ray.PointRadius && originDistance <= endDistance)
      {
        // origin is interesting.
        hit.Tag = Indices(index0);
        hit.AddPoints(PointKind.Active, origin);
        hit.AddPoints(PointKind.Hinting, end);
      }
      else if (endDistance <= ray.PointRadius)
      {
        // end is interesting.
        hit.Tag = Indices(index1);
        hit.AddPoints(PointKind.Active, end);
        hit.AddPoints(PointKind.Hinting, origin);
      }
      else
      {
        // hint both.
        hit.AddPoints(PointKind.Hinting, origin, end);
      }
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      // Assumes the hit came from this parameter, since it casts the pear to Pear<Polyline>.
      var pear = (Pear<Polyline>)hit.Tree.Pears[hit.Site];

      // Works on a duplicate so the polyline held by the current tree is not changed; the edited
      // copy goes into a new persistent tree.
      var polyline = pear.Item.Duplicate();
      if (hit.Tag is int[] indices)
      {
        foreach (var index in indices)
          polyline[index] += motion;
      }
      else
      {
        // An untagged hit moves every vertex by the same motion.
        polyline.Transform(Transform.Translation(motion));
      }

      pear = pear.WithItem(polyline);
      PersistentData = PersistentData.WithSite(hit.Site, pear);

      return true;
    }
    #endregion
  }

}
