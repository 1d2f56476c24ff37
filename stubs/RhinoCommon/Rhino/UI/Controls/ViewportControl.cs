// Stand-in for the host SDK: Rhino.UI.Controls.ViewportControl, an Eto control that shows a viewport of
// its own; here a Drawable that keeps a perspective viewport (its camera math works) and draws nothing.
namespace Rhino.UI.Controls
{
  public class ViewportControl : Eto.Forms.Drawable
  {
    public Rhino.Display.RhinoViewport Viewport { get; } = new Rhino.Display.RhinoViewport(null, "Viewport",
      new Geometry.Point3d(100, -100, 100), new Geometry.Vector3d(-1, 1, -1), false);

    /// <summary>Redraws the viewport.</summary>
    public void Refresh() => Invalidate();

    /// <summary>The platform handler that embeds a native view (registered by a platform; the stand-in's
    /// control is drawn by no handler of its own).</summary>
    public interface IViewportControlHandler : Eto.Forms.Control.IHandler
    {
    }
  }
}
