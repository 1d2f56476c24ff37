// Stand-in for the host SDK: Rhino.UI.UserInterfaceControl, a control drawn inside viewports. There is
// no screen: it keeps its layout values, and while registered it gets the mouse events the host
// example sends through RaiseMouse*.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;

namespace Rhino.UI
{
  public class UserInterfaceControl
  {
    static readonly List<UserInterfaceControl> g_registered = new List<UserInterfaceControl>();

    protected UserInterfaceControl() { }

    protected UserInterfaceControl(Point location, Size size)
    {
      Location = location;
      Size = size;
    }

    public PointF Location { get; set; }
    public SizeF Size { get; set; }
    public ControlHorizontalAlignment HorizontalAlignment { get; set; }
    public ControlVerticalAlignment VerticalAlignment { get; set; }
    public bool BoundToActiveView { get; set; }
    public Color TextColor { get; set; } = Color.Black;
    public string Tooltip { get; set; }

    internal RhinoDoc Document { get; private set; }

    internal bool Register(RhinoDoc doc)
    {
      if (Document != null)
        return false;
      Document = doc;
      g_registered.Add(this);
      return true;
    }

    public bool IsRegistered() => Document != null;

    public void Unregister()
    {
      g_registered.Remove(this);
      Document = null;
    }

    /// <summary>The rectangle the control takes in the view: its location and size (no layout pass here).</summary>
    public RectangleF ComputedRectangle(RhinoView view, bool includePadding) => new RectangleF(Location, Size);

    protected virtual bool IsMouseOver(MouseState mouse) => ComputedRectangle(mouse.View, true).Contains(mouse.Location);
    protected virtual void OnMouseDown(MouseState mouse) { }
    protected virtual void OnMouseMove(MouseState mouse) { }
    protected virtual void OnMouseUp(MouseState mouse) { }
    protected virtual void OnMouseDoubleClick(MouseState mouse) { }
    protected virtual void OnMouseLeave(MouseState mouse) { }
    protected virtual void OnMouseEnter(MouseState mouse) { }
    protected virtual void OnDraw(DrawEventArgs args) { }

    /// <summary>Hook for the host example: a mouse button pressed; the first registered control the mouse is over gets it.</summary>
    public static bool RaiseMouseDown(MouseState mouse) => Dispatch(mouse, c => c.OnMouseDown(mouse));

    /// <summary>Hook for the host example: the mouse moved.</summary>
    public static bool RaiseMouseMove(MouseState mouse) => Dispatch(mouse, c => c.OnMouseMove(mouse));

    /// <summary>Hook for the host example: a mouse button released.</summary>
    public static bool RaiseMouseUp(MouseState mouse) => Dispatch(mouse, c => c.OnMouseUp(mouse));

    /// <summary>Hook for the host example: a double click.</summary>
    public static bool RaiseMouseDoubleClick(MouseState mouse) => Dispatch(mouse, c => c.OnMouseDoubleClick(mouse));

    static bool Dispatch(MouseState mouse, Action<UserInterfaceControl> handler)
    {
      foreach (var control in g_registered.ToArray())
      {
        if (!control.IsMouseOver(mouse))
          continue;
        handler(control);
        return true;
      }
      return false;
    }
  }
}
