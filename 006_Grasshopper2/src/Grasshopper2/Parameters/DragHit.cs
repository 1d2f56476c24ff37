/*
 * Records one hit of a drag ray on a parameter's persistent data. The constructor accepts only an
 * IParameter whose tree holds a non-null value at the given site, and then keeps the ray
 * parameter, both points and their separation. After construction, callers add display points and
 * curves, which PointKind sorts into an active set and a second set.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Parameters
{
  public sealed class DragHit
  {
    /// <summary>
    /// A null object or site throws ArgumentNullException, and every other failed check throws
    /// ArgumentException, so any built hit names an existing, non-null leaf.
    /// </summary>
    internal DragHit(IDragAware obj, Site site, object tag, double parameterOnRay, Point3d pointOnRay, Point3d pointOnShape, double separation)
    {
      Object = obj ?? throw new ArgumentNullException(nameof(obj));
      Site = site ?? throw new ArgumentNullException(nameof(site));

      if (obj is IParameter parameter)
      {
        // Tree is assigned only on this branch and every other branch throws, so Tree is never
        // null on a built instance.
        Tree = parameter.PersistentDataWeak;
        if (Tree == null || Tree.PathCount == 0)
        {
          throw new ArgumentException("The drag hit site may not refer to an empty tree.");
        }
        var ix = Tree.Paths.Index(site.Path);
        if (ix < 0) { throw new ArgumentException("The drag hit site must refer to an existing path within the tree."); }
        // The item must lie in the range from 0 up to LeafCount; a twig of 3 leaves accepts items
        // 0, 1 and 2.
        if (site.Item < 0 || site.Item >= Tree.Twigs[ix].LeafCount)
        {
          throw new ArgumentException("The drag hit site must refer to a valid index within the twig.");
        }
        if (Tree.Twigs[ix][site.Item] == null) { throw new ArgumentException("The drag hit site may not refer to an null value in the tree."); }
      }
      else
      {
        throw new ArgumentException("The IDragAware instance must be a type of IParameter.");
      }
      // Tag starts as given, may be null, and can be changed after construction.
      Tag = tag;

      ParameterOnRay = parameterOnRay;
      PointOnRay = pointOnRay;
      PointOnShape = pointOnShape;
      Separation = separation;
    }

    public IDragAware Object { get; }

    public Site Site { get; }

    public ITree Tree { get; }

    public object Tag { get; set; }

    public Point3d[] SmallPoints { get; private set; }

    public Point3d[] LargePoints { get; private set; }

    public Curve[] HintingCurves { get; private set; }

    public Curve[] ActiveCurves { get; private set; }

    public void AddPoints(PointKind kind, params Point3d[] points)
    {
      // None, null and empty input are ignored. Active goes to LargePoints and every other kind
      // goes to SmallPoints. The first call stores the passed array itself, and later calls append
      // to it.
      if (kind == PointKind.None || points.IsNullOrEmpty()) { return; }
      if (kind == PointKind.Active)
      {
        LargePoints = LargePoints == null ? points : LargePoints.Append(points);
      }
      else
      {
        SmallPoints = SmallPoints == null ? points : SmallPoints.Append(points);
      }
    }

    /// <summary>
    /// Adds curves (non-null instances only).
    /// </summary>
    public void AddCurves(PointKind kind, params Curve[] curves)
    {
      if (kind == PointKind.None || curves.IsNullOrEmpty()) { return; }
      //Throw away null curves.
      curves = curves.RemoveAll((s) => s == null);
      // Checked again because the input may have held nothing but nulls.
      if (curves.IsNullOrEmpty()) { return; }

      if (kind == PointKind.Active)
      {
        ActiveCurves = ActiveCurves == null ? curves : ActiveCurves.Append(curves);
      }
      else
      {
        HintingCurves = HintingCurves == null ? curves : HintingCurves.Append(curves);
      }
    }

    /// <summary>
    /// Each line becomes a LineCurve and goes through the Curve overload, so the same None, empty
    /// and routing rules apply.
    /// </summary>
    public void AddCurves(PointKind kind, params Line[] lines)
    {
      if (lines.IsNullOrEmpty()) { return; }
      Curve[] curves = lines.Convert((l => new LineCurve(l)));
      AddCurves(kind, curves);
    }

    /// <summary>
    /// The parameter on the ray where the hit was discovered.
    /// </summary>
    public double ParameterOnRay { get; }

    /// <summary>
    /// The point on the ray (has nearly the same parameter as <see cref="ParameterOnRay"/>).
    /// </summary>
    public Point3d PointOnRay { get; }

    /// <summary>
    /// The point on the control.
    /// </summary>
    public Point3d PointOnShape { get; }

    /// <summary>
    /// The distance between the <see cref="PointOnRay"/> and the <see cref="PointOnShape"/>.
    /// </summary>
    public double Separation { get; }
  }
}
