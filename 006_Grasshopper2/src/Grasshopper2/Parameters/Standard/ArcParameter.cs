/*
 * Holds arcs, lets the user pick them in Rhino, draws them as curves and supports dragging them in
 * the viewport. HitShape walks the persistent data, meets the pick ray with each arc's plane and
 * keeps the nearest arc within the curve's pixel radius. It tags that hit by the grip grabbed
 * (start, end or mid). DragShape reads the tag to resize the arc, turn one end angle or move the
 * whole arc, then writes the new arc back into PersistentData. The angle drags share _angleDragHit
 * and _angleDragAngle, so the angle stays continuous across calls for one hit.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parameters.Pickers;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Parameter that holds Rhino arc data.
  /// Arcs are subsets of circles defined by start and sweep angles.
  /// </summary>
  [IoId("00000000-e2ec-4f7b-91d0-2018eba07e1a")]
  [Author("ObleDor")]
  public class ArcParameter : BakeAwareParameter<Arc>, IDragAware
  {
    #region constructors
    public ArcParameter()
      : base(new Nomen("Arc", "Circular arc. Arcs are subsets of circles defined by start and sweep angles.",
                       "Params", "Geometric", 3, Rank.Obscure)) { }

    public ArcParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public ArcParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public ArcParameter(IReader reader)
      : base(reader) { }
    #endregion

    #region properties
    protected override IIcon IconInternal => StandardIcons.Parameters.Arc;
    #endregion

    #region methods
    /// <summary>
    /// Returns null when the Rhino getter cannot start or the pick does not succeed.
    /// </summary>
    protected override IPear? PickOneItem()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null;

      if (StandardPickers.GetArc(out var arc) == Rhino.Commands.Result.Success)
        return Garden.Pear(arc);

      return null;
    }

    /// <summary>
    /// All picked arcs go into one tree built from the list.
    /// </summary>
    protected override ITree? PickManyItems()
    {
      if (!Editor.BeginRhinoGetter(null))
        return null;

      if (StandardPickers.GetArcs(out Arc[]? arcs) == Rhino.Commands.Result.Success)
        return arcs.TreeFromList();

      return null;
    }

    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<Arc> tree, DisplayBag bag, System.Threading.CancellationToken token)
    {
      bag.AddCurves(tree.AllPears);
    }
    #endregion

    #region drag
    BoundingBox IDragAware.DragBounds => DisplayBounds();

    /// <summary>
    /// AngleEps keeps a dragged sweep strictly between 0 and 2π, so the arc never collapses to
    /// nothing or closes into a full circle.
    /// </summary>
    const double TwoPi = 2.0 * System.Math.PI;
    const double AngleEps = 1e-4;

    /// <summary>
    /// Returns false with a null hit when there is no persistent data or no arc is near the ray.
    /// Otherwise the hit belongs to the arc closest along the ray.
    /// </summary>
    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      hit = null;
      var tree = PersistentData;
      if (tree is null || tree.ItemCount == 0)
        return false;

      foreach (var leaf in PersistentData.EnumerateLeaves())
      {
        // Empty sites are skipped.
        if (leaf.Pear is null)
          continue;
        var arc = leaf.Pear.Item;
        // Hit the arc's own plane, then distance from the resulting point to the arc.
        if (!Intersection.LinePlane(ray.Ray, arc.Plane, out double rayDist))
          continue;
        var pointOnLine = ray.Ray.PointAt(rayDist);
        double t = arc.ClosestParameter(pointOnLine);
        var pointOnCurve = arc.PointAt(t);
        // Rejects arcs whose nearest point is CurveRadius pixels or more from the plane crossing,
        // measured on screen.
        if (ray.PixelDistance(pointOnLine, pointOnCurve) >= ray.CurveRadius)
          continue;

        // Use the closest point on the arc as the hit, so the hit lies on the curve.
        var hitPoint = ray.CreateHitAt(this, pointOnCurve, leaf.Site, PointKind.None);
        // Accepts only hits in front of the ray origin and nearer than any earlier hit.
        // UpdateMaximum then shrinks the limit, so later arcs must be nearer still.
        if (hitPoint.ParameterOnRay >= 0.0 && hitPoint.ParameterOnRay < ray.MaximumParameter)
        {
          hit = hitPoint;
          ray.UpdateMaximum(hit.ParameterOnRay);
        }
      }

      if (hit is null)
        return false;

      switch (ray.PickMode)
      {
        case DragPickingMode.OneObject:
          var arc = tree.Items[hit.Site];
          Point3d start = arc.StartPoint, end = arc.EndPoint, mid = arc.MidPoint;
          double startDist = ray.PixelDistance(start, hit.PointOnRay);
          double endDist = ray.PixelDistance(end, hit.PointOnRay);
          double midDist = ray.PixelDistance(mid, hit.PointOnRay);

          // Start wins ties over end and mid, and end wins over mid. Example: start 3 px, end 3
          // px, mid 8 px with PointRadius 5 gives tag 2.
          if (startDist <= ray.PointRadius && startDist <= endDist && startDist <= midDist)
          {
            hit.Tag = 2;  // dragging start -> rotating only the start angle
            hit.AddPoints(PointKind.Active, start);
            hit.AddPoints(PointKind.Hinting, end, mid);
          }
          else if (endDist <= ray.PointRadius && endDist <= midDist)
          {
            hit.Tag = 3;  // dragging end -> rotating only the end angle
            hit.AddPoints(PointKind.Active, end);
            hit.AddPoints(PointKind.Hinting, start, mid);
          }
          else if (midDist <= ray.PointRadius)
          {
            hit.Tag = 1;  // dragging mid -> changing the radius (center stays fixed)
            hit.AddPoints(PointKind.Active, mid);
            hit.AddPoints(PointKind.Hinting, start, end);
            hit.AddCurves(PointKind.Hinting, new Line(arc.Center, mid));
          }
          else
          {
            // Grab was on the arc curve itself; show all three markers as a hint.
            hit.AddPoints(PointKind.Hinting, start, end, mid);
          }
          hit.AddCurves(PointKind.Active, new ArcCurve(arc));
          break;

        // Picking all objects highlights every non-null arc without adding grip markers.
        case DragPickingMode.AllObjects:
          foreach (var item in tree.NonNullItems)
            hit.AddCurves(PointKind.Active, new ArcCurve(item));
          break;
      }

      return true;
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      var pear = (Pear<Arc>)hit.Tree.Pears[hit.Site];
      var arc = pear.Item;

      // The moved grab point is projected onto the arc's plane, so every drag stays in that plane.
      var target = arc.Plane.ClosestPoint(hit.PointOnShape + motion);

      switch (hit.Tag)
      {
        case 1: // mid -> change the radius (and with it the mid/start/end), center stays put.
          // Example: center at the origin and target at (0, 7, 0) makes the radius 7.
          arc.Radius = arc.Center.DistanceTo(target);
          break;

        case 2: // Start -> rotate only the start angle, end angle stays put.
        {
          double fixedEnd = arc.EndAngle;
          var seed = AngleOf(arc.Plane, target);
          var tracked = TrackAngle(hit, seed, arc.StartAngle);
          // Example: fixedEnd = π limits the start to the range −π+1e-4 through π−1e-4.
          var clippedStart = tracked.Clip(fixedEnd - TwoPi + AngleEps, fixedEnd - AngleEps);
          // Storing the clipped value makes the next TrackAngle call continue from the clamped
          // angle, not from the raw one.
          _angleDragAngle = clippedStart;
          arc = new Arc(new Circle(arc.Plane, arc.Radius), new Interval(clippedStart, fixedEnd));
          break;
        }

        case 3: // End -> rotate only the end angle, start angle stays put.
        {
          double fixedStart = arc.StartAngle;
          var seed = AngleOf(arc.Plane, target);
          var tracked = TrackAngle(hit, seed, arc.EndAngle);
          var clippedEnd = tracked.Clip(fixedStart + AngleEps, fixedStart + TwoPi - AngleEps);
          _angleDragAngle = clippedEnd;
          arc = new Arc(new Circle(arc.Plane, arc.Radius), new Interval(fixedStart, clippedEnd));
          break;
        }

        // Tags other than 1, 2 and 3 translate the whole arc by the motion.
        default:
          arc.Transform(Transform.Translation(motion));
          break;
      }

      // The changed arc is stored as a new pear at the same site, and PersistentData is replaced
      // with the updated tree.
      pear = Pear.WithItem(pear, arc);
      PersistentData = PersistentData.WithSite(hit.Site, pear);
      return true;
    }

    DragHit _angleDragHit;
    double _angleDragAngle;

    /// <summary>
    /// Converts the point to plane coordinates and returns its polar angle, which lies between −π
    /// and π.
    /// </summary>
    static double AngleOf(Plane plane, Point3d point)
    {
      plane.ClosestParameter(point, out double alongX, out double alongY);
      return System.Math.Atan2(alongY, alongX);
    }

    /// <summary>
    /// Gives the drag angle without jumps: it keeps the last angle and adds the shortest turn to
    /// the new raw angle. Example: last 3.1, raw −3.1 gives a delta of −6.2, wrapped to 0.083, so
    /// the result is 3.183. A new hit restarts tracking from the third argument.
    /// </summary>
    double TrackAngle(DragHit hit, double rawAngle, double seedAngle)
    {
      // Reset the continuous tracker whenever the hit changes.
      if (!ReferenceEquals(hit, _angleDragHit))
      {
        _angleDragHit = hit;
        _angleDragAngle = seedAngle;
      }
      double delta = rawAngle - _angleDragAngle;
      // Wraps the delta into −π through π by removing whole turns.
      delta -= TwoPi * System.Math.Round(delta / TwoPi);
      _angleDragAngle += delta;
      return _angleDragAngle;
    }
    #endregion
  }
}
