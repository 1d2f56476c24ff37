/*
 * Parameter for Rhino polylines that can be picked in bulk, previewed as curves and dragged in the
 * viewport, either whole or by single vertices and segments. The public HitShape tests every
 * persistent polyline through the private per-segment HitShape, keeps the hit nearest along the
 * ray, then adds shapes according to the pick mode; in sub-object mode SubPick stores the affected
 * vertex indices in hit.Tag. DragShape reads that tag and moves just those vertices, or the whole
 * polyline when no indices are stored.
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
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-1739-4e73-97e3-d6e4ce89ca27")]
  public class PolylineParameter : BakeAwareParameter<Polyline>, IDragAware
  {
    public PolylineParameter()
      : base(new Nomen("Polyline", "Polyline. A type of discrete curve made up of a chain of consecutive line segments.", "Params", "Geometric", 2, Rank.Obscure))
    {
    }

    public PolylineParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public PolylineParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public PolylineParameter(IReader reader)
      : base(reader) { }

    protected override ITree PickManyItems()
    {
      if (StandardPickers.GetPolylines(out var polylines) == Result.Success)
        return Garden.TreeFromList(polylines);
      return null;
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Polyline();

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Polyline> tree, PreviewBag bag, CancellationToken token)
    {
      bag.AddCurves(tree.AllPears);
    }

    #region IDragAware Members

    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      // Default Values
      hit = null;

      // If there are no points, this is a miss.
      var tree = PersistentData;
      if (tree == null || tree.ItemCount == 0)
        return false;

      // Iterate all curves and find the hit point
      double param = double.NaN;
      foreach (Leaf<Polyline> leaf in PersistentData.EnumerateLeaves())
      {
        if (leaf.Pear.IsEmpty) continue; // Skip over null values.

        Polyline polyline = leaf.Pear.Item;
        var t = double.NaN;
        // t comes back as segment index plus fraction along that segment; only hits closer along
        // the ray than the current maximum replace the earlier hit.
        if (HitShape(ray, polyline, out t))
        {
          // HIT CURVE!
          DragHit curvehit = ray.CreateHitAt(this, polyline.PointAt(t), leaf.Site, null);
          if (curvehit.ParameterOnRay >= 0.0 && curvehit.ParameterOnRay < ray.MaximumParameter)
          {
            hit = curvehit;
            param = t;
            ray.UpdateMaximum(curvehit.ParameterOnRay);
          }
        }
      }

      if (hit is null)
        return false;

      // Pick modes other than these three add no shapes but still report a hit.
      switch (ray.PickMode)
      {
        case DragPickingMode.OneObject:
          var shape = new PolylineCurve(tree.Items[hit.Site]);
          hit.AddShapes(shape);
          break;
        case DragPickingMode.AllObjects:
          foreach (var polyline in tree.NonNullItems)
          {
            var curve = new PolylineCurve(polyline);
            hit.AddShapes(curve);
          }
          break;
        case DragPickingMode.SubObject:
          SubPick(ray, hit, tree.Items[hit.Site], param);
          break;
      }

      return true;
    }

    /// <summary>
    /// Finds the point on the polyline nearest the ray in screen pixels. Each segment is tested
    /// with LineLine, the segment parameter is clamped to the segment, and a candidate must be
    /// within CurveRadius pixels and closer than any earlier one; max_ray_t shrinks to each
    /// accepted ray_t so later segments must not lie farther along the ray. Example: a hit one
    /// quarter along segment 2 yields t = 2.25. A polyline with no segments leaves t NaN and
    /// returns false.
    /// </summary>
    private bool HitShape(DragRay ray, Polyline polyline, out double t)
    {
      t = double.NaN;
      var min_dist = double.PositiveInfinity;
      double max_ray_t = ray.MaximumParameter;
      for (int i = 0; i < polyline.SegmentCount; i++)
      {
        Line segment = polyline.SegmentAt(i);

        double ray_t, segment_t;
        if (Rhino.Geometry.Intersect.Intersection.LineLine(ray.Ray, segment, out ray_t, out segment_t)
          && ray_t >= 0 && ray_t <= max_ray_t)
        {
          segment_t = segment_t.Clip(0.0, 1.0);
          Point3d ptOnCurve = ray.Ray.PointAt(ray_t);
          Point3d ptOnLine = segment.PointAt(segment_t);
          var dist = ray.PixelDistance(ptOnCurve, ptOnLine);
          if (dist < ray.CurveRadius && dist < min_dist)
          {
            t = i + segment_t;
            max_ray_t = ray_t;
            min_dist = dist;
          }
        }
      }

      return !double.IsNaN(t);

    }

    void SubPick(DragRay ray, DragHit hit, Polyline polyline, double t)
    {
      // For closed polylines the first and last vertices coincide, so index 0 also adds Count - 1
      // and vice versa, keeping both copies moving together; e.g. with Count 5, {0} becomes {0,
      // 4}.
      int[] Indices(int[] initial)
      {
        if (polyline.IsClosed)
        {
          // Add missing closure index
          for (var j = initial.Length - 1; j >= 0; j--)
          {
            if (initial[j] == 0)
              initial = ArrayEx.Append(initial, polyline.Count - 1);
            else if (initial[j] == polyline.Count - 1)
              initial = ArrayEx.Append(initial, 0);
          }
        }

        return initial;
      }

      // Check start and end points of the selected curve segment
      int index = (int)t;
      // A hit at the very end of the last segment gives t equal to SegmentCount; e.g. with 3
      // segments t = 3.0 maps back to segment 2 so index + 1 stays in range.
      if (index == polyline.SegmentCount) index--;
      Point3d pt0 = polyline[index];
      Point3d pt1 = polyline[index + 1];
      double dist0 = ray.PixelDistance(hit.PointOnRay, pt0);
      double dist1 = ray.PixelDistance(hit.PointOnRay, pt1);
      // With both or neither endpoint within PointRadius the whole segment is tagged; otherwise
      // only the nearby vertex is.
      if (dist0 <= ray.PointRadius && dist1 <= ray.PointRadius
        || dist0 > ray.PointRadius && dist1 > ray.PointRadius)
      {
        hit.Tag = Indices(new int[] { index, index + 1 });
        hit.AddShapes(polyline.SegmentAt(index));
      }
      else if (dist0 <= ray.PointRadius)
      {
        hit.Tag = Indices(new int[] { index });
        hit.AddShapes(polyline[index]);
      }
      else if (dist1 <= ray.PointRadius)
      {
        hit.Tag = Indices(new int[] { index + 1 });
        hit.AddShapes(polyline[index + 1]);
      }
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      var pear = hit.Tree.Pears[hit.Site] as Pear<Polyline>;

      // Works on a duplicate so the stored pear's polyline is not edited in place before the new
      // pear is written.
      Polyline polyline = pear.Item.Duplicate();

      var indices = hit.Tag as int[];
      if (indices != null)
      {
        foreach (var index in indices)
          polyline[index] += motion;
      }
      else
      {
        // Without an index tag the whole polyline is translated by motion.
        polyline.Transform(Rhino.Geometry.Transform.Translation(motion));
      }

      pear = pear.WithItem(polyline);
      PersistentData = PersistentData.WithSite(hit.Site, pear);
      return true;
    }

    #endregion
  }
}
