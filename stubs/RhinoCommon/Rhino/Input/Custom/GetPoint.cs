// Stand-in for the host SDK: Rhino.Input.Custom.GetPoint, asks for a point ("x,y,z" or "x,y"). A point
// given is moved to (OnMouseMove) and drawn (OnDynamicDraw, PostDrawObjects) before Get returns, as when
// it is picked. Snap and construction points are kept; a typed point is not moved to them.
using System;
using System.Globalization;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetPoint : GetBaseClass
  {
    Point3d m_base_point = Point3d.Unset;
    Plane? m_plane;
    Line? m_line;
    Circle? m_circle;
    Curve m_curve;

    public GetPoint() { }

    public event EventHandler<GetPointDrawEventArgs> DynamicDraw;
    public event EventHandler<GetPointMouseEventArgs> MouseMove;
    public event EventHandler<GetPointDrawEventArgs> PostDrawObjects;

    readonly System.Collections.Generic.List<Point3d> m_snap_points = new System.Collections.Generic.List<Point3d>();
    readonly System.Collections.Generic.List<Point3d> m_construction_points = new System.Collections.Generic.List<Point3d>();

    public void AddSnapPoint(Point3d point) => m_snap_points.Add(point);
    public void AddSnapPoints(Point3d[] points) => m_snap_points.AddRange(points);
    public void ClearSnapPoints() => m_snap_points.Clear();
    public void AddConstructionPoints(Point3d[] points) => m_construction_points.AddRange(points);
    public void ClearConstructionPoints() => m_construction_points.Clear();

    protected virtual void OnDynamicDraw(GetPointDrawEventArgs e) => DynamicDraw?.Invoke(this, e);
    protected virtual void OnMouseMove(GetPointMouseEventArgs e) => MouseMove?.Invoke(this, e);

    public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) => m_base_point = basePoint;
    public bool TryGetBasePoint(out Point3d basePoint)
    {
      basePoint = m_base_point;
      return m_base_point.IsValid;
    }

    public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }
    public void EnableDrawLineFromPoint(bool enable) { }

    /// <summary>Points given later are projected onto the plane.</summary>
    public bool Constrain(Plane plane, bool allowElevator)
    {
      m_plane = plane;
      m_line = null;
      m_circle = null;
      m_curve = null;
      return true;
    }

    /// <summary>Points given later are moved to the closest point of the (infinite) line.</summary>
    public bool Constrain(Line line)
    {
      m_line = line;
      m_plane = null;
      m_circle = null;
      m_curve = null;
      return true;
    }

    /// <summary>Points given later are moved to the closest point of the circle.</summary>
    public bool Constrain(Circle circle)
    {
      m_circle = circle;
      m_plane = null;
      m_line = null;
      m_curve = null;
      return true;
    }

    /// <summary>Points given later are moved to the closest point of the curve.</summary>
    public bool Constrain(Curve curve, bool allowPickingPointOffObject)
    {
      m_curve = curve;
      m_plane = null;
      m_line = null;
      m_circle = null;
      return curve != null;
    }

    public void ClearConstraints()
    {
      m_plane = null;
      m_line = null;
      m_circle = null;
      m_curve = null;
    }

    public RhinoView View() => RhinoDoc.ActiveDoc?.Views.ActiveView;

    public GetResult Get() => Read();
    public GetResult Get(bool onMouseUp) => Read();

    bool m_snap_to_curves;
    public void EnableSnapToCurves(bool enable) => m_snap_to_curves = enable;

    /// <summary>The constraint curve and the point's parameter on it; else, with snapping to curves on, the visible curve object within the document's tolerance of the point got, and its parameter there; else null.</summary>
    public Curve PointOnCurve(out double t)
    {
      t = double.NaN;
      if (m_curve != null && m_point.IsValid && m_curve.ClosestPoint(m_point, out t))
        return m_curve;
      var doc = RhinoDoc.ActiveDoc;
      if (!m_snap_to_curves || doc == null || !m_point.IsValid)
        return null;
      foreach (var obj in doc.Objects)
      {
        if (obj.Visible && obj.Geometry is Curve curve && curve.ClosestPoint(m_point, out var u, doc.ModelAbsoluteTolerance))
        {
          t = u;
          return curve;
        }
      }
      return null;
    }

    internal override GetResult? Interpret(string answer)
    {
      var parts = answer.Split(',');
      if (parts.Length < 2 || parts.Length > 3)
        return null;
      var xyz = new double[3];
      for (int i = 0; i < parts.Length; i++)
        if (!TryParseNumber(parts[i].Trim(), out xyz[i]))
          return null;
      var point = new Point3d(xyz[0], xyz[1], xyz[2]);
      if (m_plane.HasValue)
        point = m_plane.Value.ClosestPoint(point);
      else if (m_line.HasValue)
        point = m_line.Value.ClosestPoint(point, false);
      else if (m_circle.HasValue)
        point = m_circle.Value.ClosestPoint(point);
      else if (m_curve != null && m_curve.ClosestPoint(point, out var t))
        point = m_curve.PointAt(t);
      m_point = point;
      var viewport = View()?.ActiveViewport;
      OnMouseMove(new GetPointMouseEventArgs(this, viewport, point));
      OnDynamicDraw(new GetPointDrawEventArgs(this, new DisplayPipeline(viewport), point));
      PostDrawObjects?.Invoke(this, new GetPointDrawEventArgs(this, new DisplayPipeline(viewport), point));
      return GetResult.Point;
    }
  }
}
