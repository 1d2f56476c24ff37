// Stand-in for the host SDK: Rhino.DocObjects.ViewInfo, a named view: its name and camera.
using System;

namespace Rhino.DocObjects
{
  public class ViewInfo
  {
    public ViewInfo() { }

    public string Name { get; set; } = string.Empty;
    public Guid NamedViewId { get; internal set; } = Guid.NewGuid();
    public ViewportInfo Viewport { get; set; } = new ViewportInfo();
  }
}
