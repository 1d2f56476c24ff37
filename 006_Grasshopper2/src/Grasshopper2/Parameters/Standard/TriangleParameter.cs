/*
 * Defines a triangle parameter with Rhino pickers for a single triangle, several triangles or a
 * strip, and draws triangles as curves. Through IDragAware it lets persistent triangles be edited
 * in the viewport. HitShape finds the nearest edge hit along the drag ray, adds highlight geometry
 * and, in single-object mode, tags the vertex near the hit. DragShape, given that hit, moves the
 * tagged vertex or the whole triangle and writes the result back into PersistentData. The Site and
 * Tag set by HitShape therefore steer DragShape.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-9f29-485c-83e0-10da93234eb4"), Author("JaneRoe")]
public class TriangleParameter : BakeAwareParameter<Triangle>, IDragAware
{
  public TriangleParameter() : base(new("Triangle", "Triangle. A closed curve containing three linear segments connecting three points.", "Params", "Geometric", 2, Rank.Obscure, null), Access.Tree) { }

  public TriangleParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
  public TriangleParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

  #region Serialisation

  public TriangleParameter(IReader reader) : base(reader) { }

  #endregion

  protected override IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Triangle;

  protected override IPear? PickOneItem()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetTriangle(out var triangle, "Start of triangle base", "End of triangle base", "Third point of triangle") == Result.Success)
      return Garden.Pear(triangle);

    return default;
  }

  protected override ITree? PickManyItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetTriangles(out var triangles) == Result.Success)
      return triangles.TreeFromList();

    return default;
  }

  /// <summary>
  /// Offers a strip of connected triangles as a replacement for the persistent data, under the
  /// label given by PickRelatedItemsNomen.
  /// </summary>
  protected override ITree? PickRelatedItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    if (StandardPickers.GetTriangleStrip(out var strip) == Result.Success)
      return strip.TreeFromList();

    return default;
  }

  protected override Nomen PickRelatedItemsNomen => new("Set Strips", info: "Replace all persistent data with a strip of consecutive triangles.");

  public override bool DisplayCapable => true;

  protected override void CreateDisplayFromTree(Tree<Triangle> tree, DisplayBag bag, CancellationToken token = default)
  {
    bag.AddCurves(tree.AllPears);
  }


  #region Drag Interface implementation

  Rhino.Geometry.BoundingBox IDragAware.DragBounds => this.DisplayBounds();

  bool IDragAware.HitShape(DragRay ray, [NotNullWhen(true)] out DragHit? hit)
  {
    hit = default;
    var tree = this.PersistentData;
    // With no persistent data, or an empty tree, nothing can be dragged.
    if (tree is null || tree.ItemCount == 0)
      return false;

    foreach (var leaf in this.PersistentData.EnumerateLeaves())
    {
      // Leaves without an item are skipped.
      if (leaf.Pear is not { } pear)
        continue;

      var tri = pear.Item;
      
      if (HitBoundary(ray, tri, out var edge, out var hp) is false)
        continue;

      var newHit = ray.CreateHitAt(this, hp, site: leaf.Site);
      // Only hits in front of the ray origin and nearer than the current maximum are kept.
      // Lowering the maximum makes every later triangle need a nearer hit, so the closest one
      // wins.
      if (newHit.ParameterOnRay >= 0.0 && newHit.ParameterOnRay < ray.MaximumParameter)
      {
        hit = newHit;
        ray.UpdateMaximum(newHit.ParameterOnRay);
      }
    }
    if (hit is null)
      return false;

    // We have a hit. Let's see what bits to display.
    switch(ray.PickMode)
    {
      case DragPickingMode.OneObject:

        // Vertex highlighting and tagging apply only to the triangle that was hit.
        var triHit = tree.Items[hit.Site];
        SubEdit(ray, hit, triHit);

        hit.AddCurves(PointKind.Active, triHit.ToPolyline().ToPolylineCurve());
        break;

      case DragPickingMode.AllObjects:
        // Every non-null triangle is outlined, and SubEdit is not called, so this branch tags no
        // vertex.
        foreach(var item in tree.NonNullItems)
          hit.AddCurves(PointKind.Active, item.ToPolyline().ToPolylineCurve());
        break;
    }
    return true;
  }

  /// <summary>
  /// Tests the edges AB, BC and CA in turn. An edge counts when its closest approach to the ray
  /// lies within CurveRadius pixels and no farther along the ray than the best so far. Example:
  /// edge 0 at 3 px with t0 = 5 is kept, and then edge 1 at 2 px with t0 = 7 is rejected because 7
  /// exceeds the updated maximum of 5.
  /// </summary>
  private bool HitBoundary(DragRay ray, Triangle tri, out int edge, out Point3d point)
  {
    edge = -1;
    point = Point3d.Unset;
    var minPDist = double.PositiveInfinity;
    var maxPar = ray.MaximumParameter;
    var points = new [] { tri.A, tri.B, tri.C };
    for (var i = 0; i < 3; i++)
    {
      var line = new Line(points[i], points[(i + 1) % 3]);
      if (Intersection.LineLine(ray.Ray, line, out var t0, out var t1) is false)
        continue;
      if (t0 < 0.0)
        continue;
      if (t0 > maxPar)
        continue;

      // Clamping keeps the candidate point on the edge segment, so past either end the nearest
      // vertex is used instead.
      t1 = t1.Clip(0.0, 1.0);
      var p0 = ray.Ray.PointAt(t0);
      var p1 = line.PointAt(t1);
      var pdist = ray.PixelDistance(p0, p1);
      if (pdist >= ray.CurveRadius)
        continue;
      if (pdist >= minPDist)
        continue;

      edge = i;
      point = p1;
      maxPar = t0;
      minPDist = pdist;
    }
    return edge >= 0;
  }

  /// <summary>
  /// Marks the vertex nearest the hit point, within PointRadius pixels, as Active and the others as
  /// Hinting. On equal distances, the later vertex wins because only a strictly greater distance is
  /// skipped.
  /// </summary>
  private void SubEdit(DragRay ray, DragHit hit, Triangle tri)
  {
    var points = new[] { tri.A, tri.B, tri.C };
    var minIdx = -1;
    var minPDist = ray.PointRadius;
    for (var i = 0; i < 3; i++)
    {
      var pdist = ray.PixelDistance(hit.PointOnRay, points[i]);
      if (pdist > minPDist)
        continue;

      minIdx = i;
      minPDist = pdist;
    }

    for (var i = 0; i < 3; i++)
    {
      var kind = (i == minIdx) ? PointKind.Active : PointKind.Hinting;
      hit.AddPoints(kind, points[i]);
    }

    // Tag is set only when a vertex lies within the radius, so DragShape's single-vertex case
    // depends on this.
    if(minIdx >= 0)
      hit.Tag = minIdx;
  }

  bool IDragAware.DragShape(Rhino.Geometry.Vector3d motion, DragHit hit)
  {
    var pear = hit.Tree.Pears[hit.Site];
    // The cast assumes the stored item at this site is a triangle pear.
    var tri = (Pear<Triangle>)pear;

    var tri0 = tri.Item.A;
    var tri1 = tri.Item.B;
    var tri2 = tri.Item.C;

    switch (hit.Tag)
    {
      // A tagged index of 0 to 2 moves one vertex, any other integer refuses the drag, and any
      // non-integer tag moves all three points.
      case int n:
        switch(n)
        {
          case 0: tri0 += motion; break;
          case 1: tri1 += motion; break;
          case 2: tri2 += motion; break;
          default: return false;
        }
        break;

      default:
        tri0 += motion;
        tri1 += motion;
        tri2 += motion;
        break;
    }

    var newTri = new Triangle(tri0, tri1, tri2);
    var newPear = tri.WithItem(newTri);
    // WithSite produces the tree to store, and the edit takes effect only through this assignment
    // to PersistentData.
    var data = this.PersistentData.WithSite(hit.Site, newPear);
    this.PersistentData = data;

    return true;
  }

  #endregion
}
