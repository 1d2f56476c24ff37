/*
 * Holds Line data, lets the user pick lines in Rhino, draws them as curves, and lets stored lines
 * be dragged in the viewport. Dragging takes two steps. HitShape picks a helper by pick mode, and
 * each helper asks FindBestHit for a leaf under the ray. DragShape then reads the hit's Tag to
 * move one end or the whole line, and writes a new tree back to PersistentData.
 */
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using Rhino.Geometry.Intersect;

using Data;
using Display;
using Extensions;
using Pickers;
using UI;
using UI.Canvas;
using UI.Icon;

[IoId("00000000-237B-43B1-8F6E-728F76A883A7")]
[Author("MiriamK")]
public class LineParameter
  : BakeAwareParameter<Line>
  , IDragAware
{
  public LineParameter()
    : base(new Nomen("Line",
      info: "Line. A linear curve between two end points in three-dimensional space. "
      + "Depending on context, lines can be treated as finite or infinite entities.",
      chapter: "Params", section: "Geometric", slot: 2, rank: Rank.Vital))
  { }

  public LineParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  public LineParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) { }

  public LineParameter(IReader reader) : base(reader) { }

  protected override IPear PickOneItem()
  {
    // Each picker returns null without prompting when the editor cannot start a Rhino getter, and
    // also when the pick does not succeed.
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetLine(out var line, "Start of line", "End of line", "Middle of line") == Rhino.Commands.Result.Success)
      return Garden.Pear(line);

    return null;
  }

  protected override ITree PickManyItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetLines(out var lines) == Rhino.Commands.Result.Success)
      return Garden.TreeFromList(lines);

    return null;
  }

  protected override ITree PickRelatedItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetConsecutiveLines(out var lines, "Start of {0} line", "End of {0} line") == Rhino.Commands.Result.Success)
      return Garden.TreeFromList(lines);

    return null;
  }

  protected override Nomen PickRelatedItemsNomen
    => new("Set Consecutive", "Replace all persistent data with collections of consecutive lines.");

  protected override IIcon IconInternal => StandardIcons.Parameters.Line;

  public override bool DisplayCapable => true;

  protected override void CreateDisplayFromTree(Tree<Line> tree, DisplayBag bag, CancellationToken token)
    => bag.AddCurves(tree.AllPears);

  #region Dragging

  BoundingBox IDragAware.DragBounds => DisplayBounds();

  bool IDragAware.HitShape(DragRay ray, out DragHit hit)
  {
    hit = null;

    var tree = PersistentData;
    // An absent or empty tree yields no hit, so the helpers below always get a non-empty tree.
    if (tree is null or { ItemCount: 0 })
      return false;

    switch (ray.PickMode)
    {
      case DragPickingMode.SubObject:
        hit = FindBestHitSubObject(ray, tree);
        break;
      case DragPickingMode.OneObject:
        hit = FindBestHitOneObject(ray, tree);
        break;
      case DragPickingMode.AllObjects:
        hit = FindBestHitAllObjects(ray, tree);
        break;
    }

    return hit is not null;
  }

  /// <summary>
  /// An end-point hit (parameter exactly 0 or 1) makes that end active, hints the other end and
  /// stores 0 or 1 in Tag. Any other hit has no Tag, so DragShape translates the whole line.
  /// </summary>
  private DragHit FindBestHitSubObject(DragRay ray, Tree<Line> tree)
  {
    if (FindBestHit(ray, tree, out var site, out var line, out var param))
    {
      DragHit hit;

      if (param.Equals(0.0))
      {
        hit = ray.CreateHitAt(this, line.From, site, PointKind.Active);
        hit.Tag = 0;
        hit.AddPoints(PointKind.Hinting, line.To);
      }
      else if (param.Equals(1.0))
      {
        hit = ray.CreateHitAt(this, line.To, site, PointKind.Active);
        hit.Tag = 1;
        hit.AddPoints(PointKind.Hinting, line.From);
      }
      else
      {
        hit = ray.CreateHitAt(this, line.PointAt(param), site);
        hit.AddPoints(PointKind.Hinting, line.From, line.To);
      }

      hit.AddCurves(PointKind.Active, line);
      return hit;
    }

    return null;
  }

  /// <summary>
  /// Same as sub-object picking, so ends can still be grabbed individually.
  /// </summary>
  private DragHit FindBestHitOneObject(DragRay ray, Tree<Line> tree)
    => FindBestHitSubObject(ray, tree);

  /// <summary>
  /// Highlights every non-null line but sets no Tag, so DragShape translates only the line at the
  /// hit site.
  /// </summary>
  private DragHit FindBestHitAllObjects(DragRay ray, Tree<Line> tree)
  {
    if (FindBestHit(ray, tree, out var site, out var line, out var param))
    {
      var hit = ray.CreateHitAt(this, line.PointAt(param), site);
      var lines = tree.NonNullItems;
      foreach (var l in lines)
        hit.AddCurves(PointKind.Active, l);
      return hit;
    }
    return null;
  }

  /// <summary>
  /// Keeps the last qualifying leaf in enumeration order, not the nearest. The outputs stay null,
  /// Unset and NaN when nothing qualifies.
  /// </summary>
  private bool FindBestHit(DragRay ray, Tree<Line> tree,
    out Site bestSite, out Line bestLine, out double bestParam)
  {
    bestSite = null;
    bestLine = Line.Unset;
    bestParam = double.NaN;

    foreach (var leaf in tree.EnumerateLeaves())
    {
      if (leaf.Pear is null)
        continue;

      var line = leaf.Pear.Item;
      if (Intersection.LineLine(ray.Ray, line, out double rayParam, out double lineParam) is false)
        continue;

      // Clamping keeps the point on the finite segment even when the closest point lies beyond an
      // end.
      lineParam = lineParam.Clip(0.0, 1.0);
      if (rayParam < 0.0 || rayParam >= ray.MaximumParameter)
        continue;

      var linePoint = line.PointAt(lineParam);
      var ppoint = ray.Ray.PointAt(rayParam);
      var pdist = ray.PixelDistance(ppoint, line.From);
      // An end counts only when the ray point is within PointRadius pixels of that end but not the
      // other. If both ends fall inside the radius, the curve test decides.
      if (pdist <= ray.PointRadius && ray.PixelDistance(ppoint, line.To) > ray.PointRadius)
      {
        bestSite = leaf.Site;
        bestLine = line;
        bestParam = 0.0;
      }
      else if (ray.PixelDistance(ppoint, line.To) <= ray.PointRadius && pdist > ray.PointRadius)
      {
        bestSite = leaf.Site;
        bestLine = line;
        bestParam = 1.0;
      }
      else if (ray.PixelDistance(ppoint, linePoint) <= ray.CurveRadius)
      {
        bestSite = leaf.Site;
        bestLine = line;
        // Staying clear of 0 and 1 stops a mid-curve hit from being read as an end hit by the
        // exact comparisons in FindBestHitSubObject.
        bestParam = lineParam.Clip(1e-5, 0.99999);
      }
    }

    return bestSite != null;
  }

  bool IDragAware.DragShape(Vector3d motion, DragHit hit)
  {
    try
    {
      // Line is a struct, so the edits change a local copy that only takes effect once written
      // back. Any exception, such as a failed cast, is logged and returns false.
      var pear = (Pear<Line>)hit.Tree.Pears[hit.Site];
      var line = pear.Item;
      if (hit.Tag is null)
      {
        line.From += motion;
        line.To += motion;
      }
      else if (hit.Tag is int i)
      {
        switch (i)
        {
          case 0:
            line.From += motion;
            break;
          case 1:
            line.To += motion;
            break;
          default:
            return false;
        }
      }
      else
        return false;

      PersistentData = PersistentData.WithSite(hit.Site, pear.WithItem(line));
      return true;
    }
    catch (Exception ex)
    {
      Diagnostics.Logger.Add(ex, "LineParameter.DragShape()");
      return false;
    }
  }

  #endregion
}
