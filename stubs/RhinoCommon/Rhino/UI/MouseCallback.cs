// Stand-in for the host SDK: Rhino.UI.MouseCallback, a plug-in's hook into mouse events in views.
// While enabled it receives the events the host example sends through Raise*.
using System.Collections.Generic;

namespace Rhino.UI
{
  public abstract class MouseCallback
  {
    static readonly List<MouseCallback> g_enabled = new List<MouseCallback>();
    bool m_enabled;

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

    protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e) { }

    /// <summary>Hook for the host example: a double click in a view, given to every enabled callback.</summary>
    public static void RaiseMouseDoubleClick(MouseCallbackEventArgs e)
    {
      foreach (var callback in g_enabled.ToArray())
        callback.OnMouseDoubleClick(e);
    }
  }
}
