// Stand-in for the older node editor's SDK: how a canvas object answered a mouse event: not interested, handled, capturing the mouse, or releasing it.
namespace Grasshopper.GUI.Canvas
{
  public enum GH_ObjectResponse
  {
    Ignore,
    Handled,
    Capture,
    Release,
  }
}
