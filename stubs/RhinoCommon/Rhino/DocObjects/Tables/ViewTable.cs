// Stand-in for the host SDK: Rhino.DocObjects.Tables.ViewTable, the views of a document: the four
// standard views, with Perspective active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
  public sealed class ViewTable : IEnumerable<RhinoView>
  {
    readonly List<RhinoView> m_views = new List<RhinoView>();

    /// <summary>
    /// Unlike Rhino, where the views come from the open document or file, this stub always starts
    /// with these four fixed cameras, with Perspective active.
    /// </summary>
    internal ViewTable(RhinoDoc doc)
    {
      m_views.Add(new RhinoView(doc, "Top", new Point3d(0, 0, 100), new Vector3d(0, 0, -1), true));
      m_views.Add(new RhinoView(doc, "Front", new Point3d(0, -100, 0), new Vector3d(0, 1, 0), true));
      m_views.Add(new RhinoView(doc, "Right", new Point3d(100, 0, 0), new Vector3d(-1, 0, 0), true));
      var perspective = new Vector3d(-1, 1, -1);
      perspective.Unitize();
      m_views.Add(new RhinoView(doc, "Perspective", new Point3d(100, -100, 100), perspective, false));
      ActiveView = m_views[3];
      foreach (var view in m_views)
        RhinoView.OnCreate(view);
    }

    public RhinoView ActiveView { get; set; }

    public RhinoView Find(string mainViewportName, bool compareCaseSensitive) =>
      m_views.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, compareCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));

    public RhinoView Find(Guid mainViewportId) => m_views.FirstOrDefault(v => v.MainViewport.Id == mainViewportId);

    public bool RedrawEnabled { get; set; } = true;

    public void Redraw()
    {
      if (!RedrawEnabled)
        return;
      foreach (var view in m_views)
        view.Redraw();
    }

    public IEnumerator<RhinoView> GetEnumerator() => m_views.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
