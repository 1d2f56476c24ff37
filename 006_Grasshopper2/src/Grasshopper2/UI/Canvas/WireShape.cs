/*
 * Defines the geometry of a wire from an outlet point to an inlet point. The subclasses supply
 * bounds, projection, distance, box intersection and drawing. A static factory builds either
 * WireShapeDefault or the type held in ShapeType, the latter through reflection. ShapeType is
 * static, so a change to it applies to shapes created afterwards but not to existing ones.
 */
#region Using directives

using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

#endregion

namespace Grasshopper2.UI.Canvas
{
  public abstract class WireShape
  {
    static Type _shapeType;

    /// <summary>
    /// Throws ArgumentException unless the source has an outlet and the target has an inlet.
    /// </summary>
    public static WireShape Create(IParameterAttributes source, IParameterAttributes target)
    {
      if (!source.HasOutlet) throw new ArgumentException("Source parameter must have an outlet.");
      if (!target.HasInlet) throw new ArgumentException("Target parameter must have an inlet.");
      var s = source.Outlet;
      var t = target.Inlet;

      var type = ShapeType;
      if (type is null)
        return new WireShapeDefault(s, t);
      // The custom type needs a public constructor taking two PointF values.
      return (WireShape)Activator.CreateInstance(type, s, t);
    }
    public static WireShape Create(PointF source, PointF target)
    {
      var type = ShapeType;
      if (type is null)
        return new WireShapeDefault(source, target);
      return (WireShape)Activator.CreateInstance(type, source, target);
    }
    protected WireShape(PointF source, PointF target)
    {
      Source = source;
      Target = target;
    }
    /// <summary>
    /// Null, or any type that WireShapeDefault can be assigned to (including WireShape itself),
    /// resets to the default. Subclasses of WireShape are stored, and any other type throws.
    /// </summary>
    public static Type ShapeType
    {
      get => _shapeType;
      set
      {
        if (value is null)
        {
          _shapeType = null;
          return;
        }
        if (value.IsAssignableFrom(typeof(WireShapeDefault)))
        {
          _shapeType = null;
          return;
        }
        if (typeof(WireShape).IsAssignableFrom(value))
        {
          _shapeType = value;
          return;
        }

        throw new ArgumentException("The ShapeType property may only be assigned by a type which can be assigned to 'ShapeType'.");
      }
    }

    public PointF      Source { get; }
    public PointF      Target { get; }
    public abstract RectangleF Bounds { get; }

    /// <summary>
    /// Distance-based, so a subclass's DistanceTo decides how hits are measured.
    /// </summary>
    public bool IsCoincident(PointF point, float tolerance)            => DistanceTo(point) <= tolerance;

    public abstract PointF Project(PointF    point);
    public abstract float  DistanceTo(PointF point);
    public abstract bool   Intersects(RectangleF box);
    public abstract void   Draw(Graphics graphics, Pen edge);
  }

  public sealed class WireShapeDefault : WireShape
  {
    /// <summary>
    /// Builds a cubic with horizontal end tangents and handle length 0.375*(|dx|+|dy|). For source
    /// (0,0) and target (100,40): sp = 0.5*30 + 0.5*75 = 52.5, giving control points (52.5,0) and
    /// (47.5,40). When the target lies left of the source, the handles still point right from the
    /// source and left into the target.
    /// </summary>
    public static BezierF CreateSpline(PointF source, PointF target)
    {
      if (source.Equals(target))
        return new BezierF(source, source, target, target);

      var dx = target.X - source.X;
      var dy = target.Y - source.Y;

      var d1 = 0.75f * Math.Abs(dy);
      var d2 = Math.Abs(0.75f * dx);
      var sp = 0.5f * d1 + 0.5f * d2;

      var source1 = new PointF(source.X + sp, source.Y);
      var target1 = new PointF(target.X - sp, target.Y);

      return new BezierF(source, source1, target1, target);
    }
    public WireShapeDefault(PointF source, PointF target) : base(source, target)
    {
      Spline = CreateSpline(source, target);
      Bounds = Spline.Bounds;
    }
    public BezierF    Spline { get; }
    public override RectangleF Bounds { get; }

    public override PointF Project(PointF point)
    {
      var param = Spline.Project(point);
      return Spline.PointAt(param);
    }
    public override float DistanceTo(PointF point)
    {
      return Spline.Distance(point);
    }
    /// <summary>
    /// First checks whether any vertex of the flattened curve lies inside the box. Then, for each
    /// segment whose bounds overlap the box, it tests containment and then an actual line–box
    /// crossing.
    /// </summary>
    public override bool Intersects(RectangleF box)
    {
      var pts = Spline.ToPolyline(2.0f);
      foreach (var pt in pts)
        if (box.Contains(pt))
          return true;

      for (int i = 1; i < pts.Length; ++i)
      {
        var line       = new LineF(pts[i - 1], pts[i]);
        var boundsLine = line.Bounds;
        if (box.Intersects(boundsLine))
        {
          if (box.Contains(boundsLine))
            return true;

          if (line.Intersect(box, out float t1, out float t2) > 0)
            return true;
        }
      }

      return false;
    }
    /// <summary>
    /// A dashed pen draws the two halves from each end towards the middle, so the dash pattern is
    /// symmetric at both ends.
    /// </summary>
    public override void Draw(Graphics graphics, Pen edge)
    {
      if (edge.DashStyle is null || edge.DashStyle.IsSolid)
        graphics.DrawBezier(edge, Spline);
      else
      {
        Spline.Split(0.5f, out var sp1, out var sp2);
        graphics.DrawBezier(edge, sp1);
        graphics.DrawBezier(edge, sp2.Reverse());
      }
    }
  }
}
