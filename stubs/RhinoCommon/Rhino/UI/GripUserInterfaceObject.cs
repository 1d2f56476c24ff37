// Stand-in for the host SDK: Rhino.UI.GripUserInterfaceObject, a grip in the viewports that the user
// drags, optionally along a constraint curve. There is no screen: it keeps its location, look and
// constraint, and dragging it (OnDrag) moves the location to the closest point of the constraint.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.UI
{
  public class GripUserInterfaceObject : UserInterfaceControl
  {
    Curve m_constraint;

    protected GripUserInterfaceObject(Point3d location)
    {
      GripLocation = location;
    }

    public Point3d GripLocation { get; set; }
    public Color GripColor { get; set; }
    public float GripRadius { get; set; }
    public float GripStrokeWidth { get; set; }
    public float GripShapeRotationRadians { get; set; }
    public GripUserInterfaceObjectShape GripShape { get; set; }

    public void Constrain(Curve curve) => m_constraint = curve;
    public void Constrain(Arc arc) => m_constraint = arc.IsValid ? new ArcCurve(arc) : null;

    /// <summary>Registers the grip with the active document (the only one the host example keeps).</summary>
    public bool RegisterForAllDocuments() => RhinoDoc.ActiveDoc != null && Register(RhinoDoc.ActiveDoc);

    protected virtual void OnDrag(Point3d newLocation, MouseState mouseState)
    {
      if (m_constraint != null && m_constraint.ClosestPoint(newLocation, out double t))
        newLocation = m_constraint.PointAt(t);
      GripLocation = newLocation;
    }
  }
}
