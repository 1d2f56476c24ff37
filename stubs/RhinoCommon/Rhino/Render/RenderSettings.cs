// Stand-in for the host SDK: Rhino.Render.RenderSettings, a document's render settings.
using System.Drawing;

namespace Rhino.Render
{
  public class RenderSettings
  {
    internal RenderSettings() { }

    public Color BackgroundColorTop { get; set; } = Color.White;
  }
}
