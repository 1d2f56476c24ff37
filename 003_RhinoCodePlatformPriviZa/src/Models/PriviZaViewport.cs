/*
 * Wraps a RhinoViewport for the platform API and uses the viewport's name as its title.
 */
using Rhino.Display;
using Rhino.Runtime.Code.Platform;

namespace RhinoCodePlatform.PriviZa.Models
{
  internal class PriviZaViewport : DocumentViewport
  {
    public RhinoViewport Viewport { get; }
    public PriviZaViewport(RhinoViewport viewport)
    {
      Viewport = viewport;
    }

    public override string Title => Viewport.Name;
  }
}
