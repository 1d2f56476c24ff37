/*
 * Defines the parameter that holds two-dimensional points. It picks them from Rhino, one at a time
 * or many at once, and draws them as points. It implements IDragAware, but its hit test never
 * reports a hit, so its values cannot be dragged in the viewport. Every picker first needs
 * Editor.BeginRhinoGetter to succeed and returns a default or null result otherwise.
 */
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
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
  [IoId("00000000-5C1B-4971-9392-A0A74E1067F1")]
  [Author("ObleDor")]
  public class Point2Parameter : BakeAwareParameter<Point2d>, IDragAware
  {
    public Point2Parameter()
      : base(new Nomen("Point 2", "Two-dimensional point. A point defined by Cartesian coordinates in a flat, two-dimensional space.", "Params", "Geometric", 0, Rank.Obscure), Access.Tree) { }

    public Point2Parameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public Point2Parameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public Point2Parameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Point2;

    #region Display capabilities and geometry generation

    public override bool DisplayCapable => true;

    /// <summary>
    /// Both paths add every point in the tree, so the drawn result is the same whatever the Kind or
    /// the number of inputs.
    /// </summary>
    protected override void CreateDisplayFromTree(Tree<Point2d> tree, DisplayBag bag, CancellationToken token)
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

    /// <summary>
    /// The drag bounds reuse the display bounds, so the drag system looks at the same region that
    /// is drawn.
    /// </summary>
    BoundingBox IDragAware.DragBounds => DisplayBounds();

    /// <summary>
    /// Always reports no hit, so a drag never starts on this parameter.
    /// </summary>
    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      hit = null;
      return false;
    }

    /// <summary>
    /// Returns false, leaving persistent data untouched for any motion.
    /// </summary>
    bool IDragAware.DragShape(Vector3d motion, DragHit hit) => false;

    #endregion

    #region Solution Input

    protected override IPear PickOneItem()
    {
      if (!Editor.BeginRhinoGetter())
        return default;
      // The Rhino pick yields a 3D point, which To2d converts before it is wrapped as a single
      // pear.
      if (RhinoGet.GetPoint("Pick a point", true, out var point) == Result.Success)
        return Garden.Pear(point.To2d());

      return default;
    }

    protected override ITree PickManyItems()
    {
      if (!Editor.BeginRhinoGetter())
        return default;

      // GetManyUvPoints already returns a tree, which is passed through as is. Any other result
      // gives null.
      if (Grasshopper2.Parameters.Pickers.StandardPickers.GetManyUvPoints(out var uvPoints) == Result.Success)
        return uvPoints;
      return null;
    }

    #endregion

  }

}
