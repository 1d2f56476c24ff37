// Stand-in for the older node editor's SDK: what a canvas is drawing for (the screen, a selection pass, an export).
namespace Grasshopper.GUI.Canvas
{
  public enum GH_CanvasMode
  {
    Control,
    Selection,
    Export,
  }
}
