// Stand-in for the host SDK: Rhino.Display.DefinedViewportProjection, the standard view projections.
namespace Rhino.Display
{
  public enum DefinedViewportProjection
  {
    Perspective
  }
}
