using System;

using Rhino.Geometry;
using Point = Rhino.Geometry.Point3d;

using Grasshopper.Extensions;
using Grasshopper.Data;
using Grasshopper.Parameters;

namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// Represents picking information when the mouse hovers over a potentially interactive shape.
  /// </summary>
  public sealed class DragHit
  {
    #region construction
    internal DragHit(IDragAware obj, Site site, object tag, double parameterOnRay, Point pointOnRay, Point pointOnShape, double separation)
    {
      if (obj == null) throw new ArgumentNullException(nameof(obj));
      if (site == null) throw new ArgumentNullException(nameof(site));

      Object = obj;
      Site = site;

      // Only parameters are accepted. The site must point to an existing, non-empty item in the
      // persistent tree, so Tree and Site are always consistent.
      var parameter = obj as IParameter;
      if (parameter != null)
      {
        Tree = parameter.PersistentDataWeak;
        if (Tree == null || Tree.PathCount == 0)
          throw new ArgumentException("The drag hit site may not refer to an empty tree.");

        int index = Tree.Paths.Index(site.Path);
        if (index < 0) throw new ArgumentException("The drag hit site must refer to an existing path within the tree.");

        // Item must be in the range [0, LeafCount) of the twig found at site.Path.
        if (site.Item < 0 || site.Item >= Tree.Twigs[index].LeafCount)
          throw new ArgumentException("The drag hit site must refer to a valid index within the twig.");

        if (Tree.Twigs[index][site.Item].IsEmpty)
          throw new ArgumentException("The drag hit site may not refer to an null value in the tree.");
      }
      else
        throw new ArgumentException("The IDragAware instance must be a type of IParameter.");

      Tag = tag;

      ParameterOnRay = parameterOnRay;
      PointOnRay = pointOnRay;
      PointOnShape = pointOnShape;
      Separation = separation;
    }
    #endregion

    #region shape
    /// <summary>
    /// Gets the object that is being hovered over.
    /// </summary>
    public IDragAware Object { get; }

    /// <summary>
    /// The site reference refers to the exact point under the mouse.
    /// </summary>
    public Site Site { get; }

    /// <summary>
    /// Gets a direct reference to the tree that contains the site.
    /// You should only touch this data if you are absolutely ensure of the implications thereof.
    /// </summary>
    public ITree Tree { get; }

    /// <summary>
    /// You can attach an arbitrary extra object to the drag hit.
    /// This property is not expected to be read by anyone but the drag handler.
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    /// Gets a collection of points that are drawn in the canvas.
    /// </summary>
    public Point[] ShapePoints { get; private set; }

    /// <summary>
    /// Gets a collection of curves that are drawn in the canvas.
    /// </summary>
    public Curve[] ShapeCurves { get; private set; }

    /// <summary>
    /// Adds a collection of points to the components representative draw geometry.
    /// </summary>
    public void AddShapes(params Point[] points)
    {
      if (points.IsNullOrEmpty()) return;

      // The first call stores the caller's array as given. Later calls build a new array with the
      // added points.
      if (ShapePoints == null) ShapePoints = points;
      else ShapePoints = ShapePoints.Append(points);
    }

    /// <summary>
    /// Adds a collection of curves to the components representative draw geometry.
    /// </summary>
    public void AddShapes(params Curve[] curves)
    {
      if (curves.IsNullOrEmpty()) return;

      // Null curves are removed before storing, so consumers of ShapeCurves need no null checks.
      curves = curves.RemoveAll(s => s == null);
      if (curves.IsNullOrEmpty()) return;

      if (ShapeCurves == null) ShapeCurves = curves;
      else ShapeCurves = ShapeCurves.Append(curves);
    }

    /// <summary>
    /// Adds a collection of lines to the components representative draw geometry.
    /// </summary>
    public void AddShapes(params Line[] lines)
    {
      if (lines.IsNullOrEmpty()) return;

      // Lines are wrapped as LineCurve so that all line-like shapes are stored together in
      // ShapeCurves.
      var curves = lines.Convert(l => (Curve)new LineCurve(l));

      AddShapes(curves);
    }
    #endregion

    #region hit
    /// <summary>
    /// Gets the parameter on the ray where the geometry is being hovered over.
    /// </summary>
    public double ParameterOnRay { get; }

    /// <summary>
    /// Gets the point on the picking ray where the hover occurs.
    /// </summary>
    public Point PointOnRay { get; }

    /// <summary>
    /// Gets the exact point on the geometry where the hover occurs.
    /// This value is likely only used for validation purposes because we only ever see one side of each component.
    /// </summary>
    public Point PointOnShape { get; }

    /// <summary>
    /// Gets the distance on the screen in pixels between <see cref="PointOnRay"/> and <see cref="PointOnShape"/>.
    /// </summary>
    public double Separation { get; }
    #endregion
  }
}
