// Stand-in for the older node editor's SDK: how a named view is shown.
namespace Grasshopper.GUI.Canvas
{
  public enum GH_NamedViewType
  {
    SingleFrame,
    Zoom,
  }
}
