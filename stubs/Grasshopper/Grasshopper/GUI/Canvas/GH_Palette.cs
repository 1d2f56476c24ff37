// Stand-in for the older node editor's SDK: the colour scheme of a canvas capsule.
namespace Grasshopper.GUI.Canvas
{
  public enum GH_Palette
  {
    Normal,
    Hidden,
    Warning,
    Error,
    Black,
  }
}
