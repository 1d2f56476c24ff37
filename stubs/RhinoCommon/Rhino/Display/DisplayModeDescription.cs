// Stand-in for the host SDK: Rhino.Display.DisplayModeDescription, a viewport's display mode. The stand-in's
// viewports are wireframe: no shaded pipeline.
namespace Rhino.Display
{
  public class DisplayModeDescription
  {
    internal DisplayModeDescription() { }

    public bool ShadedPipelineRequired => false;
  }
}
