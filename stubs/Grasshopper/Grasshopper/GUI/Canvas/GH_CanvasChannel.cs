// Stand-in for the older node editor's SDK: the layers the canvas paints in turn.
namespace Grasshopper.GUI.Canvas
{
  public enum GH_CanvasChannel
  {
    Wires,
    Objects,
  }
}
