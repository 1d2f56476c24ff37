// Stand-in for the host SDK: Rhino.Display.CustomDisplay, a list of preview geometry drawn in every
// view while enabled. It keeps what is added; drawing draws nothing here.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>
  /// Keeps added geometry in a list but, unlike RhinoCommon, never draws it, and it ignores every
  /// colour, thickness, point style and fill argument.
  /// </summary>
  public class CustomDisplay : IDisposable
  {
    readonly List<object> m_items = new List<object>();

    public CustomDisplay(bool enable)
    {
      Enabled = enable;
    }

    public bool Enabled { get; set; }

    public void AddLine(Line line) => m_items.Add(line);
    public void AddLine(Line line, Color color) => m_items.Add(line);
    public void AddLine(Line line, Color color, int thickness) => m_items.Add(line);
    public void AddCircle(Circle circle) => m_items.Add(circle);
    public void AddCircle(Circle circle, Color color) => m_items.Add(circle);
    public void AddCircle(Circle circle, Color color, int thickness) => m_items.Add(circle);
    public void AddArc(Arc arc) => m_items.Add(arc);
    public void AddArc(Arc arc, Color color) => m_items.Add(arc);
    public void AddArc(Arc arc, Color color, int thickness) => m_items.Add(arc);
    public void AddCurve(Curve curve) => m_items.Add(curve?.Duplicate());
    public void AddCurve(Curve curve, Color color) => m_items.Add(curve?.Duplicate());
    public void AddCurve(Curve curve, Color color, int thickness) => m_items.Add(curve?.Duplicate());
    public void AddPoint(Point3d point) => m_items.Add(point);
    public void AddPoint(Point3d point, Color color, PointStyle style, int radius) => m_items.Add(point);
    public void AddPolygon(IEnumerable<Point3d> polygon, Color fillColor, Color edgeColor, bool drawFill, bool drawEdge) => m_items.Add(new List<Point3d>(polygon));

    public void Clear() => m_items.Clear();

    public void Dispose()
    {
      Enabled = false;
      m_items.Clear();
    }
  }
}
