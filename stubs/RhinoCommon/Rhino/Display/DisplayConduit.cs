// Stand-in for the host SDK: Rhino.Display.DisplayConduit, a plug-in's hook into view drawing. While
// enabled, every view redraw calls its members in the host's order.
using System.Collections.Generic;

namespace Rhino.Display
{
  public abstract class DisplayConduit
  {
    static readonly List<DisplayConduit> g_enabled = new List<DisplayConduit>();
    bool m_enabled;

    protected DisplayConduit() { }

    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled == value)
          return;
        m_enabled = value;
        if (value)
          g_enabled.Add(this);
        else
          g_enabled.Remove(this);
      }
    }

    readonly List<RhinoViewport> m_viewports = new List<RhinoViewport>();

    /// <summary>Draws only in <paramref name="viewport"/> (and no other viewport it was bound to).</summary>
    public void ExclusiveBind(RhinoViewport viewport)
    {
      m_viewports.Clear();
      m_viewports.Add(viewport);
    }

    /// <summary>Draws in every viewport again.</summary>
    public void UnbindAll() => m_viewports.Clear();

    bool DrawsIn(DisplayPipeline display) => m_viewports.Count == 0 || m_viewports.Contains(display.Viewport);

    protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
    protected virtual void PreDrawObjects(DrawEventArgs e) { }
    protected virtual void PostDrawObjects(DrawEventArgs e) { }
    protected virtual void DrawForeground(DrawEventArgs e) { }
    protected virtual void DrawOverlay(DrawEventArgs e) { }

    internal static void DrawAll(DisplayPipeline display)
    {
      var conduits = g_enabled.FindAll(c => c.DrawsIn(display));
      var box = new CalculateBoundingBoxEventArgs(display);
      foreach (var c in conduits) c.CalculateBoundingBox(box);
      DisplayPipeline.OnCalculateBoundingBox(box);
      var e = new DrawEventArgs(display);
      foreach (var c in conduits) c.PreDrawObjects(e);
      DisplayPipeline.OnPreDrawObjects(e);
      foreach (var c in conduits) c.PostDrawObjects(e);
      DisplayPipeline.OnPostDrawObjects(e);
      foreach (var c in conduits) c.DrawForeground(e);
      foreach (var c in conduits) c.DrawOverlay(e);
    }
  }
}
